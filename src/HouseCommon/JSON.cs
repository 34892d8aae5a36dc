/*
 * Decodes JSON text by recursive descent. JsonDecode drops leading byte-order marks, parses one
 * value, and rejects the text unless only whitespace follows it. The parse methods share the text,
 * a position passed by ref that each leaves just past what it read, and a success flag passed by
 * ref. A method that fails clears the flag and returns null, and the object and array loops stop
 * as soon as the flag is false. A valid "null" also decodes to null, so a null result alone does
 * not tell invalid text from a JSON null.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace HouseCommon
{
    /// <summary>
    /// JSON 解码：对象为 Hashtable，数组为 ArrayList，数字为 double，另有 string、bool、null；
    /// 文本不合法时返回 null
    /// </summary>
    public static class JSON
    {
        public static object JsonDecode(string json)
        {
            if (json == null)
            {
                return null;
            }
            int index = 0;
            bool success = true;
            json = json.TrimStart('\uFEFF');
            object value = ParseValue(json, ref index, ref success);
            SkipWhite(json, ref index);
            // Example: "1 x" parses 1 and stops at index 2, short of length 3, so the result is
            // null.
            return success && index == json.Length ? value : null;
        }

        private static void SkipWhite(string json, ref int index)
        {
            while (index < json.Length && char.IsWhiteSpace(json[index]))
            {
                index++;
            }
        }

        private static object ParseValue(string json, ref int index, ref bool success)
        {
            SkipWhite(json, ref index);
            if (index >= json.Length)
            {
                success = false;
                return null;
            }
            char c = json[index];
            if (c == '{')
            {
                return ParseObject(json, ref index, ref success);
            }
            if (c == '[')
            {
                return ParseArray(json, ref index, ref success);
            }
            if (c == '"')
            {
                return ParseString(json, ref index, ref success);
            }
            // Only '-' or a digit starts a number, so "+1" or ".5" fall through to the literal
            // words and fail.
            if (c == '-' || char.IsDigit(c))
            {
                return ParseNumber(json, ref index, ref success);
            }
            foreach (var word in new[] { new { Text = "true", Value = (object)true }, new { Text = "false", Value = (object)false }, new { Text = "null", Value = (object)null } })
            {
                // The comparison is ordinal and case-sensitive and checks only a prefix. So
                // "nulls" reads null and leaves "s" for the caller, whose separator or end-of-text
                // check then fails.
                if (string.CompareOrdinal(json, index, word.Text, 0, word.Text.Length) == 0)
                {
                    index += word.Text.Length;
                    return word.Value;
                }
            }
            success = false;
            return null;
        }

        private static Hashtable ParseObject(string json, ref int index, ref bool success)
        {
            Hashtable table = new Hashtable();
            // Steps over the '{' that ParseValue found; an empty object is returned at once.
            index++;
            SkipWhite(json, ref index);
            if (index < json.Length && json[index] == '}')
            {
                index++;
                return table;
            }
            while (success)
            {
                SkipWhite(json, ref index);
                if (index >= json.Length || json[index] != '"')
                {
                    // A key must be a quoted string, which also rejects a trailing comma such as
                    // {"a":1,}.
                    break;
                }
                string name = ParseString(json, ref index, ref success);
                SkipWhite(json, ref index);
                if (!success || index >= json.Length || json[index] != ':')
                {
                    break;
                }
                index++;
                // A repeated key keeps its last value; keys compare case-sensitively, as a default
                // Hashtable does.
                table[name] = ParseValue(json, ref index, ref success);
                SkipWhite(json, ref index);
                if (success && index < json.Length && json[index] == ',')
                {
                    index++;
                    continue;
                }
                if (success && index < json.Length && json[index] == '}')
                {
                    index++;
                    return table;
                }
                break;
            }
            // Reached on any malformed object: a missing colon, separator or closing brace, or a
            // failed value.
            success = false;
            return null;
        }

        private static ArrayList ParseArray(string json, ref int index, ref bool success)
        {
            ArrayList list = new ArrayList();
            index++;
            SkipWhite(json, ref index);
            if (index < json.Length && json[index] == ']')
            {
                index++;
                return list;
            }
            while (success)
            {
                // Null elements are kept. A trailing comma, as in [1,], makes ParseValue see ']'
                // and fail.
                list.Add(ParseValue(json, ref index, ref success));
                SkipWhite(json, ref index);
                if (success && index < json.Length && json[index] == ',')
                {
                    index++;
                    continue;
                }
                if (success && index < json.Length && json[index] == ']')
                {
                    index++;
                    return list;
                }
                break;
            }
            success = false;
            return null;
        }

        private static string ParseString(string json, ref int index, ref bool success)
        {
            StringBuilder sb = new StringBuilder();
            // Starts past the opening quote and, on success, leaves index just past the closing
            // one.
            index++;
            while (index < json.Length)
            {
                char c = json[index++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\')
                {
                    // Characters other than the backslash, control characters included, are copied
                    // as they are.
                    sb.Append(c);
                    continue;
                }
                if (index >= json.Length)
                {
                    break;
                }
                c = json[index++];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (index + 4 > json.Length || !int.TryParse(json.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            success = false;
                            return null;
                        }
                        sb.Append((char)code);
                        index += 4;
                        break;
                    // Escapes such as \" \\ and \/ land here and add the character itself; any
                    // other letter after a backslash is kept the same way.
                    default: sb.Append(c); break;
                }
            }
            // Text that ends inside the string, or right after a backslash, is a failure.
            success = false;
            return null;
        }

        private static object ParseNumber(string json, ref int index, ref bool success)
        {
            int start = index;
            // Takes the longest run of number characters and lets double.TryParse judge it.
            // "-12.5e3" gives -12500, while "1-2" is one run that fails to parse. Every number,
            // integers too, comes back as a double, and the invariant culture keeps '.' as the
            // decimal point.
            while (index < json.Length && "0123456789+-.eE".IndexOf(json[index]) >= 0)
            {
                index++;
            }
            double number;
            success = double.TryParse(json.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            return number;
        }
    }
}

/*
 * Converts Base64 text to bytes and reads them as UTF-16 little-endian; invalid Base64 throws
 * FormatException, and Decode simply forwards to DecodeBase64Text.
 */
using System;
using System.Text;

class StringDecoder
{
    internal static string DecodeBase64Text(string text)
    {
        byte[] bytes = Convert.FromBase64String(text);
        string result = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        return result;
    }

    // the name NickNameStyle calls
    internal static string Decode(string text)
    {
        return DecodeBase64Text(text);
    }
}

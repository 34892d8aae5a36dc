/// <summary>
/// Decodes literals: DecodeBase64Text reads Base64 as UTF-16 little-endian text and throws
/// FormatException on invalid input; InvertCharCodes replaces each character with 255 minus its low
/// byte; the remaining members do nothing or return constants.
/// </summary>
internal class StringCodec {
    internal static void SetFlag(bool test) {
    }

    internal static string InvertCharCodes(string value) {
        string result = "";
        for (int i = 0; i < value.Length; i++) result += (char)(255 - (byte)value[i]);
        return result;
    }

    internal static string DecodeBase64Text(string value) {
        byte[] bytes = global::System.Convert.FromBase64String(value);
        return global::System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
    }

    internal static int GetCode() {
        return 0;
    }

    internal static object GetNothing() {
        return null;
    }

    internal static void Reset() {
    }
}

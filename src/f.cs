/// <summary>
/// f.ad, the decoder XLabel and XNumericUpDown call: the existing StringDecoder (005).
/// </summary>
internal static class f
{
    internal static string ad(string text)
    {
        return StringDecoder.DecodeBase64Text(text);
    }
}

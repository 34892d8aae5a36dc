namespace Melrovik.Client.Utils
{
    /// <summary>
    /// UnEscape of the encoded literals; decodes with the existing StringDecoder (005).
    /// </summary>
    public class Cryptology
    {
        public string UnEscape(string text)
        {
            return StringDecoder.DecodeBase64Text(text);
        }
    }
}

namespace Melrovik.Client.Utils
{
    /// <summary>
    /// UnEscape of the encoded literals; decodes with StringDecoder.
    /// </summary>
    public class Cryptology
    {
        public string UnEscape(string text)
        {
            return StringDecoder.DecodeBase64Text(text);
        }
    }
}

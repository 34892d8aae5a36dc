/*
 * Decodes Base64 text into a string, reading the bytes as UTF-16 little-endian.
 */
using System;


internal class TextDecoder
{
  internal static string DecodeBase64Unicode(string value)
  {
    byte[] bytes = Convert.FromBase64String(value);
    return System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
  }
}

/*
 * Gives MD5 digests as 32 uppercase hex characters. Encode hashes a byte array itself, while
 * EncodeFile hands the file to CryptoHelper.MD5File.
 */
using System;
using System.Security.Cryptography;
using Melrovik.Client.Utils;

namespace HouseCommon
{
    /// <summary>
    /// MD5，格式与 CryptoHelper.MD5File 相同（大写十六进制，无分隔）
    /// </summary>
    public static class MD5Helper
    {
        public static string Encode(byte[] buffer)
        {
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter gives pairs joined by dashes; removing the dashes leaves the bare
                // hex.
                return BitConverter.ToString(md5.ComputeHash(buffer)).Replace("-", "");
            }
        }

        public static string EncodeFile(string fileName)
        {
            return CryptoHelper.MD5File(fileName);
        }
    }
}

/*
 * Computes MD5 digests of strings and files, and does password-based AES-CBC encryption. Encrypt
 * derives a 256-bit key with PBKDF2-SHA256 over 10000 iterations and a random 16-byte salt, then
 * outputs base64 of salt, IV and ciphertext. Decrypt reads that same layout back, so the two
 * methods must keep the same offsets, iteration count and hash. String hashes come out as base64,
 * file hashes as uppercase hex.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Melrovik.Client.Utils
{
    public class CryptoHelper
    {
        public CryptoHelper()
        { }
        /// <summary>
        /// Hashes the UTF-8 bytes and base64-encodes the 16-byte digest, giving a 24-character
        /// string.
        /// </summary>
        public static string MakeMD5(string key)
        {
            return Convert.ToBase64String(HashKey(Encoding.UTF8.GetBytes(key)));
        }

        //此重载方法用于用密钥生成密匙
        public static string MakeMD5(params string[] strArray)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string str in strArray)
            {
                sb.Append(str);
            }
            return MakeMD5(sb.ToString());
        }
        /// <summary>
        /// AES(CBC)加密，密钥由密码加随机盐经 PBKDF2 生成，返回 盐+IV+加密后数据
        /// </summary>
        /// <param name="original">原始数据</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Encrypt(string original, string key)
        {
            using (Aes aes = Aes.Create())
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(key, 16, 10000, HashAlgorithmName.SHA256))
            {
                byte[] data = Encoding.UTF8.GetBytes(original);
                // 32 bytes selects AES-256, and Aes.Create has already filled in a random IV,
                // which is read below.
                aes.Key = kdf.GetBytes(32);
                aes.Mode = CipherMode.CBC;

                using (ICryptoTransform transform = aes.CreateEncryptor())
                {
                    byte[] crypt = transform.TransformFinalBlock(data, 0, data.Length);
                    // The layout is bytes 0–15 salt, 16–31 IV, then PKCS7-padded ciphertext, so a
                    // 5-byte input gives 16+16+16 = 48 bytes.
                    return Convert.ToBase64String(kdf.Salt.Concat(aes.IV).Concat(crypt).ToArray());
                }
            }
        }

        /// <summary>
        /// AES(CBC)解密 Encrypt 的结果，返回解密后数据
        /// </summary>
        /// <param name="encrypted">加密数据</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Decrypt(string encrypted, string key)
        {
            Aes aes = Aes.Create();
            try
            {
                // Any failure here or below, such as invalid base64, input shorter than 32 bytes,
                // or a wrong key that leaves invalid padding, is caught and yields null.
                byte[] data = Convert.FromBase64String(encrypted);

                aes.Mode = CipherMode.CBC;
                using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(key, data.Take(16).ToArray(), 10000, HashAlgorithmName.SHA256))
                using (ICryptoTransform transform = aes.CreateDecryptor(kdf.GetBytes(32), data.Skip(16).Take(16).ToArray()))
                {
                    byte[] plain = transform.TransformFinalBlock(data, 32, data.Length - 32);
                    aes.Clear();
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                aes.Clear();
            }
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="key">密钥key字符数组</param>
        /// <returns></returns>
        private static byte[] HashKey(byte[] key)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] cipher = md5.ComputeHash(key);
            md5.Clear();
            return cipher;
        }

        /// <summary>
        /// 计算文件的 MD5 值
        /// </summary>
        /// <param name="fileName">文件的绝对路径</param>
        /// <returns>MD5 值</returns>
        public static string MD5File(String fileName)
        {
            // A missing file yields an empty string instead of an exception.
            if (!System.IO.File.Exists(fileName))
            {
                return string.Empty;
            }

            byte[] md5Data;
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                MD5 md5 = new MD5CryptoServiceProvider();

                md5Data = md5.ComputeHash(file);
                md5.Clear();
            }

            // Stripping the dashes leaves 32 uppercase hex characters.
            return BitConverter.ToString(md5Data).Replace("-", "");
        }
    }
}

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
        /// DES/3DES加密，返回加密后数据
        /// </summary>
        /// <param name="original">原始数据</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Encrypt(string original, string key)
        {
            TripleDESCryptoServiceProvider p = new TripleDESCryptoServiceProvider();
            byte[] data = Encoding.UTF8.GetBytes(original);
            byte[] passBytes = Encoding.UTF8.GetBytes(key);
            p.Key = HashKey(passBytes);
            p.Mode = CipherMode.ECB;

            byte[] crypt = p.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            p.Clear();
            return Convert.ToBase64String(crypt);
        }

        /// <summary>
        /// DES/3DES解密，返回解密后数据
        /// </summary>
        /// <param name="encrypted">加密数据</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public static string Decrypt(string encrypted, string key)
        {
            TripleDESCryptoServiceProvider p = new TripleDESCryptoServiceProvider();
            try
            {
                byte[] data = Convert.FromBase64String(encrypted);
                byte[] passBytes = Encoding.UTF8.GetBytes(key);

                p.Key = HashKey(passBytes);
                p.Mode = CipherMode.ECB;
                byte[] plain = p.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);

                p.Clear();
                return Encoding.UTF8.GetString(plain);
            }
            catch
            {
                return null;
            }
            finally
            {
                p.Clear();
            }
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="p">密钥key字符数组</param>
        /// <returns></returns>
        private static byte[] HashKey(byte[] p)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] cipher = md5.ComputeHash(p);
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

            string md5Value = BitConverter.ToString(md5Data).Replace("-", "");
            return md5Value;
        }
    }
}

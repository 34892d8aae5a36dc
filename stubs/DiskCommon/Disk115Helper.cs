// Stand-in for the 115 cloud disk's client library: the 115 service can't be reached, so binding
// takes any non-empty account and password and only records the account name in DataFile on this
// machine (the password is not kept); Enabled is true while an account is bound.
using System;
using System.IO;

namespace DiskCommon
{
    public static class Disk115Helper
    {
        public static string DataFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HouseClient", "disk115.txt");

        /// <summary> A 115 account is bound. </summary>
        public static bool Enabled
        {
            get { return File.Exists(DataFile); }
        }

        /// <summary> The bound account, or null. </summary>
        public static string Account
        {
            get { return Enabled ? File.ReadAllText(DataFile).Trim() : null; }
        }

        public static bool Bind(string account, string password, out string message)
        {
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(password))
            {
                message = "请输入115网盘的账户和密码";
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            File.WriteAllText(DataFile, account);
            message = "已绑定115网盘账户：" + account;
            return true;
        }

        public static void Unbind()
        {
            File.Delete(DataFile);
        }
    }
}

/*
 * Exposes folder paths. StartupPath is the directory holding the running executable, while the
 * other three come from Environment special folders. StartupDir is the user's Startup special
 * folder, not the executable's directory. GetFolderPath returns an empty string when a folder does
 * not exist.
 */
using System;
using System.Windows.Forms;
namespace Melrovik.Client.Resource
{
    public class PathInfo
    {
        public static string StartupPath
        {
            get
            {
                return System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            }
        }

        public static string InternetCacheDir
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            }
        }

        public static string CookiesDir
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
            }
        }

        public static string StartupDir
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            }
        }
    }
}

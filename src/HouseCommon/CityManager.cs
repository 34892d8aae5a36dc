/*
 * Works out the local data folders under the roaming application-data directory: a program root, a
 * per-user subfolder and a per-city subfolder, each created when first asked for. It also reads a
 * few app.config settings, such as server mode and the config-server host, which is normalized to
 * end in "/". It keeps a machine-wide XML system setting cached in memory and rewritten on save.
 * The user and city paths read HouseGlobal.CurrentUser on every call, so they follow the login
 * info as soon as it changes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace HouseCommon
{
    /// <summary>
    /// 本地数据目录
    /// </summary>
    public static class CityManager
    {
        /// <summary>
        /// 程序的用户数据目录
        /// </summary>
        public static string CurrentPath
        {
            // Each read checks for the folder and creates it, so callers can write files there
            // straight away.
            get { return EnsureDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HouseClient")); }
        }

        /// <summary>
        /// 当前登录用户的目录（未登录时为 CurrentPath）
        /// </summary>
        public static string UserPath
        {
            get
            {
                string userName = HouseGlobal.CurrentUser.UserName;
                // The user name is used as the folder name as it stands.
                return string.IsNullOrEmpty(userName) ? CurrentPath : EnsureDirectory(Path.Combine(CurrentPath, userName));
            }
        }

        /// <summary>
        /// 配置目录（可放 Menu.xml 覆盖内置菜单）
        /// </summary>
        public static string ZalvavanPath
        {
            get { return Path.Combine(CurrentPath, "zalvavan"); }
        }

        /// <summary>
        /// 作为服务器运行（配置 IsServer=true）时，云端地址取自配置的 ServerIds
        /// </summary>
        public static bool IsServer
        {
            // A missing key gives null and so false; "TRUE" counts as true.
            get { return string.Equals(ConfigurationManager.AppSettings["IsServer"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// 数据目录下的文件 file；数据目录里没有时为程序目录下同一位置随程序发布的文件
        /// </summary>
        public static string OrShipped(string file)
        {
            // Precondition: file lies under CurrentPath. For example,
            // CurrentPath\zalvavan\Menu.xml maps to BaseDirectory\zalvavan\Menu.xml, and the +1
            // skips the separator.
            return File.Exists(file) ? file : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file.Substring(CurrentPath.Length + 1));
        }

        internal static string EnsureDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }

    public static class HouseAreaManager
    {
        /// <summary>
        /// 当前城市（区域）的数据目录
        /// </summary>
        public static string GetCurrentPath
        {
            get
            {
                string city = HouseGlobal.CurrentUser.City;
                // With no city set, the program root is used.
                return string.IsNullOrEmpty(city) ? CityManager.CurrentPath : CityManager.EnsureDirectory(Path.Combine(CityManager.CurrentPath, city));
            }
        }
    }

    /// <summary>
    /// 配置服务器
    /// </summary>
    public static class ZalvavanHost
    {
        private static string _main;

        /// <summary>
        /// 配置服务器地址，以 "/" 结尾
        /// </summary>
        public static string Main
        {
            get
            {
                // The host is read on first use if Init has not been called.
                if (_main == null)
                {
                    Init();
                }
                return _main;
            }
        }

        /// <summary>
        /// 读入配置服务器地址（配置 ZalvavanHost，没有时用 ServerHost），建好配置目录
        /// </summary>
        public static void Init()
        {
            string host = ConfigurationManager.AppSettings["ZalvavanHost"];
            if (string.IsNullOrEmpty(host))
            {
                host = StringResource.ServerHost;
            }
            _main = host.EndsWith("/") ? host : host + "/";
            CityManager.EnsureDirectory(CityManager.ZalvavanPath);
        }
    }

    public class SystemSetting
    {
        /// <summary>
        /// 上次可用的升级服务器
        /// </summary>
        public string UpgradeServerHost { get; set; }
    }

    /// <summary>
    /// 本机的系统设置，存在 CurrentPath\systemsetting.xml
    /// </summary>
    public static class SystemSettingManager
    {
        /// <summary>
        /// Guards both the lazy load and the save of the shared setting object.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static SystemSetting _setting;

        private static string SettingFile
        {
            get { return Path.Combine(CityManager.CurrentPath, "systemsetting.xml"); }
        }

        public static SystemSetting Setting
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_setting == null)
                    {
                        // Starting from defaults means a missing or unreadable file yields an
                        // empty setting instead of null; a read error is only logged.
                        _setting = new SystemSetting();
                        if (File.Exists(SettingFile))
                        {
                            try
                            {
                                using (FileStream stream = File.OpenRead(SettingFile))
                                {
                                    _setting = (SystemSetting)new XmlSerializer(typeof(SystemSetting)).Deserialize(stream);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.Error("SystemSettingManager.Setting", ex);
                            }
                        }
                    }
                    return _setting;
                }
            }
        }

        public static void SaveUpgradeServerHost(string host)
        {
            lock (SyncRoot)
            {
                // Going through Setting loads the file first if needed, so the other stored values
                // are kept when the file is overwritten.
                Setting.UpgradeServerHost = host;
                using (FileStream stream = File.Create(SettingFile))
                {
                    new XmlSerializer(typeof(SystemSetting)).Serialize(stream, _setting);
                }
            }
        }
    }
}

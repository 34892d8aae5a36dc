/*
 * Reads key=value config files to answer two lookups: a site's code for the current city, and a
 * city's province. AreaConfig.Read is the shared parser for both. CheckSite reads SiteArea.config,
 * falling back through CityManager.OrShipped, and GetProvince scans Province.config. Each call
 * reads the file again, and nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HouseClient
{
    /// <summary>
    /// 各网站对当前城市的编码（子域名、城市号等，发房类的 CityId、列表网址的 {0}）。
    /// 取自当前城市数据目录（HouseAreaManager.GetCurrentPath）下的 SiteArea.config，每行“网站键名=编码”；
    /// 没有时取随程序发布的（程序目录下“城市\SiteArea.config”）。
    /// </summary>
    public class AreaManager
    {
        public static readonly AreaManager Instance = new AreaManager();

        /// <summary>
        /// 网站是否支持当前城市；支持时 code 为该网站的城市编码
        /// </summary>
        public bool CheckSite(string siteName, ref string code)
        {
            string value;
            // A null siteName is looked up as an empty key, and keys compare case-insensitively.
            // On false, code is left unchanged.
            if (AreaConfig.Read(CityManager.OrShipped(Path.Combine(HouseAreaManager.GetCurrentPath, "SiteArea.config"))).TryGetValue(siteName ?? string.Empty, out value))
            {
                code = value;
                return true;
            }
            return false;
        }
    }
}

namespace HouseCommon
{
    /// <summary>
    /// 城市所在的省份，取自数据目录（CityManager.CurrentPath）下的 Province.config，每行“省份=城市,城市,...”
    /// </summary>
    public static class AreaConfig
    {
        public static string GetProvince(string city)
        {
            foreach (KeyValuePair<string, string> kv in Read(Path.Combine(CityManager.CurrentPath, "Province.config")))
            {
                // The city must equal a comma-separated entry exactly; no spaces are trimmed. The
                // first province enumerated that lists it wins, and a missing file or no match
                // gives an empty string.
                if (Array.IndexOf(kv.Value.Split(','), city) >= 0)
                {
                    return kv.Key;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 读“键=值”每行一项的文件，没有文件时为空
        /// </summary>
        internal static Dictionary<string, string> Read(string fileName)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    int index = line.IndexOf('=');
                    // The key is taken from before the first '=' only, so "a=b=c" gives key "a"
                    // and value "b=c". Lines with no '=' or with an empty key are skipped, and a
                    // repeated key keeps its last value.
                    if (index > 0)
                    {
                        dict[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
            }
            return dict;
        }
    }
}

/*
 * Builds per-site objects from a site key. Two case-insensitive tables map keys to type names.
 * Create resolves a name by reflection and calls the type's parameterless constructor, and the two
 * public methods cast the result to the type they return. A key that is absent or null, or that
 * names a type that cannot be found, gives null from GetHousePost and a plain HouseData from
 * GetHouseData.
 */
using System;
using System.Collections.Generic;
using HouseClient;

namespace HousePostBaseManager
{
    /// <summary>
    /// 按网站键名建对象：发房类（SiteUserInfo.SiteName / PostWebSite.SiteKeyName），
    /// 以及从浏览器中的网页读房源的 HouseData（采集网站的 EnName）。
    /// 类按名称查找，未编进程序的网站不影响其它网站。
    /// </summary>
    public static class CreateManager
    {
        /// <summary>
        /// 网站键名 -> 发房类
        /// </summary>
        public static readonly Dictionary<string, string> PostClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "masff", "HouseClient.MasffPost" },
            { "cylafen", "HouseClient.PostCylafen" },
            { "eldavexx", "HouseClient.PostEldavexx" },
            { "meltaria", "HouseClient.PostMeltaria" },
            { "szxx", "HouseClient.SzxxPost" },
            { "hf365", "HouseClient.HF365Post" },
            { "zshouse", "HouseClient.ZsHousePost" },
            { "aqlife", "HouseClient.AqLifeZjPost" },
            { "sjz98", "HouseClient.Sjz98Post" },
            { "qd8", "HouseClient.PostQd8" },
            { "sytatec", "HouseClient.PostSytatec" },
            { "taltelor", "HouseClient.PostTaltelor" },
            { "bxxx", "HouseClient.BxxxPost" },
            { "home0577", "HouseClient.Home0577Post" },
            { "wz577", "HouseClient.Wz577House" },
        };

        /// <summary>
        /// 采集网站 EnName -> 从浏览器读房源的 HouseData 子类
        /// </summary>
        public static readonly Dictionary<string, string> BrowserDataClasses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "inhe", "HouseClient.WebInfoExtracter.Website.InheSpiderForBrowser" },
            { "xiaomayi", "HouseClient.WebInfoExtracter.Website.XiaomayiSpiderForBrowser" },
        };

        private static object Create(Dictionary<string, string> classes, string key)
        {
            string name;
            // Dictionary.TryGetValue throws on a null key, so null is checked first.
            if (key == null || !classes.TryGetValue(key, out name))
            {
                return null;
            }
            // Type.GetType, given a name without an assembly, looks only in the calling assembly
            // and mscorlib, so the assembly holding HousePostBase is searched next.
            // Activator.CreateInstance still throws if the type has no public parameterless
            // constructor or its constructor throws.
            Type type = Type.GetType(name) ?? typeof(HousePostBase).Assembly.GetType(name);
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>
        /// 网站的发房类，没有时为 null
        /// </summary>
        public static HousePostBase GetHousePost(string siteKeyName)
        {
            return Create(PostClasses, siteKeyName) as HousePostBase;
        }

        /// <summary>
        /// 读这个网站网页的 HouseData；网站没有专门的类时为普通的 HouseData
        /// </summary>
        public static HouseData GetHouseData(string siteEnName)
        {
            // 'as' binds tighter than '??', so any result that is not a HouseData, null included,
            // is replaced by a new plain HouseData.
            return Create(BrowserDataClasses, siteEnName) as HouseData ?? new HouseData();
        }
    }
}

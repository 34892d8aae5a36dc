using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using HouseCommon;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>The editions of the personal-listing feature: 生意管家 shows the spiders' listings
    /// (PersonalHouseListForm), the other shows PerhouseSVHouseListForm.</summary>
    public enum PerhouseVersionTypeEnum
    {
        生意管家,
        普通版
    }

    /// <summary>The personal-listing crawler's settings.</summary>
    public static class ExtracterConfig
    {
        private static PerhouseVersionTypeEnum _perhouseVersionType = PerhouseVersionTypeEnum.生意管家;

        /// <summary>The edition; a change raises SpiderManager.ChangeVersinHandler.</summary>
        public static PerhouseVersionTypeEnum PerhouseVersionType
        {
            get { return _perhouseVersionType; }
            set
            {
                if (_perhouseVersionType == value)
                    return;
                _perhouseVersionType = value;
                SpiderManager.OnChangeVersion();
            }
        }

        /// <summary>The search words the spiders crawl for; with none, each spider crawls its whole list.</summary>
        public static List<string> KeyWords = new List<string>();

        /// <summary>Whether new personal listings are reminded of.</summary>
        public static bool IsRemind = true;

        /// <summary>Minutes between two crawls.</summary>
        public static int Interval = 10;

        public const string FileName = "extracterconfig.xml";

        private static string SettingFile
        {
            get { return Path.Combine(CityManager.UserPath, FileName); }
        }

        /// <summary>Reads the settings saved in the user's folder; without a saved file they are the defaults, not those of
        /// the user logged in before.</summary>
        public static void Load()
        {
            try
            {
                ExtracterSetting setting = new ExtracterSetting();
                if (File.Exists(SettingFile))
                    using (FileStream stream = File.OpenRead(SettingFile))
                        setting = (ExtracterSetting)new XmlSerializer(typeof(ExtracterSetting)).Deserialize(stream);
                KeyWords = setting.KeyWords ?? new List<string>();
                IsRemind = setting.IsRemind;
                Interval = setting.Interval;
                PerhouseVersionType = setting.PerhouseVersionType;
            }
            catch (Exception ex)
            {
                LogManager.Error("ExtracterConfig.Load", ex);
            }
        }

        /// <summary>Saves the settings to the user's folder.</summary>
        public static void Save()
        {
            ExtracterSetting setting = new ExtracterSetting { KeyWords = KeyWords, IsRemind = IsRemind, Interval = Interval, PerhouseVersionType = PerhouseVersionType };
            using (FileStream stream = File.Create(SettingFile))
                new XmlSerializer(typeof(ExtracterSetting)).Serialize(stream, setting);
        }
    }

    /// <summary>ExtracterConfig as saved in the user's folder; a new one holds the defaults.</summary>
    public class ExtracterSetting
    {
        public List<string> KeyWords { get; set; }
        public bool IsRemind { get; set; } = true;
        public int Interval { get; set; } = 10;
        public PerhouseVersionTypeEnum PerhouseVersionType { get; set; }
    }
}

using System.Collections.Generic;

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
    }
}

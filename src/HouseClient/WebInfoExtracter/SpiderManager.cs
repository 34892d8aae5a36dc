using System;
using System.Collections.Generic;
using System.Threading;
using HouseClient.WebInfoExtracter.Website;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>
    /// Runs the personal-listing spiders in the background, every ExtracterConfig.Interval minutes, for
    /// the user's city and ExtracterConfig.KeyWords, and keeps the listings they find.
    /// </summary>
    public class SpiderManager
    {
        public static readonly SpiderManager Instance = new SpiderManager();

        /// <summary>Raised when the edition (ExtracterConfig.PerhouseVersionType) changes.</summary>
        public static event Action ChangeVersinHandler;

        /// <summary>Called once, on the crawl thread, when the manager is ready and before the first crawl.</summary>
        public Action InitOver;

        private readonly List<RemindHouseInfo> _houses = new List<RemindHouseInfo>();
        private readonly HashSet<string> _knownUrls = new HashSet<string>();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private Thread _thread;
        private volatile bool _stop;

        internal static void OnChangeVersion()
        {
            Action handler = ChangeVersinHandler;
            if (handler != null)
                handler();
        }

        public static bool IsPersonalHouseSrcRemind()
        {
            return ExtracterConfig.IsRemind;
        }

        /// <summary>The listings found so far, the newest last.</summary>
        public List<RemindHouseInfo> GetHouseList()
        {
            lock (_houses)
                return new List<RemindHouseInfo>(_houses);
        }

        public void Start()
        {
            if (_thread != null && _thread.IsAlive)
                return;
            ExtracterConfig.Load();
            _stop = false;
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Stop()
        {
            _stop = true;
            _wake.Set();
        }

        private void Run()
        {
            if (InitOver != null)
                InitOver();
            while (!_stop)
            {
                foreach (Spider spider in CreateSpiders())
                {
                    if (_stop)
                        break;
                    Crawl(spider);
                }
                _wake.WaitOne(ExtracterConfig.Interval * 60000);
            }
        }

        /// <summary>Runs one spider and keeps the listings not seen before.</summary>
        internal void Crawl(Spider spider)
        {
            try
            {
                List<string> known;
                lock (_houses)
                    known = new List<string>(_knownUrls);
                List<RemindHouseInfo> found = new List<RemindHouseInfo>();
                foreach (RemindHouseInfo data in spider.Run(known))
                {
                    lock (_houses)
                    {
                        if (_knownUrls.Add(data.PageURL))
                        {
                            _houses.Add(data);
                            found.Add(data);
                        }
                    }
                }
                // The other edition shows its listings from PSVNewHouseData.
                if (ExtracterConfig.PerhouseVersionType != PerhouseVersionTypeEnum.生意管家)
                    PSVNewHouseData.Add(found);
            }
            catch (Exception ex)
            {
                RemindLogManager.ErrorFormat(ex, "Spider {0} {1}", spider.WebSiteKey, spider.SpiderType);
            }
        }

        /// <summary>The spiders for the user's city: each listing search once per keyword.</summary>
        internal static List<Spider> CreateSpiders()
        {
            List<Spider> spiders = new List<Spider>();
            List<string> keyWords = new List<string>(ExtracterConfig.KeyWords);
            if (keyWords.Count == 0)
                keyWords.Add(string.Empty);
            bool xmhouse = HouseGlobal.CurrentUser != null && XmhouseSpider.SupportArea(HouseGlobal.CurrentUser.City ?? string.Empty);
            foreach (string key in keyWords)
            {
                foreach (SpiderType type in new SpiderType[] { SpiderType.RentInfo, SpiderType.SellInfo })
                {
                    spiders.Add(new NhaiduSpider("nhaidu", type, key));
                    spiders.Add(new FfwSpider("ffw", type, key));
                    if (xmhouse)
                        spiders.Add(new XmhouseSpider("xmhouse", type, key));
                }
            }
            // Xiaomayi's pages take no search word.
            spiders.Add(new XiaomayiSpider("xiaomayi", SpiderType.GetRentUrl, string.Empty));
            spiders.Add(new XiaomayiSpider("xiaomayi", SpiderType.GetSellUrl, string.Empty));
            return spiders;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Openlab.Utils.Html;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>The state of one crawl: its type, the list page being read and its number (from 0).</summary>
    public class SpiderContext
    {
        public SpiderType SpiderType;
        public HtmlDocument PageHtmlDoc;
        public int PageNO;
    }

    /// <summary>
    /// A listing-site crawler. Run reads the start page, takes the listings of each list page
    /// (GetResultsFromListPage), reads each listing's detail page (GetResultFromDetailPage) and goes on
    /// to the next page (GetNextPageUrl) until there is none or MaxPageCount pages have been read.
    /// </summary>
    public abstract class Spider
    {
        /// <summary>The most list pages one run reads.</summary>
        public static int MaxPageCount = 3;

        protected string _rootUrl = string.Empty;
        protected Encoding _encode = Encoding.UTF8;
        protected string _keyWord;
        protected string _webSiteKey;
        protected SpiderContext _context;

        protected Spider(string webSiteKey, SpiderType spiderType, string key)
        {
            _webSiteKey = webSiteKey;
            _keyWord = key;
            _context = new SpiderContext();
            _context.SpiderType = spiderType;
        }

        public string WebSiteKey
        {
            get { return _webSiteKey; }
        }

        public SpiderType SpiderType
        {
            get { return _context.SpiderType; }
        }

        protected abstract string GetStartPageUrl();

        protected abstract string GetNextPageUrl();

        protected abstract List<RemindHouseInfo> GetResultsFromListPage();

        protected abstract RemindHouseInfo GetResultFromDetailPage(RemindHouseInfo data, string html);

        /// <summary>Crawls the listings; the detail pages of the addresses in knownUrls are not read again.</summary>
        public List<RemindHouseInfo> Run(ICollection<string> knownUrls)
        {
            List<RemindHouseInfo> results = new List<RemindHouseInfo>();
            _context.PageNO = 0;
            string url = GetStartPageUrl();
            while (!string.IsNullOrEmpty(url) && _context.PageNO < MaxPageCount)
            {
                _context.PageHtmlDoc = HtmlDocument.Create(DownloadPage(url));
                foreach (RemindHouseInfo data in GetResultsFromListPage())
                {
                    // A listing is known by its page address: without one there is no detail page.
                    if (string.IsNullOrEmpty(data.PageURL) || (knownUrls != null && knownUrls.Contains(data.PageURL)))
                        continue;
                    try
                    {
                        results.Add(GetResultFromDetailPage(data, DownloadPage(data.PageURL)));
                    }
                    catch (Exception ex)
                    {
                        RemindLogManager.ErrorFormat(ex, "Spider {0} detail page {1}", _webSiteKey, data.PageURL);
                    }
                }
                _context.PageNO++;
                url = GetNextPageUrl();
            }
            return results;
        }

        /// <summary>
        /// Gets a page as text in the site's encoding. Every page of every spider is fetched here, through
        /// the HTTP proxy of the program's setting HttpProxy when it is set.
        /// </summary>
        protected virtual string DownloadPage(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            string proxy = ConfigurationManager.AppSettings["HttpProxy"];
            if (!string.IsNullOrEmpty(proxy))
                request.Proxy = new WebProxy(proxy);
            request.Timeout = 30000;
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)";
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), _encode))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

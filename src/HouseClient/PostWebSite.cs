/*
 * Downloads the sites the current user can post to, with that user's accounts on each, from the
 * server at StringResource.ServerHost. It parses the JSON into PostWebSite objects holding
 * PostWebSiteUser entries, and the PostWebSiteManager singleton caches the result until
 * ClearCachePostList discards it. SiteUserInfo holds one account in protobuf-serializable form and
 * looks up its site by key name through that cache. SiteUserManager keeps appended accounts
 * grouped by site key name under a lock, and clearing the site cache also clears it so both are
 * rebuilt together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 可发房的网站及用户在该网站上的账号。
    /// 网站列表取自公司服务器（stubs/CompanyServer/Sites.cs 的形状）：
    /// GET {ServerHost}Handler/GetPostWebSiteHandler.ashx?u=用户名&amp;p=密码 ->
    /// JSON [{SiteId, SiteName, SiteKeyName, SitePic, RegUrl, Free, ServiceEndTime?, Users: [{Id, UserName, Password}]}]，
    /// 用户名或密码不对时为空串。
    /// </summary>
    public class PostWebSite
    {
        public int SiteId { get; set; }
        public string SiteName { get; set; }
        /// <summary>
        /// 网站的键名（SiteUserInfo.SiteName、CreateManager 用它找发房类）
        /// </summary>
        public string SiteKeyName { get; set; }
        public string SitePic { get; set; }
        public string RegUrl { get; set; }
        public bool Free { get; set; }
        /// <summary>
        /// When the server omits ServiceEndTime it stays DateTime.MinValue, so EnabledPost is then
        /// true only for free sites.
        /// </summary>
        public DateTime ServiceEndTime { get; set; }
        public List<PostWebSiteUser> Users { get; set; }

        public List<PostWebSiteUser> SiteUsers
        {
            get { return Users; }
        }

        public bool HasAddedUser
        {
            // False both when Users is null and when it is empty.
            get { return Users != null && Users.Count > 0; }
        }

        /// <summary>
        /// 免费或服务未到期才能发房
        /// </summary>
        public bool EnabledPost
        {
            get { return Free || ServiceEndTime > HouseGlobal.SrvDateTime; }
        }

        /// <summary>
        /// 网站图标在本地的位置
        /// </summary>
        public string SiteImagePath
        {
            get { return Path.Combine(HouseHelper.GetExecuteDir(), "SiteImages", SiteKeyName + ".png"); }
        }

        public System.Drawing.Image SiteImage
        {
            // Each read loads a new Image from the png named after SiteKeyName in the executable's
            // SiteImages folder, or returns null when that file is absent.
            get { return File.Exists(SiteImagePath) ? System.Drawing.Image.FromFile(SiteImagePath) : null; }
        }
    }

    public class PostWebSiteUser
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// 网站列表，第一次用到时从公司服务器取得
    /// </summary>
    public class PostWebSiteManager
    {
        public static readonly PostWebSiteManager Instance = new PostWebSiteManager();
        private List<PostWebSite> _list;

        public List<PostWebSite> WebSiteList
        {
            get
            {
                // Only a null field triggers a download. An empty list left by a failed Refresh
                // counts as loaded, so no retry happens until ClearCachePostList sets the field
                // back to null.
                if (_list == null)
                {
                    Refresh();
                }
                return _list;
            }
        }

        public void Refresh()
        {
            List<PostWebSite> list = new List<PostWebSite>();
            try
            {
                // Both credentials are URL-encoded so reserved characters can't break the query
                // string; for example, the user name "a b&c" becomes "a+b%26c".
                string url = StringResource.ServerHost + "Handler/GetPostWebSiteHandler.ashx?u=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName)
                    + "&p=" + HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password);
                HousePostData helper = new HousePostData(System.Text.Encoding.UTF8, new HttpClient());
                helper.IsSleep = false;
                // A response that doesn't decode to a JSON array, such as the empty string sent
                // for wrong credentials, leaves sites null and produces an empty list.
                ArrayList sites = JSON.JsonDecode(helper.DownloadString(url)) as ArrayList;
                if (sites != null)
                {
                    foreach (Hashtable ht in sites)
                    {
                        // Convert turns a missing key's null into 0, an empty string or false, so
                        // absent fields don't throw here.
                        PostWebSite site = new PostWebSite
                        {
                            SiteId = Convert.ToInt32(ht["SiteId"]),
                            SiteName = Convert.ToString(ht["SiteName"]),
                            SiteKeyName = Convert.ToString(ht["SiteKeyName"]),
                            SitePic = Convert.ToString(ht["SitePic"]),
                            RegUrl = Convert.ToString(ht["RegUrl"]),
                            Free = Convert.ToBoolean(ht["Free"]),
                            Users = new List<PostWebSiteUser>()
                        };
                        if (ht["ServiceEndTime"] != null)
                        {
                            site.ServiceEndTime = Convert.ToDateTime(ht["ServiceEndTime"]);
                        }
                        ArrayList users = ht["Users"] as ArrayList;
                        if (users != null)
                        {
                            foreach (Hashtable u in users)
                            {
                                site.Users.Add(new PostWebSiteUser { Id = Convert.ToInt32(u["Id"]), UserName = Convert.ToString(u["UserName"]), Password = Convert.ToString(u["Password"]) });
                            }
                        }
                        list.Add(site);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, and any sites parsed before the failure stay in
                // the list assigned below.
                LogManager.Error("PostWebSiteManager.Refresh", ex);
            }
            // The field is assigned once, at the end, so it holds either the previous list or the
            // finished new one, never a list still being filled.
            _list = list;
        }

        public void ClearCachePostList()
        {
            _list = null;
            // 网站账号是从网站列表里取的，随列表一起丢掉
            SiteUserManager.Instance.Clear();
        }

        public PostWebSite Find(string siteKeyName)
        {
            // Goes through WebSiteList, so the first lookup may download the list. Returns null
            // when no site has that key name.
            return WebSiteList.Find(s => s.SiteKeyName == siteKeyName);
        }
    }

    /// <summary>
    /// 发房用的网站账号
    /// </summary>
    [ProtoContract]
    public class SiteUserInfo
    {
        /// <summary>
        /// 系统自己的账号（不属于任何网站，如下载图片时用）
        /// </summary>
        public static readonly SiteUserInfo SystemUser = new SiteUserInfo { SiteName = string.Empty, UserName = string.Empty };

        private PostWebSite _webSite;

        /// <summary>
        /// Members 1 to 4 fix the serialized layout. The cached _webSite has no ProtoMember, so it
        /// is not serialized and is looked up again after deserializing.
        /// </summary>
        [ProtoMember(1)]
        public int Id { get; set; }
        /// <summary>
        /// 网站的键名（PostWebSite.SiteKeyName）
        /// </summary>
        [ProtoMember(2)]
        public string SiteName { get; set; }
        [ProtoMember(3)]
        public string UserName { get; set; }
        [ProtoMember(4)]
        public string Password { get; set; }

        public PostWebSite WebSite
        {
            // A null result from Find isn't cached, so each read retries the lookup until a site
            // with that key name exists.
            get { return _webSite ?? (_webSite = PostWebSiteManager.Instance.Find(SiteName)); }
            set { _webSite = value; }
        }
    }

    /// <summary>
    /// 已用过的网站账号，按网站键名分组
    /// </summary>
    public class SiteUserManager
    {
        public static readonly SiteUserManager Instance = new SiteUserManager();
        /// <summary>
        /// Keyed by SiteUserInfo.SiteName. Every method locks this dictionary before touching it.
        /// </summary>
        private readonly Dictionary<string, List<SiteUserInfo>> _users = new Dictionary<string, List<SiteUserInfo>>();

        public List<SiteUserInfo> GetSiteUserInfo(string siteName)
        {
            lock (_users)
            {
                List<SiteUserInfo> list;
                // Returns the stored list itself, not a copy, so accounts appended later for that
                // site appear in it. Returns null when none were appended.
                return _users.TryGetValue(siteName, out list) ? list : null;
            }
        }

        public void AppendUserInfo(SiteUserInfo info)
        {
            lock (_users)
            {
                List<SiteUserInfo> list;
                // There is no duplicate check, so appending the same account twice stores it
                // twice. A null SiteName makes the dictionary throw ArgumentNullException.
                if (!_users.TryGetValue(info.SiteName, out list))
                {
                    list = new List<SiteUserInfo>();
                    _users[info.SiteName] = list;
                }
                list.Add(info);
            }
        }

        public void Clear()
        {
            lock (_users)
            {
                _users.Clear();
            }
        }
    }
}

/*
 * Queues post, refresh and delete jobs for site accounts and runs them on background threads. Add
 * creates one PostItem per account and listing and puts it into both _items, which holds every
 * job, and _pending. Start drains _pending, groups the jobs by account and hands each group to
 * PostThreadManager, which runs everything queued for one account in turn on a single thread. Run
 * uses the account's cached HousePostBase from GetPoster and routes each result to OnItemFinished,
 * which marks the item done, saves successful posts and rewrites the LasterPostStatus file. _sync
 * guards the lists and the poster cache, and _running counts groups that have not finished.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using HouseCommon;
using HousePostBaseManager;
using Openlab.Utils.Html;
using ProtoBuf;

namespace HouseClient
{
    public enum PostAction
    {
        Post,
        DeleteHouse,
        Refresh
    }

    /// <summary>
    /// 一个网站账号上的一条工作（发布、删除或刷新一条房源）及其结果
    /// </summary>
    public class PostItem
    {
        public SiteUserInfo SiteUser { get; set; }
        public HouseData Data { get; set; }
        public PostAction Action { get; set; }
        /// <summary>
        /// 不早于这个时间执行
        /// </summary>
        public DateTime? PostTime { get; set; }
        /// <summary>
        /// 房源在网站上的编号（删除、刷新用）
        /// </summary>
        public string DataId { get; set; }
        /// <summary>
        /// 结果，未执行完时为 null
        /// </summary>
        public HousePostStatus Status { get; set; }
        /// <summary>
        /// Set by OnItemFinished; Post items with this still false are the ones LasterPostStatus
        /// writes to its file.
        /// </summary>
        public bool IsEnd { get; set; }
    }

    /// <summary>
    /// 发房的调度：按网站账号分组，每个账号一个发房类实例，在该账号自己的线程上先登录一次，再逐条执行；
    /// 一条失败接着下一条。未完成的发布记在 LasterPostStatus 中，程序异常关闭后可继续。
    /// </summary>
    public partial class PostHouseDataManager
    {
        public static readonly PostHouseDataManager Instance = new PostHouseDataManager();

        /// <summary>
        /// Guards _items, _pending and _posters, and is also held while LasterPostStatus writes its
        /// file from _items.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Keeps every job, finished or not, until Clear, so both the status window and the
        /// unfinished-post file are built from it.
        /// </summary>
        private readonly List<PostItem> _items = new List<PostItem>();
        /// <summary>
        /// Jobs added since the last Start; Start moves them into groups and empties this list.
        /// </summary>
        private readonly List<PostItem> _pending = new List<PostItem>();
        /// <summary>
        /// Keyed by site name and user name joined with a newline (see GetPoster), one poster per
        /// account.
        /// </summary>
        private readonly Dictionary<string, HousePostBase> _posters = new Dictionary<string, HousePostBase>();
        /// <summary>
        /// Raised in Start before each group is queued, and lowered when that group's poster raises
        /// Finished or when no poster exists.
        /// </summary>
        private int _running;

        /// <summary>
        /// 开始执行时显示状态窗口
        /// </summary>
        public Action ShowPostStatusWindow { get; set; }

        /// <summary>
        /// 一条有了结果时刷新状态窗口
        /// </summary>
        public Action RefreshStatusWindow { get; set; }

        /// <summary>
        /// 请用户输入验证码（界面设置）；没有时需要验证码的工作失败
        /// </summary>
        public Action<InputImageCodeArgs> InputImageCodeHandler { get; set; }

        /// <summary>
        /// 所有工作及结果（状态窗口显示）
        /// </summary>
        public List<PostItem> Items
        {
            // Returns a copy made under the lock, so the UI can enumerate it while worker threads
            // add items; the PostItem objects themselves are not copied.
            get { lock (_sync) { return new List<PostItem>(_items); } }
        }

        public bool IsRun
        {
            get { return _running > 0; }
        }

        public void AddPostInfo(List<SiteUserInfo> siteList, List<HouseData> list)
        {
            AddPostInfo(siteList, list, null);
        }

        public void AddPostInfo(List<SiteUserInfo> siteList, List<HouseData> list, DateTime? postTime)
        {
            Add(siteList, list, PostAction.Post, postTime);
        }

        public void AddRefreshInfo(List<SiteUserInfo> siteList, List<HouseData> list, DateTime? postTime)
        {
            Add(siteList, list, PostAction.Refresh, postTime);
        }

        public void AddDeleteInfo(List<SiteUserInfo> siteList, List<HouseData> list)
        {
            Add(siteList, list, PostAction.DeleteHouse, null);
        }

        /// <summary>
        /// 排入工作；有时间时从该时间起每条相隔 PostMinute 分钟
        /// </summary>
        private void Add(List<SiteUserInfo> siteList, List<HouseData> list, PostAction action, DateTime? postTime)
        {
            lock (_sync)
            {
                foreach (SiteUserInfo site in siteList)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // The minute offset comes from the listing's index and restarts for each
                        // account. For example, with PostMinute 5, listings 0, 1 and 2 get
                        // postTime, postTime+5 and postTime+10 minutes on every account. Without
                        // postTime, each item gets null.
                        DateTime? time = postTime.HasValue ? postTime.Value.AddMinutes(i * PostEnableSiteManage.Instance.PostMinute) : postTime;
                        PostItem item = new PostItem { SiteUser = site, Data = list[i], Action = action, PostTime = time };
                        // Refresh and delete need the id the site returned when the listing was
                        // posted, so it is looked up while the job is queued, inside the lock.
                        if (action != PostAction.Post)
                        {
                            LoadDataId(item);
                        }
                        _items.Add(item);
                        _pending.Add(item);
                    }
                }
                // Rewrites the file from all open Post items, not only the new ones, so each write
                // reflects the whole queue.
                LasterPostStatus.Instance.Save(_items.FindAll(i => !i.IsEnd && i.Action == PostAction.Post));
            }
        }

        /// <summary>
        /// 按账号开始执行排入的工作
        /// </summary>
        public void Start()
        {
            // Grouping happens under the lock; showing the window and dispatching threads happen
            // after it is released.
            Dictionary<SiteUserInfo, List<PostItem>> groups = new Dictionary<SiteUserInfo, List<PostItem>>();
            lock (_sync)
            {
                foreach (PostItem item in _pending)
                {
                    List<PostItem> group;
                    // SiteUserInfo is the dictionary key, so groups follow that type's equality.
                    if (!groups.TryGetValue(item.SiteUser, out group))
                    {
                        group = new List<PostItem>();
                        groups[item.SiteUser] = group;
                    }
                    group.Add(item);
                }
                _pending.Clear();
            }
            // The window is shown only when there is something to run.
            if (groups.Count > 0 && ShowPostStatusWindow != null)
            {
                ShowPostStatusWindow();
            }
            foreach (KeyValuePair<SiteUserInfo, List<PostItem>> kv in groups)
            {
                SiteUserInfo siteUser = kv.Key;
                List<PostItem> items = kv.Value;
                // Raised before queueing, so IsRun is already true while the group waits behind
                // earlier work on the same account's thread.
                Interlocked.Increment(ref _running);
                // The account is the thread key, so a group queued while an earlier one for the
                // same account is still pending runs after it.
                PostThreadManager.Instace.GetUseThread(() => Run(siteUser, items), siteUser);
            }
        }

        private void Run(SiteUserInfo siteUser, List<PostItem> items)
        {
            HousePostBase poster = GetPoster(siteUser);
            // With no poster, every item ends with a failure that names the site. The count is
            // lowered here because no Finished callback will come.
            if (poster == null)
            {
                foreach (PostItem item in items)
                {
                    OnItemFinished(new HousePostStatus(false, string.Empty) { Message = "不支持该网站：" + siteUser.SiteName }, item);
                }
                Interlocked.Decrement(ref _running);
                return;
            }
            // The callbacks are reassigned on each run because the cached poster is reused for
            // every group of this account.
            poster.ItemFinished = item => OnItemFinished(item.Status, item);
            // _running drops only when the poster raises Finished, so IsRun stays true until then.
            poster.Finished = p => Interlocked.Decrement(ref _running);
            poster.Run(items);
        }

        /// <summary>
        /// 账号的发房类实例，同一账号共用一个（保留登录的 Cookie；登录网站也用它）
        /// </summary>
        internal HousePostBase GetPoster(SiteUserInfo siteUser)
        {
            // For example, site "A" and user "u" give the key "A\nu".
            string key = siteUser.SiteName + "\n" + siteUser.UserName;
            lock (_sync)
            {
                HousePostBase poster;
                if (!_posters.TryGetValue(key, out poster))
                {
                    poster = CreateManager.GetHousePost(siteUser.SiteName);
                    // A null poster is not cached, so the next call tries CreateManager again.
                    if (poster == null)
                    {
                        return null;
                    }
                    // 网站对当前城市的编码（子域名等）
                    string cityId = null;
                    // CityId is set only when AreaManager reports the site for the current city,
                    // and only once, when the poster is created.
                    if (AreaManager.Instance.CheckSite(siteUser.SiteName, ref cityId))
                    {
                        poster.CityId = cityId;
                    }
                    _posters[key] = poster;
                }
                // Updated on every call, so a cached poster carries the latest SiteUserInfo object
                // for its account.
                poster.CurrentSiteUser = siteUser;
                return poster;
            }
        }

        /// <summary>
        /// 把发布成功记入数据库（PostHouseDataManager.Db.cs）
        /// </summary>
        partial void SavePost(PostItem item);

        /// <summary>
        /// 刷新、删除前取回发布时网站给的编号
        /// </summary>
        partial void LoadDataId(PostItem item);

        private void OnItemFinished(HousePostStatus status, PostItem item)
        {
            item.Status = status;
            item.IsEnd = true;
            // Only successful Post jobs for listings with a positive DbId reach the database; null
            // statuses and refresh or delete results are kept on the item only.
            if (status != null && status.IsSuccess && item.Action == PostAction.Post && item.Data.DbId > 0)
            {
                SavePost(item);
            }
            lock (_sync)
            {
                // Rewritten after every finished item; once no Post item is open, Save deletes the
                // file.
                LasterPostStatus.Instance.Save(_items.FindAll(i => !i.IsEnd && i.Action == PostAction.Post));
            }
            if (RefreshStatusWindow != null)
            {
                RefreshStatusWindow();
            }
        }

        /// <summary>
        /// 清除所有工作（退出时），不再记为未完成
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                // Dropping _items does not rewrite the unfinished-post file here; the next Save
                // call does.
                _items.Clear();
                _pending.Clear();
                _posters.Clear();
            }
            // Only queued groups that have not started are dropped; a group that is already
            // running continues with its poster.
            PostThreadManager.Instace.Clear();
            // Set directly rather than through Interlocked, so IsRun reads false right after
            // Clear.
            _running = 0;
        }

        #region 代理：以网站账号已登录的会话取网页（转载房源用）

        private static HousePostBase FindLoginPoster(string siteKeyName)
        {
            lock (Instance._sync)
            {
                foreach (HousePostBase poster in Instance._posters.Values)
                {
                    // Returns the first logged-in poster for that site in dictionary order; when
                    // several accounts of the site are logged in, any one of them may be used.
                    if (poster.CurrentSiteUser.SiteName == siteKeyName && poster.IsLogin)
                    {
                        return poster;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 以该网站已登录的会话下载网页，没有登录过时直接下载；下载失败时抛出 WebException
        /// </summary>
        public static string GetProxyUrlProc(string siteKeyName, string url)
        {
            HousePostBase poster = FindLoginPoster(siteKeyName);
            // Without a logged-in poster, a new helper with UTF-8 and a new HttpClient is used, so
            // the fetch is not tied to any account.
            HousePostData helper = poster != null ? poster.PostHelper : new HousePostData(System.Text.Encoding.UTF8, new HttpClient());
            string html, contentType;
            if (!helper.DownloadString(url, null, null, out html, out contentType))
            {
                throw new System.Net.WebException("下载网页失败");
            }
            return html;
        }

        /// <summary>
        /// 该网站是否有已登录的会话
        /// </summary>
        public static bool GetCurrentProxyStateProc(string siteKeyName)
        {
            return FindLoginPoster(siteKeyName) != null;
        }

        public static HtmlDocument GetCurrentProxyDocumentProc(string siteKeyName, string url)
        {
            // A failed download surfaces as the WebException thrown by GetProxyUrlProc.
            return HtmlDocument.Create(GetProxyUrlProc(siteKeyName, url));
        }

        #endregion
    }

    /// <summary>
    /// 工作线程：同一网站账号的工作在同一线程上依次执行，key 为 null 时另开线程
    /// </summary>
    public class PostThreadManager
    {
        public static readonly PostThreadManager Instace = new PostThreadManager();

        /// <summary>
        /// Holds one queue per key while its thread is alive. The thread removes the entry when it
        /// finds the queue empty, and the next action for that key then starts a new thread.
        /// </summary>
        private readonly Dictionary<SiteUserInfo, Queue<Action>> _queues = new Dictionary<SiteUserInfo, Queue<Action>>();

        public void GetUseThread(Action action, SiteUserInfo key)
        {
            if (key == null)
            {
                // Each null-key action gets a thread of its own, so such actions are not ordered
                // with each other.
                new Thread(() => Execute(action)) { IsBackground = true }.Start();
                return;
            }
            lock (_queues)
            {
                Queue<Action> queue;
                // If a thread for this key is still draining its queue, the action joins that
                // queue instead of starting a second thread, which keeps one account's work
                // strictly in sequence.
                if (_queues.TryGetValue(key, out queue))
                {
                    queue.Enqueue(action);
                    return;
                }
                queue = new Queue<Action>();
                queue.Enqueue(action);
                _queues[key] = queue;
                new Thread(() => Work(key, queue)) { IsBackground = true }.Start();
            }
        }

        private void Work(SiteUserInfo key, Queue<Action> queue)
        {
            while (true)
            {
                Action action;
                lock (_queues)
                {
                    // The empty check and the removal run under the same lock as GetUseThread's
                    // lookup, so an action is never added to a queue whose thread has already
                    // decided to exit.
                    if (queue.Count == 0)
                    {
                        _queues.Remove(key);
                        return;
                    }
                    action = queue.Dequeue();
                }
                // Runs outside the lock, so other keys can enqueue while this action works.
                Execute(action);
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                // Exceptions are logged and swallowed, so one failing action neither ends the
                // thread nor skips the rest of the queue.
                action();
            }
            catch (Exception ex)
            {
                LogManager.Error("PostThreadManager", ex);
            }
        }

        /// <summary>
        /// 丢弃还没开始的工作
        /// </summary>
        public void Clear()
        {
            lock (_queues)
            {
                foreach (Queue<Action> queue in _queues.Values)
                {
                    // The queues stay registered; each thread finds its queue empty after its
                    // current action and then removes it.
                    queue.Clear();
                }
            }
        }
    }

    /// <summary>
    /// 未完成的发布，保存在文件中，程序异常关闭后下次启动时可继续
    /// </summary>
    public class LasterPostStatus
    {
        public static readonly LasterPostStatus Instance = new LasterPostStatus();

        [ProtoContract]
        public class Entry
        {
            [ProtoMember(1)]
            public SiteUserInfo SiteUser { get; set; }
            [ProtoMember(2)]
            public List<HouseData> List { get; set; }
        }

        /// <summary> 在当前用户的目录下：下一个登录的用户不接着上一个用户的发布 </summary>
        public static string FileName
        {
            get { return Path.Combine(CityManager.UserPath, "LasterPostStatus.dat"); }
        }

        internal void Save(List<PostItem> items)
        {
            List<Entry> entries = new List<Entry>();
            foreach (PostItem item in items)
            {
                // Items are merged into one entry only when their SiteUserInfo compares equal
                // under ==.
                Entry entry = entries.Find(e => e.SiteUser == item.SiteUser);
                if (entry == null)
                {
                    entry = new Entry { SiteUser = item.SiteUser, List = new List<HouseData>() };
                    entries.Add(entry);
                }
                entry.List.Add(item.Data);
            }
            try
            {
                // An empty list deletes the file instead of writing an empty one, so GetLastInfo
                // then returns an empty dictionary.
                if (entries.Count == 0)
                {
                    Clear();
                    return;
                }
                // File.Create truncates any earlier file, so each Save replaces the whole
                // contents.
                using (FileStream fs = File.Create(FileName))
                {
                    Serializer.Serialize(fs, entries);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from Clear, is logged and ignored, so posting
                // continues even when the file cannot be written.
                LogManager.Error("LasterPostStatus.Save", ex);
            }
        }

        /// <summary>
        /// 上次未完成的发布，按网站账号分组
        /// </summary>
        public Dictionary<SiteUserInfo, List<HouseData>> GetLastInfo()
        {
            Dictionary<SiteUserInfo, List<HouseData>> info = new Dictionary<SiteUserInfo, List<HouseData>>();
            if (!File.Exists(FileName))
            {
                return info;
            }
            try
            {
                using (FileStream fs = File.OpenRead(FileName))
                {
                    foreach (Entry entry in Serializer.Deserialize<List<Entry>>(fs))
                    {
                        // For an equal SiteUser, the later entry's list wins. A null list becomes
                        // an empty one, so callers can read Count.
                        info[entry.SiteUser] = entry.List ?? new List<HouseData>();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and whatever entries were added before the error are
                // returned, possibly none.
                LogManager.Error("LasterPostStatus.GetLastInfo", ex);
            }
            return info;
        }

        public void Clear()
        {
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }
        }
    }

    /// <summary>
    /// 发房设置：每条相隔的分钟数、刷新时间、查询类型
    /// </summary>
    public class PostEnableSiteManage
    {
        public static readonly PostEnableSiteManage Instance = new PostEnableSiteManage();

        /// <summary>
        /// Minutes between scheduled items in Add; 0 gives every item of an account the same time.
        /// </summary>
        public int PostMinute { get; set; }
        public List<Size> RefreshTimes { get; set; }
        public int SellSearchType { get; set; }
        public int RentSearchType { get; set; }
    }
}

/*
 * Runs queued post, delete and refresh items for one site account. Run enqueues the items and
 * checks the login, and logs in when needed. OnLogin then either fails every queued item or starts
 * Next. Next takes items one by one: it waits for each item's scheduled time, copies its data into
 * the current-item properties, and calls the subclass method for its action. The subclass ends the
 * item through ItemPostStop, PostNext or DoNext. Each of these calls Finish, which reports the
 * item and calls Next again; the _running/_advance flags turn such nested calls into loop passes.
 * The other types carry results, captcha requests and community lookups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace HouseClient
{
    /// <summary>
    /// 一个网站的发房类的基类。PostHouseDataManager 为每个网站账号建一个实例，先 CheckLogin，
    /// 未登录时 LoginProc（结果由子类通过 LoginCallback 报回），登录后逐条设置 CurrentHouseData 并调用
    /// PostHouseData / DeleteHouseData / RefreshHouseData；每条以 ItemPostStop、PostNext 或 DoNext 结束，
    /// 然后接着下一条。需要验证码时子类调用 UserInputImageCode，用户输入后经 InputImageCodeCallback 回到子类。
    /// </summary>
    public abstract class HousePostBase
    {
        /// <summary>
        /// Set by OnLogin after a successful login. UserInputImageCode reads it to decide whether a
        /// missing captcha handler fails the item or the login.
        /// </summary>
        protected bool _isLogin = false;
        protected Random _ran = new Random();

        /// <summary>
        /// Items waiting to run; Run fills the queue and Next or a failed login empties it.
        /// </summary>
        private Queue<PostItem> _queue = new Queue<PostItem>();
        /// <summary>
        /// The item now running. It is null between items, so Finish ignores a second end for the
        /// same item.
        /// </summary>
        private PostItem _current;
        /// <summary>
        /// True while Next's loop is on the stack.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Set when the running item ends inside the loop, so the loop takes the next item instead
        /// of recursing.
        /// </summary>
        private bool _advance;

        protected HousePostBase(Encoding encoding)
        {
            // Each poster gets its own HttpClient, so cookies and sessions stay separate per
            // account.
            PostHelper = new HousePostData(encoding, new HttpClient());
            // DisplayName and MobileNo start as the signed-in user's values, and subclasses can
            // overwrite them.
            DisplayName = HouseGlobal.CurrentUser.DisplayName;
            MobileNo = HouseGlobal.CurrentUser.MobileNO;
        }

        public HousePostData PostHelper { get; private set; }

        public SiteUserInfo CurrentSiteUser { get; set; }

        public HouseData CurrentHouseData { get; set; }

        public PostWebSite WebSite
        {
            get { return CurrentSiteUser == null ? null : CurrentSiteUser.WebSite; }
        }

        public string CurUrl { get; set; }

        public string CityId { get; set; }

        public string MobileNo { get; set; }

        public string DisplayName { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// 网站上这条房源的编号（删除、刷新用）
        /// </summary>
        public string CurDataRefId { get; set; }

        public bool IsCheckMobileNo { get; set; }

        public Action<bool, string> InputImageCodeCallbackHandler { get; set; }

        /// <summary>
        /// 登录结果，由子类在登录完成时调用
        /// </summary>
        public Action<bool, string> LoginCallback { get; set; }

        /// <summary>
        /// 该账号已登录（最近一次登录成功）；转载房源只用已登录的会话（PostHouseDataManager.FindLoginPoster）
        /// </summary>
        internal bool IsLogin
        {
            get { return _isLogin; }
            set { _isLogin = value; }
        }

        /// <summary>
        /// 一条结束时（成功或失败）通知管理器
        /// </summary>
        internal Action<PostItem> ItemFinished;
        /// <summary>
        /// 全部结束时通知管理器
        /// </summary>
        internal Action<HousePostBase> Finished;

        #region 子类实现

        protected abstract void LoginProc();

        protected abstract void PostHouseData();

        /// <summary>
        /// The default returns false, so Run always calls LoginProc unless a subclass overrides
        /// this.
        /// </summary>
        public virtual bool CheckLogin()
        {
            return false;
        }

        protected virtual void DeleteHouseData()
        {
            // The default ends the item as a failure with this message and moves on.
            PostNext("该网站不支持删除房源");
        }

        protected virtual bool RemoteDeleteHouseData()
        {
            return false;
        }

        protected virtual void RefreshHouseData()
        {
            PostNext("该网站不支持刷新房源");
        }

        public virtual Image ReGetImageCode()
        {
            return null;
        }

        public virtual void ReGetImageCode(Action<Image> callback)
        {
            // The asynchronous overload calls the synchronous one and invokes the callback at
            // once, possibly with null.
            callback(ReGetImageCode());
        }

        public virtual void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
            // The default only stores the callback; an override decides when to call it.
            InputImageCodeCallbackHandler = callback;
        }

        #endregion

        #region 子类调用

        /// <summary>
        /// 下载 url，内容含 marker 即为已登录
        /// </summary>
        protected bool CheckLogin(string url, string marker)
        {
            string html = PostHelper.DownloadString(url);
            // A null or empty page counts as not logged in.
            return !string.IsNullOrEmpty(html) && html.Contains(marker);
        }

        /// <summary>
        /// 把相对地址 url 转为相对 baseUrl 的完整地址
        /// </summary>
        protected string GetContextUrl(string baseUrl, string url)
        {
            return new Uri(new Uri(baseUrl), url).ToString();
        }

        protected string UploadImage(HouseImage img, Dictionary<string, string> formFields, Dictionary<string, string> headers, string url, string referer, string fileFieldName)
        {
            // The content type defaults to image/jpeg.
            return UploadImage(img, formFields, headers, url, referer, fileFieldName, "image/jpeg");
        }

        /// <summary>
        /// 以 multipart 上传一张图片，返回网站的应答
        /// </summary>
        protected string UploadImage(HouseImage img, Dictionary<string, string> formFields, Dictionary<string, string> headers, string url, string referer, string fileFieldName, string contentType)
        {
            HousePostWebPage page = new HousePostWebPage();
            if (formFields != null)
            {
                foreach (KeyValuePair<string, string> kv in formFields)
                {
                    page.SetValue(kv.Key, kv.Value);
                }
            }
            page.AddField(new FileTextField(null, img, fileFieldName, contentType));
            string html = null;
            // Send sets html to an empty string when no response arrives, so failure returns ""
            // rather than null.
            PostHelper.UploadImages(url, referer, page, headers, ref html);
            return html;
        }

        /// <summary>
        /// 请用户输入验证码
        /// </summary>
        protected void UserInputImageCode(InputImageCodeArgs args)
        {
            // Without a UI handler the captcha cannot be answered. After login that fails the
            // current item; before login it reports a failed login.
            Action<InputImageCodeArgs> handler = PostHouseDataManager.Instance.InputImageCodeHandler;
            if (handler == null)
            {
                if (_isLogin)
                {
                    PostNext(args.Prompt);
                }
                else
                {
                    LoginCallback(false, args.Prompt);
                }
                return;
            }
            // The handler must later call args.Input, which resumes the subclass.
            handler(args);
        }

        /// <summary>
        /// 请用户输入验证码，输入的内容交给 submit
        /// </summary>
        protected void AutoYzmEx(string prompt, Action<string> submit)
        {
            // The image is fetched synchronously here; the base ReGetImageCode returns null.
            UserInputImageCode(new InputImageCodeArgs(this, ReGetImageCode(), prompt) { Submit = submit });
        }

        /// <summary>
        /// 当前这条结束
        /// </summary>
        protected void ItemPostStop(HousePostStatus status)
        {
            Finish(status);
        }

        /// <summary>
        /// 当前这条失败，接着下一条
        /// </summary>
        protected void PostNext(string errorMsg)
        {
            // The failed status has an empty URL and carries errorMsg as its Message.
            Finish(new HousePostStatus(false, string.Empty) { Message = errorMsg });
        }

        /// <summary>
        /// 不记结果，接着下一条
        /// </summary>
        protected void DoNext()
        {
            // ItemFinished receives the item with a null Status, so listeners must allow for that.
            Finish(null);
        }

        #endregion

        #region 执行

        /// <summary>
        /// 开始执行这个账号的各条：先检查登录，未登录时登录
        /// </summary>
        internal void Run(List<PostItem> items)
        {
            foreach (PostItem item in items)
            {
                _queue.Enqueue(item);
            }
            // Subclasses report the login result through LoginCallback, which Run points at
            // OnLogin.
            LoginCallback = OnLogin;
            bool isLogin = false;
            try
            {
                // A CheckLogin that throws is treated as not logged in, and LoginProc still runs.
                isLogin = CheckLogin();
            }
            catch (Exception ex)
            {
                // A check that cannot run before the first login (e.g. its address comes from the login) is no login.
                LogManager.Error(GetType().Name + ".CheckLogin", ex);
            }
            try
            {
                if (!isLogin)
                {
                    // LoginProc may finish later; its result arrives through LoginCallback. If it
                    // throws, every queued item fails with the exception message.
                    LoginProc();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(GetType().Name + ".LoginProc", ex);
                OnLogin(false, ex.Message);
                return;
            }
            // Run starts the queue itself only when already logged in; otherwise it waits for
            // LoginCallback.
            if (isLogin)
            {
                OnLogin(true, string.Empty);
            }
        }

        private void OnLogin(bool ok, string msg)
        {
            if (!ok)
            {
                // A failed login gives every queued item the same failure message. Finished then
                // fires once for the account.
                while (_queue.Count > 0)
                {
                    PostItem item = _queue.Dequeue();
                    item.Status = new HousePostStatus(false, string.Empty) { Message = msg };
                    ItemFinished?.Invoke(item);
                }
                Finished?.Invoke(this);
                return;
            }
            // Marking the account logged in lets FindLoginPoster reuse this session and changes
            // how captcha failures are routed.
            _isLogin = true;
            Next();
        }

        private void Finish(HousePostStatus status)
        {
            PostItem item = _current;
            // A second end for the same item, for example PostNext after ItemPostStop, is ignored
            // here.
            if (item == null)
            {
                return;
            }
            _current = null;
            item.Status = status;
            ItemFinished?.Invoke(item);
            Next();
        }

        /// <summary>
        /// 执行下一条；子类在执行中结束当前条时只做标记，由这里的循环接着执行，不层层递归
        /// </summary>
        private void Next()
        {
            // Reentrant call: for example, PostHouseData ends its item synchronously while the
            // loop below is still running. The flag makes the loop continue once the subclass
            // returns.
            if (_running)
            {
                _advance = true;
                return;
            }
            _running = true;
            do
            {
                // Reset before dispatch. If the item ends later from another callback, _running is
                // already false and Next starts a new loop.
                _advance = false;
                if (_queue.Count == 0)
                {
                    _running = false;
                    // Finished fires once the queue is empty, including when Next starts with
                    // nothing queued.
                    Finished?.Invoke(this);
                    return;
                }
                _current = _queue.Dequeue();
                // Example: PostTime 10:05 with the clock at 10:00 sleeps five minutes on the
                // calling thread; a past or missing time does not wait.
                TimeSpan wait = _current.PostTime.HasValue ? _current.PostTime.Value - DateTime.Now : TimeSpan.Zero;
                if (wait > TimeSpan.Zero)
                {
                    System.Threading.Thread.Sleep(wait);
                }
                CurrentHouseData = _current.Data;
                Content = CurrentHouseData == null ? null : CurrentHouseData.Content;
                CurDataRefId = _current.DataId;
                try
                {
                    switch (_current.Action)
                    {
                        case PostAction.DeleteHouse:
                            DeleteHouseData();
                            break;
                        case PostAction.Refresh:
                            RefreshHouseData();
                            break;
                        default:
                            PostHouseData();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Error(GetType().Name + ".PostHouseData", ex);
                    // If the subclass had already ended the item before throwing, _current is null
                    // and this PostNext is ignored.
                    PostNext(ex.Message);
                }
            }
            while (_advance);
            _running = false;
        }

        #endregion
    }

    /// <summary>
    /// 一条房源的发布结果
    /// </summary>
    public class HousePostStatus
    {
        public HousePostStatus(bool isSuccess, string url)
        {
            IsSuccess = isSuccess;
            Url = url;
        }

        public static HousePostStatus Create(bool isSuccess, string url)
        {
            return new HousePostStatus(isSuccess, url);
        }

        public static HousePostStatus Create(bool isSuccess, string url, string remoteKey)
        {
            // RemoteKey holds the site's id for the listing.
            return new HousePostStatus(isSuccess, url) { RemoteKey = remoteKey };
        }

        public bool IsSuccess { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// 房源在网站上的编号
        /// </summary>
        public string RemoteKey { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 请用户输入验证码的参数；用户输入后调用 Input
    /// </summary>
    public class InputImageCodeArgs
    {
        public InputImageCodeArgs(HousePostBase sender, Image image, string prompt)
        {
            Sender = sender;
            Image = image;
            Prompt = prompt;
        }

        public HousePostBase Sender { get; private set; }
        public Image Image { get; set; }
        public string Prompt { get; private set; }
        internal Action<string> Submit { get; set; }

        /// <summary>
        /// 交回用户输入的验证码；callback(false, 消息) 表示要重新输入
        /// </summary>
        public void Input(string imageCode, Action<bool, string> callback)
        {
            // With Submit set, the code goes straight to Submit and the callback reports success
            // at once. Otherwise the sender's InputImageCodeCallback decides.
            if (Submit != null)
            {
                Submit(imageCode);
                callback(true, string.Empty);
            }
            else
            {
                Sender.InputImageCodeCallback(imageCode, callback);
            }
        }
    }

    public class CommunityInfoItem
    {
        public string CommunityId { get; set; }
        public string CommunityName { get; set; }
        public string CommunityAddress { get; set; }
    }

    /// <summary>
    /// Returns the site's candidate communities for a name.
    /// </summary>
    public delegate List<CommunityInfoItem> GetCommunityInfoListHandler(string name);

    /// <summary>
    /// 按小区名在网站上查找小区：名称相同的优先，否则取第一个
    /// </summary>
    public class CommunityInfo
    {
        private readonly string _key;
        private readonly GetCommunityInfoListHandler _handler;

        public CommunityInfo(string key, GetCommunityInfoListHandler handler)
        {
            _key = key;
            _handler = handler;
        }

        public CommunityInfoItem Value { get; private set; }

        public bool Find()
        {
            List<CommunityInfoItem> list = _handler(_key);
            if (list == null || list.Count == 0)
            {
                return false;
            }
            // An exact name match wins, otherwise the first item. Example: key "A" with ["A Phase
            // 2", "A"] picks "A". On false, Value keeps its earlier value.
            Value = list.Find(i => i.CommunityName == _key) ?? list[0];
            return true;
        }
    }
}

/*
 * Static client-side gateway between the house-listing client and its HTTP handlers. It saves
 * houses together with their pictures, downloads houses and pictures into the local database and
 * image folders, changes status, deletes records, and sends follow-up and share requests. Every
 * request path comes from GetRequestUrl, which appends the current user's credentials. The host is
 * GetServerIp, or an image server picked by a picture's ServerId. Asynchronous methods run their
 * work on PostThreadManager threads and return results through InvokeControl.Invoke, so
 * InvokeControl must be set before they are called. Pictures are keyed by MD5 and mirrored in a
 * "crc" cache folder, so a picture fetched once can be copied instead of downloaded again.
 */
namespace HouseClient.CouldAres
{
    using HouseClient.Domain;
    using HouseCommon;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using Partner.Common;

    public class CouldHelper
    {
        /// <summary>
        /// Cut-off dates compared with a house's CreateTime. Houses created on or after
        /// HouseImageSplitTime get pictures stamped with the user's register date and marked new.
        /// New pictures of houses created on or after OssHouseImageSplitTime get ServerId
        /// NewServerId. Downloads fall back to the image handler only for houses created before the
        /// OSS date.
        /// </summary>
        public static readonly DateTime HouseImageSplitTime = new DateTime(2015, 3, 1);
        public static readonly DateTime OssHouseImageSplitTime = new DateTime(2015, 4, 10);
        /// <summary>
        /// Shared generator that GetServerId and GetMainHost use to pick a random entry from their
        /// lists.
        /// </summary>
        private static Random _ran = null;
        /// <summary>
        /// Post items waiting to be sent in one batch: AppendPostItem flushes at five entries, and
        /// Clear flushes whatever remains.
        /// </summary>
        public static List<HousePostItem> _postItems = null;
        /// <summary>
        /// ServerId values from 1 up to one below this value (0x2710, that is 10000) index
        /// HouseGlobal.ServerIps as ServerId - 1. A picture whose ServerId equals this value is
        /// read from OssImageHost instead.
        /// </summary>
        public static int NewServerId = 0x2710;
        /// <summary>
        /// Where the pictures of servers NewServerId are read from: appSettings "OssImageHost", {0} is the user's ServerId.
        /// </summary>
        public static string OssImageHost = ConfigurationManager.AppSettings["OssImageHost"];
        /// <summary>
        /// Six-digit year-month-day text; for example 2015-03-01 gives "150301", which
        /// GetGloblaImage and the OSS path split into "1503" and "01".
        /// </summary>
        public const string DateFormat = "yyMMdd";
        /// <summary>
        /// Guards only _isStart and _postItems; the other shared lists and fields are used without
        /// it.
        /// </summary>
        private static object SyncRoot = new object();
        /// <summary>
        /// Set by Start and cleared by Clear; ThreadProc keeps looping only while it is true.
        /// </summary>
        private static bool _isStart = false;
        private static Thread _thread = null;
        /// <summary>
        /// Receiver that GetDataList uses when it is called without a callback.
        /// </summary>
        public static Action<bool, object> Handler = null;
        /// <summary>
        /// Every asynchronous method calls Invoke on this control to run its callback on the
        /// control's thread; if it is null, they fail with a NullReferenceException.
        /// </summary>
        public static Control InvokeControl = null;
        /// <summary>
        /// Shared poster (UTF-8, no sleeping between requests) that sends picture uploads and OSS
        /// picture downloads.
        /// </summary>
        private static HousePostData _postHelper = null;
        /// <summary>
        /// Houses whose save succeeded, added on the InvokeControl thread. SaveHouseData checks
        /// this list to answer a repeated save of the same object within ten seconds without a
        /// request.
        /// </summary>
        private static List<HouseData> _tempSaveList = new List<HouseData>();

        static CouldHelper()
        {
            _postItems = new List<HousePostItem>();
            _ran = new Random();
            // IsSleep is turned off so picture uploads and OSS downloads go out without a pause.
            _postHelper = new HousePostData(Encoding.UTF8, new HttpClient());
            _postHelper.IsSleep = false;
        }

        /// <summary>
        /// Splits appSettings "ServerIds" on commas and returns one entry at random, untrimmed.
        /// GetServerIp passes it to int.Parse, so each entry must be a plain integer from 1 to
        /// ServerIps.Length. If the key is missing, Split is called on null and throws.
        /// </summary>
        public static string GetServerId()
        {
            string[] ids = ConfigurationManager.AppSettings["ServerIds"].Split(new char[] { ',' });
            int index = _ran.Next(ids.Length);
            return ids[index];
        }

        /// <summary>
        /// Double-checked set of the start flag; the inner check keeps two racing callers from both
        /// passing.
        /// </summary>
        public static void Start()
        {
            if (!_isStart)
            {
                lock (SyncRoot)
                {
                    if (!_isStart)
                    {
                        _isStart = true;
                    }
                }
            }
        }

        /// <summary>
        /// A single configured main server is returned without drawing a random number; otherwise
        /// any entry is equally likely. An empty array makes Next(0) return 0, and indexing it then
        /// throws.
        /// </summary>
        public static string GetMainHost()
        {
            if (HouseGlobal.MainServerIps.Length == 1)
            {
                return HouseGlobal.MainServerIps[0];
            }
            int length = HouseGlobal.MainServerIps.Length;
            int index = _ran.Next(length);
            return HouseGlobal.MainServerIps[index];
        }

        /// <summary>
        /// Hashes "&lt;LocalImage&gt;.source" when that file exists, else LocalImage itself. The
        /// bytes read are also handed back, so UploadImage and SaveGlobalImage can send or store
        /// them without reading the file again.
        /// </summary>
        private static string GetHouseImageCrc(HouseImage img, out byte[] buffer)
        {
            string path = img.LocalImage + ".source";
            if (!File.Exists(path))
            {
                path = img.LocalImage;
            }
            buffer = File.ReadAllBytes(path);
            return MD5Helper.Encode(buffer);
        }

        /// <summary>
        /// Builds crc/&lt;first four chars of createDate&gt;/&lt;rest&gt;/&lt;md5&gt; under
        /// CityManager.CurrentPath. For example, "150301" with md5 "ab12" gives crc\1503\01\ab12.
        /// It returns null when the folder or file would land outside crc, and creates only the
        /// date folder. A createDate shorter than four characters makes Substring throw.
        /// </summary>
        private static string GetGloblaImage(string md5, string createDate)
        {
            string root = Path.Combine(CityManager.CurrentPath, "crc");
            string path = Path.Combine(root, createDate.Substring(0, 4));
            path = Path.Combine(path, createDate.Substring(4));
            string file = Path.Combine(path, md5);
            if (!IsInsideFolder(root, path) || !IsInsideFolder(root, file))
            {
                return null;
            }
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return file;
        }

        /// <summary>
        /// The separator is appended so that a sibling such as "crc2" is not counted as inside
        /// "crc". Without it, C:\x\crc2\f would start with C:\x\crc. The folder itself is not
        /// counted as inside it. Both sides are full paths, so ".." segments are resolved before
        /// the case-insensitive comparison.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = Path.GetFullPath(folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull = baseFull + Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A flush triggered here runs on the caller's thread and makes a network request before
        /// returning.
        /// </summary>
        public static void AppendPostItem(HousePostItem item)
        {
            lock (SyncRoot)
            {
                _postItems.Add(item);
            }
            if (_postItems.Count >= 5)
            {
                FlushPostItem();
            }
        }

        /// <summary>
        /// Moves the pending items into a local list under the lock, so the request is sent outside
        /// it. Items appended during the request wait for the next flush. Taken items are not put
        /// back if Post throws. An empty queue sends nothing.
        /// </summary>
        public static void FlushPostItem()
        {
            List<HousePostItem> list = new List<HousePostItem>();
            lock (SyncRoot)
            {
                if (_postItems.Count > 0)
                {
                    list.AddRange(_postItems);
                    _postItems.Clear();
                }
            }
            if (list.Count > 0)
            {
                string url = GetRequestUrl("/Handler/UpdateFreeUserPostCount.ashx");
                int count = ProtobufHttpHelper.Post<List<HousePostItem>, int>(GetServerIp() + url, list);
            }
        }

        /// <summary>
        /// Writes the picture's bytes, taken from the .source file when present, into the crc
        /// cache. It does nothing when the cache path is null or a file is already there, so an
        /// existing cached copy is never overwritten.
        /// </summary>
        private static void SaveGlobalImage(HouseImage img)
        {
            string path = GetGloblaImage(img.Md5, img.CreateDate);
            if ((path != null) && !File.Exists(path))
            {
                byte[] buffer;
                GetHouseImageCrc(img, out buffer);
                File.WriteAllBytes(path, buffer);
            }
        }

        /// <summary>
        /// Picks the host from img.ServerId. Values 1 to NewServerId-1 use that server; for
        /// example, ServerId 3 uses ServerIps[2]. Anything else (0, negative, NewServerId or above)
        /// marks the picture new and uses the current user's server. The bytes are posted as
        /// "1.jpg" with create date, MD5, ServerId, NewPic flag and house id. Only a reply text of
        /// exactly "1" counts as success. Success records the MD5 in the local crc table and copies
        /// the file into the crc cache.
        /// </summary>
        private static bool UploadImage(HouseImage img, HouseData data)
        {
            byte[] buffer;
            string houseImageCrc = GetHouseImageCrc(img, out buffer);
            string host = null;
            if ((img.ServerId > 0) && (img.ServerId < NewServerId))
            {
                host = HouseGlobal.ServerIps[img.ServerId - 1];
            }
            else
            {
                img.IsNewPic = true;
                host = HouseGlobal.ServerIps[HouseGlobal.CurrentUser.ServerId - 1];
            }
            string url = GetRequestUrl("/Handler/UpImageModule.ashx?a=1&v=2");
            HousePostWebPage page = new HousePostWebPage();
            page.SetValue("UserId", HouseGlobal.CurrentUser.UserId.ToString());
            string fileName = img.LocalImage + ".source";
            if (!File.Exists(fileName))
            {
                fileName = img.LocalImage;
            }
            FileTextField field = new FileTextField(null, buffer, "1.jpg", "file", "application/octet-stream");
            page.AddField(field);
            page.SetValue("CreateTime", img.CreateDate);
            page.SetValue("Crc", houseImageCrc);
            page.SetValue("ServerId", img.ServerId.ToString());
            page.SetValue("NewPic", img.IsNewPic ? "1" : "0");
            page.SetValue("HouseId", data.DbId.ToString());
            string result = string.Empty;
            _postHelper.UploadImages(host + url, null, page, null, ref result);
            if (result == "1")
            {
                HouseDbHelper.SaveImageCrc(houseImageCrc, img.ServerId, img.CreateDate);
                SaveGlobalImage(img);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Polls the start flag every 100 ms and exits once Clear resets it. An exception is logged
        /// and the loop carries on.
        /// </summary>
        private static void ThreadProc()
        {
            while (_isStart)
            {
                try
                {
                    Thread.Sleep(100);
                }
                catch (Exception exception)
                {
                    LogManager.Error("HouseListPage:ThreadProc", exception);
                }
            }
        }

        /// <summary>
        /// The flag is cleared before the final flush. Any exception from the flush is swallowed,
        /// so Clear always returns normally.
        /// </summary>
        public static void Clear()
        {
            if (_isStart)
            {
                lock (SyncRoot)
                {
                    if (_isStart)
                    {
                        _isStart = false;
                    }
                }
            }
            try
            {
                FlushPostItem();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expects at least eight characters as yyyyMMdd; for example, "20150301" gives 1 March
        /// 2015. A part that does not parse becomes 0, and new DateTime then throws for that zero
        /// year, month or day. A shorter string throws from Substring.
        /// </summary>
        public static DateTime ParseStringToDateTime(string d)
        {
            int year = 0;
            int.TryParse(d.Substring(0, 4), out year);
            int month = 0;
            int.TryParse(d.Substring(4, 2), out month);
            int day = 0;
            int.TryParse(d.Substring(6, 2), out day);
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Both branches treat the server id as a 1-based index into ServerIps. In server mode, a
        /// random id from configuration is used on each call. Otherwise the current user's ServerId
        /// is used; for example, ServerId 2 gives ServerIps[1].
        /// </summary>
        public static string GetServerIp()
        {
            int serverId = 0;
            if (CityManager.IsServer)
            {
                serverId = int.Parse(GetServerId());
                return HouseGlobal.ServerIps[serverId - 1];
            }
            return HouseGlobal.ServerIps[HouseGlobal.CurrentUser.ServerId - 1];
        }

        /// <summary>
        /// Saves a house synchronously. It works on a clone, so the caller's object changes only in
        /// UpdateTime, DbId and, on retry, Content. The steps run in order: fill the temp customer
        /// fields, shrink and cap the pictures, give each picture an MD5 and a server, ask the main
        /// host about older pictures, post the house, then upload missing pictures and rebuild the
        /// local files and database rows. It returns the server's response, which is null when Post
        /// returned null.
        /// </summary>
        public static HouseSaveResponse InnerSaveHouseData(HouseData data)
        {
            string folder;
            // UpdateTime is stamped on the original before cloning. SaveHouseData's ten-second
            // repeat check reads this value on the caller's object.
            data.UpdateTime = HouseGlobal.SrvDateTime;
            HouseData copy = data.Clone(false);
            // DbId is set explicitly on the copy. Zero marks a new house, which also gets its
            // CreateTime from server time and so falls on the newer side of the split dates.
            copy.DbId = data.DbId;
            if (data.DbId == 0)
            {
                copy.CreateTime = HouseGlobal.SrvDateTime;
            }
            // Blank temp customer name and phone are filled from CustomerData. The phone falls
            // back further to the phone image URL when the phone text is also empty.
            if (string.IsNullOrEmpty(copy.TempCustomerName))
            {
                copy.TempCustomerName = copy.CustomerData.Customer;
            }
            if (string.IsNullOrEmpty(copy.TempCustomerTel))
            {
                copy.TempCustomerTel = copy.CustomerData.CustomerTel;
                if (string.IsNullOrEmpty(copy.TempCustomerTel))
                {
                    copy.TempCustomerTel = copy.CustomerData.CustomerTelImgUrl;
                }
            }
            copy.isMorePic = false;
            copy.isMorePic = copy.IsMorePic;
            // The user's register date as yyMMdd, for example "150301".
            copy.RegDate = HouseGlobal.CurrentUser.RegisterTime.ToString("yyMMdd");
            copy.HouseSaveImages = new List<HouseImage>();
            List<HouseImage> list = new List<HouseImage>();
            List<HouseImage> roomImages = new List<HouseImage>();
            List<HouseImage> houseTypeImages = new List<HouseImage>();
            List<HouseImage> areaImages = new List<HouseImage>();
            // Only pictures whose local file exists are kept. A picture that fails to load as an
            // image is still kept, unscaled.
            foreach (HouseImage item in copy.AllImagesWithoutDefault)
            {
                if (File.Exists(item.LocalImage))
                {
                    System.Drawing.Image imageFromFile = ImageDeal.GetImageFromFile(item.LocalImage);
                    if (imageFromFile != null)
                    {
                        // Limits are 1024 wide, 800 high and 0x32000 bytes (204800). Exceeding any
                        // one of them makes a copy scaled by ScaleCutEx, saved at quality 80 under
                        // a new GUID name in "temp", and LocalImage then points to that copy. For
                        // example, a 1600x1200 file of 150 KB is scaled because of its width. The
                        // original file is left in place.
                        int width = 0x400;
                        int height = 800;
                        FileInfo info = new FileInfo(item.LocalImage);
                        if (((imageFromFile.Width > width) || (imageFromFile.Height > height)) || (info.Length > 0x32000L))
                        {
                            folder = Path.Combine(CityManager.CurrentPath, "temp");
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }
                            string path = Path.Combine(folder, Guid.NewGuid().ToString("N"));
                            System.Drawing.Image scaled = ImageDeal.ScaleCutEx(imageFromFile, width, height);
                            ImageDeal.SaveQuality(scaled, path, 80L);
                            scaled.Dispose();
                            item.LocalImage = path;
                        }
                        imageFromFile.Dispose();
                    }
                    item.UserId = HouseGlobal.CurrentUser.UserId;
                    // Picture types other than the three handled here fall through and are dropped
                    // from the save.
                    switch (item.ImageType)
                    {
                        case HouseImageEnum.RoomImage:
                            roomImages.Add(item);
                            break;

                        case HouseImageEnum.CommonImage:
                            areaImages.Add(item);
                            break;

                        case HouseImageEnum.HouseTypeImage:
                            houseTypeImages.Add(item);
                            break;
                    }
                }
            }
            // Keeps the first 10 room, 8 common and 3 house-type pictures in their original order.
            // HouseSaveImages is then ordered room, house type, common.
            if (roomImages.Count > 10)
            {
                roomImages = roomImages.GetRange(0, 10);
            }
            if (areaImages.Count > 8)
            {
                areaImages = areaImages.GetRange(0, 8);
            }
            if (houseTypeImages.Count > 3)
            {
                houseTypeImages = houseTypeImages.GetRange(0, 3);
            }
            copy.HouseSaveImages.AddRange(roomImages);
            copy.HouseSaveImages.AddRange(houseTypeImages);
            copy.HouseSaveImages.AddRange(areaImages);
            copy.Images = roomImages;
            copy.HouseTypeImages = houseTypeImages;
            copy.AreaImages = areaImages;
            List<string> storedMd5s = new List<string>();
            // Maps each MD5 to its local file so that pictures returned by the server can be tied
            // back to files. Two pictures with the same MD5 keep the later path.
            Dictionary<string, string> localFiles = new Dictionary<string, string>();
            foreach (HouseImage image in copy.HouseSaveImages)
            {
                // An MD5 already present is kept. Only missing ones are computed, from the current
                // LocalImage, which may be the scaled copy.
                if (string.IsNullOrEmpty(image.Md5))
                {
                    image.Md5 = MD5Helper.EncodeFile(image.LocalImage);
                }
                image.UserId = HouseGlobal.CurrentUser.UserId;
                localFiles[image.Md5] = image.LocalImage;
                // Houses created on or after HouseImageSplitTime stamp pictures with the register
                // date and mark them new. Only pictures not yet on the server (Id 0) get a server:
                // NewServerId from the OSS date on, otherwise 0. Older houses take date and server
                // from the local crc table, with -1 mapped to 0.
                if (copy.CreateTime >= HouseImageSplitTime)
                {
                    image.CreateDate = HouseGlobal.CurrentUser.RegisterTime.ToString("yyMMdd");
                    image.IsNewPic = true;
                    if (image.Id == 0)
                    {
                        if (copy.CreateTime >= OssHouseImageSplitTime)
                        {
                            image.ServerId = NewServerId;
                        }
                        else
                        {
                            image.ServerId = 0;
                        }
                    }
                }
                else
                {
                    ImageCrcInfo crc = HouseDbHelper.GetCrc(image.Md5);
                    image.CreateDate = crc.CDate;
                    image.ServerId = crc.ServerId;
                    if (image.ServerId == -1)
                    {
                        image.ServerId = 0;
                    }
                }
                // Pictures with no date, or marked new, go to the cloud lookup list. Every picture
                // of a house on the newer side goes there. The rest are remembered as already
                // stored, so they are not uploaded again.
                if (string.IsNullOrEmpty(image.CreateDate) || image.IsNewPic)
                {
                    list.Add(image);
                }
                else
                {
                    storedMd5s.Add(image.Md5);
                }
            }
            Dictionary<string, HouseAllImageRsp> cloudImages = new Dictionary<string, HouseAllImageRsp>();
            // The cloud lookup is made only for houses created before HouseImageSplitTime. For
            // newer houses cloudImages stays empty and no picture is skipped because of it.
            // Replies are keyed by their Crc, matched to pictures by MD5.
            if ((list.Count > 0) && (copy.CreateTime < HouseImageSplitTime))
            {
                string lookupUrl = GetMainHost() + GetRequestUrl("/Handler/GetHouseAllImagesHandler.ashx?a=1");
                List<HouseAllImageRsp> cloudImageList = ProtobufHttpHelper.Post<List<HouseImage>, List<HouseAllImageRsp>>(lookupUrl, list);
                if (cloudImageList != null)
                {
                    foreach (HouseAllImageRsp rsp in cloudImageList)
                    {
                        cloudImages[rsp.Crc] = rsp;
                    }
                }
            }
            // A picture found in the cloud takes the server's ServerId and CreateDate, replacing
            // the ones set above.
            foreach (HouseImage image in copy.HouseSaveImages)
            {
                HouseAllImageRsp rsp = null;
                if (cloudImages.TryGetValue(image.Md5, out rsp))
                {
                    image.ServerId = rsp.ServerId;
                    image.CreateDate = rsp.CreateDate;
                }
            }
            copy.UserId = HouseGlobal.CurrentUser.UserId;
            // GetRequestUrl already ends with a query string, so the extra limits are joined with
            // "&". The logged URL leaves out the credential query. In server mode, each
            // GetServerIp call draws a new random server, so the request may go to a different
            // host than the one logged.
            string url = GetRequestUrl("/Handler/UpdateHouseHandler.ashx") + "&maxcount=" + HouseGlobal.MaxHouseCount.ToString() + "&maxcountsec=" + HouseGlobal.MaxHouseCountSec.ToString();
            string handlerUrl = GetServerIp() + "/Handler/UpdateHouseHandler.ashx";
            LogManager.Error("InnerSaveHouseData：" + handlerUrl);
            HouseSaveResponse response = ProtobufHttpHelper.Post<HouseData, HouseSaveResponse>(GetServerIp() + url, copy, 0x2d);
            Dictionary<int, HouseImage> imagesById = new Dictionary<int, HouseImage>();
            if (response != null)
            {
                // Only a positive Id starts local work. The Id is written back to both the
                // caller's object and the copy, and the house's local picture rows are deleted
                // before they are re-inserted below.
                if (response.Id > 0)
                {
                    data.DbId = response.Id;
                    copy.DbId = response.Id;
                    folder = Path.Combine(DBKey.Default.ImagePath, response.Id.ToString());
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    HouseDbHelper.DeleteHouseImages(DBKey.Default, response.Id);
                    if ((response.Images != null) && (response.Images.Count > 0))
                    {
                        List<HouseImage> uploaded = new List<HouseImage>();
                        foreach (HouseImage image in response.Images)
                        {
                            // Pictures returned by the server are tied to local files through
                            // their MD5. An MD5 that was not sent makes the indexer throw, and the
                            // exception reaches the caller.
                            image.LocalImage = localFiles[image.Md5];
                            imagesById[image.Id] = image;
                            HouseAllImageRsp rsp = null;
                            // New pictures (IsNewPic) are uploaded too: UploadImage sends them to the user's server with NewPic=1.
                            if ((cloudImages.TryGetValue(image.Md5, out rsp) && (rsp.Number > 0)) || storedMd5s.Contains(image.Md5))
                            {
                                continue;
                            }
                            // A failed upload is not retried; the picture still gets its local row
                            // below.
                            if (UploadImage(image, data))
                            {
                                uploaded.Add(image);
                            }
                        }
                    }
                    // The house is saved locally before the picture files are moved, so the rows
                    // inserted next belong to the saved house.
                    HouseDbHelper.SaveHouseData(DBKey.Default, copy, false, false, false, false);
                    if (response.Images != null)
                    {
                        foreach (HouseImage image in response.Images)
                        {
                            // Each picture is moved to <ImagePath>/<Id>/<HouseLocalName> unless it
                            // is already there or the name escapes the folder. If another picture
                            // currently lives at that target, its file is first copied to its own
                            // target, or to temp when that spot is taken or outside the folder.
                            // For example, when A's target is B's current file, B is copied aside
                            // before A overwrites it.
                            string sourceFileName = Path.Combine(folder, image.HouseLocalName);
                            if ((sourceFileName != image.LocalImage) && IsInsideFolder(folder, sourceFileName))
                            {
                                try
                                {
                                    foreach (HouseImage other in response.Images)
                                    {
                                        if ((image.Id != other.Id) && (sourceFileName == other.LocalImage))
                                        {
                                            if (File.Exists(sourceFileName))
                                            {
                                                string otherFile = Path.Combine(folder, other.HouseLocalName);
                                                if ((File.Exists(otherFile) && File.Exists(other.LocalImage)) || !IsInsideFolder(folder, otherFile))
                                                {
                                                    string tempFolder = Path.Combine(CityManager.CurrentPath, "temp");
                                                    string tempFile = Path.Combine(tempFolder, Guid.NewGuid().ToString("N") + ".jpg");
                                                    File.Copy(other.LocalImage, tempFile);
                                                    other.LocalImage = tempFile;
                                                }
                                                else
                                                {
                                                    File.Copy(other.LocalImage, otherFile);
                                                    other.LocalImage = otherFile;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    if (File.Exists(sourceFileName))
                                    {
                                        File.Delete(sourceFileName);
                                    }
                                    // Copy errors are swallowed, and LocalImage still points to
                                    // the target afterwards. Every returned picture, moved or not,
                                    // gets a database row.
                                    File.Copy(image.LocalImage, sourceFileName, true);
                                }
                                catch
                                {
                                }
                                image.LocalImage = sourceFileName;
                                if (image.ImageType == HouseImageEnum.RoomImage)
                                {
                                    HouseDbHelper.SafeWaterProc(image);
                                }
                            }
                            HouseDbHelper.InsertImagesToDb(data, image, DBKey.Default);
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Posts the status change on a worker thread; the server returns 1 for success. The
        /// callback runs on InvokeControl's thread with true only for 1, and with false for any
        /// other reply or an exception.
        /// </summary>
        public static void UpdateHouseStatus(HouseStatusArgs args, Action<bool> callback)
        {
            PostThreadManager.Instace.GetUseThread(() => {
                try
                {
                    string url = GetRequestUrl("/Handler/getHouseHandler.ashx?o=us");
                    int result = ProtobufHttpHelper.Post<HouseStatusArgs, int>(GetServerIp() + url, args);
                    if (result == 1)
                    {
                        // The copy kept here takes the status too: the cloud leaves the house's UpdateTime, so DownloadList
                        // goes on taking the copy, and an edit starting from it would save the old status back.
                        HouseData houseData = HouseDbHelper.GetHouseData(args.HouseId);
                        if (houseData != null)
                        {
                            houseData.Status = args.Stauts;
                            HouseDbHelper.SaveHouseData(DBKey.Default, houseData, false, false, false, false);
                        }
                    }
                    InvokeControl.Invoke(callback, new object[] { result == 1 });
                }
                catch (Exception exception)
                {
                    LogManager.Error("UpdateHouseStatus:" + exception.ToString());
                    InvokeControl.Invoke(callback, new object[] { false });
                }
            }, new SiteUserInfo());
        }

        /// <summary>
        /// A repeat save is answered locally when the same object is in _tempSaveList and less than
        /// ten seconds have passed since its last save. For example, a save at 12:00:00 repeated at
        /// 12:00:05 gets the stored DbId without a request; at 12:00:11 it is saved again. The
        /// entry is removed, so only one repeat is short-circuited. In that case the handler runs
        /// directly on the caller's thread.
        /// </summary>
        public static void SaveHouseData(HouseData data, Action<bool, object> handler)
        {
            if (_tempSaveList.Contains(data) && (data.UpdateTime.AddSeconds(10.0) > HouseGlobal.SrvDateTime))
            {
                HouseSaveResponse response = new HouseSaveResponse {
                    Id = data.DbId
                };
                handler(true, response);
                _tempSaveList.Remove(data);
            }
            else
            {
                InnerSaveByThread(data, handler);
            }
        }

        /// <summary>
        /// A non-null response adds the house to _tempSaveList on InvokeControl's thread before the
        /// handler is called. An error whose text contains "404" while Content is non-empty clears
        /// Content on the caller's object and saves again. The second failure then has empty
        /// Content and ends with the fixed failure message.
        /// </summary>
        private static void InnerSaveByThread(HouseData data, Action<bool, object> handler)
        {
            PostThreadManager.Instace.GetUseThread(() => {
                try
                {
                    HouseSaveResponse response = InnerSaveHouseData(data);
                    if (response != null)
                    {
                        InvokeControl.Invoke(new Action(() => _tempSaveList.Add(data)));
                        InvokeControl.Invoke(handler, new object[] { true, response });
                    }
                    else
                    {
                        InvokeControl.Invoke(handler, new object[] { false, response });
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Error("SaveHouseData:" + exception.ToString());
                    if (exception.ToString().Contains("404") && !string.IsNullOrEmpty(data.Content))
                    {
                        data.Content = string.Empty;
                        InnerSaveByThread(data, handler);
                    }
                    else
                    {
                        InvokeControl.Invoke(handler, new object[] { false, "保存失败，请联系客服" });
                    }
                }
            }, new SiteUserInfo());
        }

        /// <summary>
        /// Sends the record ids with the user id and register date under the given operation code.
        /// The callback gets no outcome and runs after success and failure alike, on
        /// InvokeControl's thread.
        /// </summary>
        private static void innerDelete(List<int> lists, Action callback, string action)
        {
            PostThreadManager.Instace.GetUseThread(() => {
                try
                {
                    string url = GetRequestUrl("/Handler/getHouseHandler.ashx?o=" + action);
                    DeleteArgs args = new DeleteArgs {
                        List = lists,
                        UserId = HouseGlobal.CurrentUser.UserId,
                        RegDate = HouseGlobal.CurrentUser.RegisterTime.ToString("yyMMdd")
                    };
                    int count = ProtobufHttpHelper.Post<DeleteArgs, int>(GetServerIp() + url, args);
                    InvokeControl.Invoke(callback);
                }
                catch (Exception exception)
                {
                    LogManager.Error("innerDelete:" + exception.ToString());
                    InvokeControl.Invoke(callback);
                }
            }, new SiteUserInfo());
        }

        /// <summary>
        /// Operation code "rd".
        /// </summary>
        public static void ReSetHouse(List<int> lists, Action callback)
        {
            innerDelete(lists, callback, "rd");
        }

        /// <summary>
        /// Operation code "d".
        /// </summary>
        public static void Delete(List<int> lists, Action callback)
        {
            innerDelete(lists, callback, "d");
        }

        /// <summary>
        /// Operation code "pd".
        /// </summary>
        public static void DeletePhysical(List<int> lists, Action callback)
        {
            innerDelete(lists, callback, "pd");
        }

        /// <summary>
        /// Appends "?" or "&amp;" depending on whether a query already exists, then the URL-encoded
        /// user name and password and ischeck=1. For example, "/h.ashx?o=get" becomes
        /// "/h.ashx?o=get&amp;u=...&amp;p=...&amp;ischeck=1". The result is a path only; callers
        /// put the host in front.
        /// </summary>
        public static string GetRequestUrl(string baseUrl)
        {
            if (baseUrl.IndexOf('?') == -1)
            {
                baseUrl = baseUrl + "?";
            }
            else
            {
                baseUrl = baseUrl + "&";
            }
            return (((baseUrl + "u=" + System.Web.HttpUtility.UrlEncode(HouseGlobal.CurrentUser.UserName)) + "&p=" + System.Web.HttpUtility.UrlEncode(HouseGlobal.CurrentUser.Password)) + "&ischeck=1");
        }

        /// <summary>
        /// For each house, the local copy is used when its UpdateTime matches to the second.
        /// Otherwise the house is fetched with InnerGetHouseData, which stores it, and read back
        /// from the local database. Times such as 12:00:00.4 and 12:00:00.9 count as equal. A house
        /// whose fetch returns no data is left out. After an exception the callback still gets the
        /// houses gathered so far.
        /// </summary>
        public static void DownloadList(List<HouseData> list, Action<List<HouseData>> callback)
        {
            PostThreadManager.Instace.GetUseThread(() => {
                List<HouseData> targetData = new List<HouseData>();
                try
                {
                    string format = "yyyy-MM-dd HH:mm:ss";
                    foreach (HouseData data in list)
                    {
                        HouseData houseData = HouseDbHelper.GetHouseData(data.DbId);
                        if ((houseData == null) || (data.UpdateTime.ToString(format) != houseData.UpdateTime.ToString(format)))
                        {
                            HouseDataResponse response = InnerGetHouseData(data.DbId);
                            if ((response != null) && (response.Data != null))
                            {
                                houseData = HouseDbHelper.GetHouseData(data.DbId);
                                targetData.Add(houseData);
                            }
                        }
                        else
                        {
                            targetData.Add(houseData);
                        }
                    }
                    InvokeControl.Invoke(callback, new object[] { targetData });
                }
                catch (Exception exception)
                {
                    LogManager.Error("DownloadList:" + exception.ToString());
                    InvokeControl.Invoke(callback, new object[] { targetData });
                }
            }, new SiteUserInfo());
        }

        /// <summary>
        /// Fetches one house, rebuilds its picture rows, and makes sure each picture file is in
        /// &lt;ImagePath&gt;/&lt;DbId&gt;. A file whose hash equals its MD5 is kept. Otherwise the
        /// picture is copied from the crc cache, downloaded from OSS when ServerId is NewServerId,
        /// or requested from the image handler. The house is then saved locally and its post
        /// records replaced. Null or data-less responses are returned untouched.
        /// </summary>
        private static HouseDataResponse InnerGetHouseData(int id)
        {
            GetHouseDataArgs args = new GetHouseDataArgs {
                HouseId = id,
                UserId = HouseGlobal.CurrentUser.UserId
            };
            string url = GetRequestUrl("/Handler/getHouseHandler.ashx?o=get");
            HouseDataResponse response = ProtobufHttpHelper.Post<GetHouseDataArgs, HouseDataResponse>(GetServerIp() + url, args);
            if (response != null && response.Data != null)
            {
                string path = Path.Combine(DBKey.Default.ImagePath, response.Data.DbId.ToString());
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                HouseDbHelper.DeleteHouseImages(DBKey.Default, id);
                if (response.Data.HouseSaveImages != null)
                {
                    string serverIp = GetServerIp();
                    foreach (HouseImage image in response.Data.HouseSaveImages)
                    {
                        string crc;
                        byte[] buffer;
                        string ossPath;
                        string ossUrl;
                        bool downloaded;
                        string contentType;
                        // A picture whose name would leave the house folder is skipped with no row
                        // and no file.
                        string sourceFileName = Path.Combine(path, image.HouseLocalName);
                        if (!IsInsideFolder(path, sourceFileName))
                        {
                            continue;
                        }
                        image.LocalImage = sourceFileName;
                        // The row is inserted before the file is checked, so a picture whose
                        // download fails still has a row.
                        HouseDbHelper.InsertImagesToDb(response.Data, image, DBKey.Default);
                        if (File.Exists(sourceFileName))
                        {
                            // GetHouseImageCrc prefers a ".source" file, so when one exists it is
                            // that file's hash that is compared with Md5.
                            crc = GetHouseImageCrc(image, out buffer);
                            if (crc == image.Md5)
                            {
                                continue;
                            }
                        }
                        string globlaImage = GetGloblaImage(image.Md5, image.CreateDate);
                        if (File.Exists(sourceFileName))
                        {
                            File.Delete(sourceFileName);
                        }
                        if (!string.IsNullOrEmpty(globlaImage) && File.Exists(globlaImage))
                        {
                            File.Copy(globlaImage, sourceFileName);
                        }
                        else
                        {
                            if (image.ServerId == NewServerId)
                            {
                                // The OSS object path is yyMM/dd/userId/houseId/md5. For example,
                                // CreateDate "150301", user 7, house 42 and MD5 m give
                                // "1503/01/7/42/m". That is joined to OssImageHost formatted with
                                // the user's ServerId. Backslashes from Path.Combine are turned
                                // into "/" for the URL.
                                ossPath = Path.Combine(image.CreateDate.Substring(0, 4), image.CreateDate.Substring(4));
                                ossPath = Path.Combine(ossPath, HouseGlobal.CurrentUser.UserId.ToString());
                                ossPath = Path.Combine(ossPath, image.HouseId.ToString());
                                ossPath = Path.Combine(ossPath, image.Md5);
                                ossPath = ossPath.Replace(@"\", "/");
                                ossUrl = string.Format(OssImageHost, HouseGlobal.CurrentUser.ServerId) + ossPath;
                                downloaded = _postHelper.UploadData(new Uri(ossUrl), null, null, null, HttpMethod.Get, out buffer, out contentType, 3);
                                // When OSS returns nothing, houses created before the OSS date
                                // fall back to the image handler. Newer houses are left without
                                // the file.
                                if ((buffer == null) && (response.Data.CreateTime < OssHouseImageSplitTime))
                                {
                                    buffer = GetHouseImageBuffer(image);
                                }
                                // When bytes arrive, they are written to the house folder, copied
                                // into the crc cache, and recorded in the local crc table. When
                                // none arrive, the old file has already been deleted and stays
                                // absent.
                                if (buffer != null)
                                {
                                    File.WriteAllBytes(sourceFileName, buffer);
                                    SaveGlobalImage(image);
                                    HouseDbHelper.SaveImageCrc(image.Md5, image.ServerId, image.CreateDate);
                                }
                            }
                            else
                            {
                                buffer = GetHouseImageBuffer(image);
                                if (buffer != null)
                                {
                                    File.WriteAllBytes(sourceFileName, buffer);
                                    SaveGlobalImage(image);
                                    HouseDbHelper.SaveImageCrc(image.Md5, image.ServerId, image.CreateDate);
                                }
                            }
                        }
                        // Room pictures are passed to SafeWaterProc whether their file was
                        // obtained or not.
                        if (image.ImageType == HouseImageEnum.RoomImage)
                        {
                            HouseDbHelper.SafeWaterProc(image);
                        }
                    }
                }
                HouseDbHelper.SaveHouseData(DBKey.Default, response.Data, false, false, false, false);
                // Post records are replaced only when the response carries a list. The current
                // local time is stored as each post's time.
                if (response.PostItems != null)
                {
                    HouseDbHelper.DeletePostInfo(DBKey.Default, id);
                    foreach (HousePostItem item in response.PostItems)
                    {
                        HouseDbHelper.UpdatePost(item.HouseId, item.SiteId, item.Title, item.Url, item.DataId, item.AccountName, DateTime.Now, false);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Requests a picture's bytes by MD5, create date, server, user and house. It uses the same
        /// host choice as UploadImage but leaves IsNewPic unchanged. A null reply gives null.
        /// </summary>
        private static byte[] GetHouseImageBuffer(HouseImage img)
        {
            string url = GetRequestUrl("/Handler/UpImageModule.ashx?a=2");
            UploadImageArgs args = new UploadImageArgs {
                Crc = img.Md5,
                CreateTime = img.CreateDate,
                ServerId = img.ServerId,
                UserId = HouseGlobal.CurrentUser.UserId,
                HouseId = img.HouseId
            };
            string host = null;
            if ((img.ServerId > 0) && (img.ServerId < NewServerId))
            {
                host = HouseGlobal.ServerIps[img.ServerId - 1];
            }
            else
            {
                host = HouseGlobal.ServerIps[HouseGlobal.CurrentUser.ServerId - 1];
            }
            UploadImageArgs reply = ProtobufHttpHelper.Post<UploadImageArgs, UploadImageArgs>(host + url, args);
            if (reply != null)
            {
                return reply.Buffer;
            }
            return null;
        }

        /// <summary>
        /// A null response makes reading response.Data throw. That is caught, so the callback gets
        /// null both on failure and when the server sends no data.
        /// </summary>
        public static void GetHouseData(int id, Action<HouseData> callback)
        {
            PostThreadManager.Instace.GetUseThread(() => {
                try
                {
                    HouseDataResponse response = InnerGetHouseData(id);
                    InvokeControl.Invoke(callback, new object[] { response.Data });
                }
                catch (Exception exception)
                {
                    LogManager.Error("GetDataList:" + exception.ToString());
                    HouseData data = null;
                    InvokeControl.Invoke(callback, new object[] { data });
                }
            }, new SiteUserInfo());
        }

        /// <summary>
        /// Fills in the user id and attaches the request to the returned page, so the receiver
        /// knows which query it answers. Results go to the callback, or to the static Handler when
        /// the callback is null. A failed request passes false with the null response, and an
        /// exception passes false with an empty string.
        /// </summary>
        public static void GetDataList(HouseListRequest req, Action<bool, object> callback)
        {
            PostThreadManager.Instace.GetUseThread(() => {
                try
                {
                    req.UserId = HouseGlobal.CurrentUser.UserId;
                    string url = GetRequestUrl("/Handler/getHouseHandler.ashx?o=getlist");
                    HouseListPage response = ProtobufHttpHelper.Post<HouseListRequest, HouseListPage>(GetServerIp() + url, req);
                    if (response != null)
                    {
                        response.Req = req;
                        if (callback == null)
                        {
                            InvokeControl.Invoke(Handler, new object[] { true, response });
                        }
                        else
                        {
                            InvokeControl.Invoke(callback, new object[] { true, response });
                        }
                    }
                    else if (callback == null)
                    {
                        InvokeControl.Invoke(Handler, new object[] { false, response });
                    }
                    else
                    {
                        InvokeControl.Invoke(callback, new object[] { false, response });
                    }
                }
                catch (Exception exception)
                {
                    LogManager.Error("GetDataList:" + exception.ToString());
                    if (callback == null)
                    {
                        InvokeControl.Invoke(Handler, new object[] { false, string.Empty });
                    }
                    else
                    {
                        InvokeControl.Invoke(callback, new object[] { false, string.Empty });
                    }
                }
            }, new SiteUserInfo());
        }

        /// <summary>
        /// Returns a result with Code 500, without a request, for a null or empty list or after an
        /// exception. A null reply from Post replaces that default with null.
        /// </summary>
        public static HouseFollowUpAddResult SaveHouseFollowUpList(List<HouseFollowUp> list)
        {
            HouseFollowUpAddResult result = new HouseFollowUpAddResult {
                Code = 500
            };
            if ((list != null) && (list.Count > 0))
            {
                try
                {
                    string url = GetServerIp() + GetRequestUrl("/Handler/HouseFollowUpHandler.ashx?o=addlist");
                    result = ProtobufHttpHelper.Post<List<HouseFollowUp>, HouseFollowUpAddResult>(url, list);
                }
                catch (Exception exception)
                {
                    LogManager.Error("SaveHouseFollowUpList error:" + exception.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Code 500 is returned when the request throws; otherwise the server's reply is returned
        /// as it is, including null.
        /// </summary>
        public static HouseFollowUpAddResult SaveHouseFollowUp(HouseFollowUpAddArgs args)
        {
            HouseFollowUpAddResult result = new HouseFollowUpAddResult {
                Code = 500
            };
            try
            {
                string url = GetServerIp() + GetRequestUrl("/Handler/HouseFollowUpHandler.ashx?o=add");
                result = ProtobufHttpHelper.Post<HouseFollowUpAddArgs, HouseFollowUpAddResult>(url, args);
            }
            catch (Exception exception)
            {
                LogManager.Error("SaveHouseFollowUp error:" + exception.ToString());
            }
            return result;
        }

        /// <summary>
        /// An exception leaves a new empty result object; a successful call returns the reply as it
        /// is.
        /// </summary>
        public static HouseFollowUpSearchResult GetHouseFollowUpList(HouseFollowUpSearchArgs args)
        {
            HouseFollowUpSearchResult result = new HouseFollowUpSearchResult();
            try
            {
                string url = GetServerIp() + GetRequestUrl("/Handler/HouseFollowUpHandler.ashx?o=get");
                result = ProtobufHttpHelper.Post<HouseFollowUpSearchArgs, HouseFollowUpSearchResult>(url, args);
            }
            catch (Exception exception)
            {
                LogManager.Error("GetHouseFollowUpList error:" + exception.ToString());
            }
            return result;
        }

        /// <summary>
        /// Uses StringResource.ServerHost rather than the user's server. Code 500 stands when the
        /// request throws.
        /// </summary>
        public static HouseShareAddResult SaveHouseShare(HouseShareAddArgs args)
        {
            HouseShareAddResult result = new HouseShareAddResult {
                Code = 500
            };
            try
            {
                string url = StringResource.ServerHost + GetRequestUrl("Handler/HouseShareHandler.ashx?o=addlist");
                result = ProtobufHttpHelper.Post<HouseShareAddArgs, HouseShareAddResult>(url, args);
            }
            catch (Exception exception)
            {
                LogManager.Error("SaveHouseFollowUp error:" + exception.ToString());
            }
            return result;
        }

        /// <summary>
        /// The mobile number goes into the query string as given, with no URL encoding. The body is
        /// an empty argument object, and Code 500 stands when the request throws.
        /// </summary>
        public static HouseShareAddResult IsValidateShareMobileNo(string MobileNo)
        {
            HouseShareAddResult result = new HouseShareAddResult {
                Code = 500
            };
            try
            {
                string url = StringResource.ServerHost + GetRequestUrl("Handler/HouseShareHandler.ashx?o=isval&mobileno=" + MobileNo);
                HouseShareAddArgs args = new HouseShareAddArgs();
                result = ProtobufHttpHelper.Post<HouseShareAddArgs, HouseShareAddResult>(url, args);
            }
            catch (Exception exception)
            {
                LogManager.Error("SaveHouseFollowUp error:" + exception.ToString());
            }
            return result;
        }

        /// <summary>
        /// Fetches another user's house from the given server using that user's id, then turns it
        /// into a new house of the current user. UserId becomes the current user, DbId and Id
        /// become 0, each picture's Id and HouseId become 0, and the customer data is emptied.
        /// Nothing is saved. InnerSaveHouseData, given a zero DbId, will create it with a fresh
        /// CreateTime. It returns null when the server sends no response.
        /// </summary>
        public static HouseData DownloadHouseDataToMe(int id, int UserId, string serverIp)
        {
            GetHouseDataArgs args = new GetHouseDataArgs {
                HouseId = id,
                UserId = UserId
            };
            int userId = HouseGlobal.CurrentUser.UserId;
            string url = GetRequestUrl("/Handler/getHouseHandler.ashx?o=get");
            HouseDataResponse response = ProtobufHttpHelper.Post<GetHouseDataArgs, HouseDataResponse>(serverIp + url, args);
            if (response != null && response.Data != null)
            {
                response.Data.UserId = userId;
                response.Data.DbId = 0;
                response.Data.Id = response.Data.DbId.ToString();
                id = response.Data.DbId;
                // DbId is already 0 here, so the folder created is <ImagePath>/0.
                string path = Path.Combine(DBKey.Default.ImagePath, response.Data.DbId.ToString());
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (response.Data.HouseSaveImages != null)
                {
                    foreach (HouseImage image in response.Data.HouseSaveImages)
                    {
                        image.HouseId = response.Data.DbId;
                        image.Id = 0;
                    }
                }
                response.Data.CustomerData = new CustomerData();
            }
            return response == null ? null : response.Data;
        }
    }
}

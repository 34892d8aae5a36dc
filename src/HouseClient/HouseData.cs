/*
 * Holds one house, serialized with protobuf for exchange with the cloud, and carries the helpers
 * that crawler subclasses use to fill it from a WebBrowser page. Only members with a ProtoMember
 * tag travel; CurrentUrl, RootPath and the image counters stay on this machine. GetData records
 * the data type and dispatches to the virtual GetRentData or GetSellData. The subclasses override
 * these using GetTitle, GetInfo, GetPrice, GetHouseYear, GetFloor and AddPicture. Clone copies
 * every field by reflection and can deep-copy the nested parts, while UpdateImageCount lets
 * several download threads count finished images without a lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 一条房源。出售价格以万元计，出租以元/月计。
    /// 各网站的采集类（…SpiderForBrowser）继承本类，重写 GetRentData/GetSellData 从浏览器里的网页读出房源。
    /// </summary>
    [ProtoContract]
    public class HouseData
    {
        #region 编号、状态
        /// <summary>
        /// 本地（或云端）数据库里的编号；0 表示新房源
        /// </summary>
        [ProtoMember(1)]
        public int DbId { get; set; }
        /// <summary>
        /// 采集来源网站上的编号
        /// </summary>
        [ProtoMember(2)]
        public string Id { get; set; }
        [ProtoMember(3)]
        public int UserId { get; set; }
        /// <summary>
        /// 用户的注册日期 yyMMdd（云端保存时填写）
        /// </summary>
        [ProtoMember(4)]
        public string RegDate { get; set; }
        [ProtoMember(5)]
        public HouseDataType DataType { get; set; }
        [ProtoMember(6)]
        public HouseDataSubType SubType { get; set; }
        /// <summary>
        /// 有效、无效、已售、已租、重点推荐、推荐……
        /// </summary>
        [ProtoMember(7)]
        public string Status { get; set; } = "有效";
        [ProtoMember(8)]
        public DateTime CreateTime { get; set; }
        [ProtoMember(9)]
        public DateTime UpdateTime { get; set; }
        [ProtoMember(10)]
        public bool HasPosted { get; set; }
        [ProtoMember(11)]
        public bool IsAutoDelete { get; set; }
        [ProtoMember(12)]
        public bool IsHaveKey { get; set; }
        /// <summary>
        /// 跟进次数
        /// </summary>
        [ProtoMember(13)]
        public int FlowCount { get; set; }
        /// <summary>
        /// 带看次数
        /// </summary>
        [ProtoMember(14)]
        public int DaikanCount { get; set; }
        /// <summary>
        /// 房源编号（用户自己定的）
        /// </summary>
        [ProtoMember(15)]
        public string UserDefineCode { get; set; }
        /// <summary>
        /// 采集时网页的地址
        /// </summary>
        public string CurrentUrl { get; set; }
        /// <summary>
        /// 采集来源网站（EnName），图片下载目录用
        /// </summary>
        public string RootPath { get; set; }
        #endregion

        #region 描述
        [ProtoMember(16)]
        public string Title { get; set; }
        /// <summary>
        /// 房源描述，可能是 HTML
        /// </summary>
        [ProtoMember(17)]
        public string Content { get; set; }
        /// <summary>
        /// 区域（小区所在的片区）
        /// </summary>
        [ProtoMember(18)]
        public string AreaName { get; set; }
        /// <summary>
        /// 小区名
        /// </summary>
        [ProtoMember(19)]
        public string CommName { get; set; }
        /// <summary>
        /// 物业名称
        /// </summary>
        [ProtoMember(20)]
        public string Wymc { get; set; }
        [ProtoMember(21)]
        public string Address { get; set; }
        [ProtoMember(22)]
        public string PropCompany { get; set; }
        /// <summary>
        /// 物业费
        /// </summary>
        [ProtoMember(23)]
        public float PropFee { get; set; }
        /// <summary>
        /// 出售：万元；出租：元/月
        /// </summary>
        [ProtoMember(24)]
        public float Price { get; set; }
        /// <summary>
        /// 建筑面积（平米）
        /// </summary>
        [ProtoMember(25)]
        public float BuildArea { get; set; }
        /// <summary>
        /// 建成年份，例如 2005
        /// </summary>
        [ProtoMember(26)]
        public int HouseAge { get; set; }
        /// <summary>
        /// 朝向
        /// </summary>
        [ProtoMember(27)]
        public string HouseOri { get; set; }
        /// <summary>
        /// 装修情况
        /// </summary>
        [ProtoMember(28)]
        public string FitmentType { get; set; }
        [ProtoMember(29)]
        public string School { get; set; }
        [ProtoMember(30)]
        public string MiddleSchool { get; set; }
        [ProtoMember(31)]
        public bool IsOtherHouse { get; set; }
        [ProtoMember(32)]
        public bool IsOverFiveYear { get; set; }
        [ProtoMember(33)]
        public HouseExtType HouseExtType { get; set; }
        [ProtoMember(34)]
        public string TempCustomerName { get; set; }
        [ProtoMember(35)]
        public string TempCustomerTel { get; set; }

        /// <summary>
        /// Tags 42 to 46 and 36 below are out of declaration order; only the tag numbers identify
        /// fields on the wire, so none may be reused or renumbered. These parts are created with
        /// the object, so a new HouseData never has them null.
        /// </summary>
        [ProtoMember(42)]
        public HouseFloor HouseFloor = new HouseFloor();
        [ProtoMember(43)]
        public HouseType HouseType = new HouseType();
        [ProtoMember(44)]
        public RentData RentData = new RentData();
        [ProtoMember(45)]
        public ShopData ShopData = new ShopData();
        [ProtoMember(46)]
        public OfficeData OfficeData = new OfficeData();
        [ProtoMember(36)]
        public CustomerData CustomerData = new CustomerData();
        #endregion

        #region 图片
        /// <summary>
        /// 有没有图片（保存在云端时带上）
        /// </summary>
        [ProtoMember(37)]
        public bool isMorePic;
        /// <summary>
        /// 室内图
        /// </summary>
        [ProtoMember(38)]
        public List<HouseImage> Images = new List<HouseImage>();
        /// <summary>
        /// 户型图
        /// </summary>
        [ProtoMember(39)]
        public List<HouseImage> HouseTypeImages = new List<HouseImage>();
        /// <summary>
        /// 小区（公共）图
        /// </summary>
        [ProtoMember(40)]
        public List<HouseImage> AreaImages = new List<HouseImage>();
        /// <summary>
        /// 保存到云端的图片（以上三种合起来）
        /// </summary>
        [ProtoMember(41)]
        public List<HouseImage> HouseSaveImages = new List<HouseImage>();

        /// <summary>
        /// Changed only through Interlocked in UpdateImageCount, and read through CurImageCount.
        /// </summary>
        private int _curImageCount;
        /// <summary>
        /// 要下载的图片数
        /// </summary>
        public int TotalImageCount { get; set; }
        /// <summary>
        /// 已下载（或跳过）的图片数
        /// </summary>
        public int CurImageCount
        {
            get { return _curImageCount; }
        }

        /// <summary>
        /// 一张图片下载完（各下载线程都会调用）
        /// </summary>
        public void UpdateImageCount()
        {
            // An atomic increment, so two threads finishing at the same moment both get counted; a
            // plain ++ could lose one.
            Interlocked.Increment(ref _curImageCount);
        }

        public bool IsMorePic
        {
            // True when the flag is set or any of the three image lists has an entry; it builds a
            // combined list on each read.
            get { return isMorePic || AllImagesWithoutDefault.Count > 0; }
        }

        /// <summary>
        /// 房源自己的全部图片：室内图、户型图、小区图
        /// </summary>
        public List<HouseImage> AllImagesWithoutDefault
        {
            get
            {
                // A new list each time, so adding to the result leaves Images, HouseTypeImages and
                // AreaImages unchanged; HouseSaveImages is not included.
                List<HouseImage> list = new List<HouseImage>(Images);
                list.AddRange(HouseTypeImages);
                list.AddRange(AreaImages);
                return list;
            }
        }

        /// <summary>
        /// 发布用的全部图片
        /// </summary>
        public List<HouseImage> AllImages
        {
            get { return AllImagesWithoutDefault; }
        }
        #endregion

        #region 发布时用的写法
        public string SubTypeName
        {
            get
            {
                switch (SubType)
                {
                    case HouseDataSubType.None: return "住宅";
                    case HouseDataSubType.Villa: return "别墅";
                    case HouseDataSubType.Shop: return "商铺";
                    case HouseDataSubType.Office: return "写字楼";
                    case (HouseDataSubType)4: return "厂房";
                    case (HouseDataSubType)5: return "仓库";
                    case HouseDataSubType.GndsHouse: return "土地";
                    case (HouseDataSubType)7: return "车位";
                    // The only case that depends on DataType: Sell gives 求购, and Rent or any other
                    // type gives 求租.
                    case HouseDataSubType.Buying: return DataType == HouseDataType.Sell ? "求购" : "求租";
                    case HouseDataSubType.NewHouse: return "新房";
                    case HouseDataSubType.Townhouse: return "联排别墅";
                    case HouseDataSubType.Apartment: return "公寓";
                    case HouseDataSubType.RectangleApartment: return "平层";
                    // Any value not listed gives an empty string rather than an error.
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// 去掉 HTML 的描述
        /// </summary>
        public string ContentText
        {
            get { return CrawlHelper.ClearHTML(Content); }
        }

        /// <summary>
        /// 给客户看的描述
        /// </summary>
        public string CustomerContent
        {
            get { return Content; }
        }

        public string CustomerContentText
        {
            get { return ContentText; }
        }

        /// <summary>
        /// 房龄（年），由建成年份算出
        /// </summary>
        public int HouseAgeShort
        {
            // The current year minus the build year; a HouseAge of 0 or less gives 0 instead of
            // the current year.
            get { return HouseAge > 0 ? DateTime.Now.Year - HouseAge : 0; }
        }

        /// <summary>
        /// 朝向的简写，例如 朝南 → 南，南北通透 → 南北
        /// </summary>
        public string ShortHouseOri
        {
            // Each marker is removed anywhere in the text, and null gives an empty string.
            get { return (HouseOri ?? string.Empty).Replace("朝", "").Replace("向", "").Replace("通透", "").Trim(); }
        }

        /// <summary>
        /// 装修的简写（两个字），例如 精装修 → 精装，豪华装修 → 豪华
        /// </summary>
        public string ShortFitmentType
        {
            get
            {
                string s = (FitmentType ?? string.Empty).Trim();
                // Keeps the first two characters, e.g. 毛坯房 → 毛坯; text of two or fewer characters
                // is returned as it is.
                return s.Length > 2 ? s.Substring(0, 2) : s;
            }
        }

        /// <summary>
        /// 装修的一个字：毛、简、中、精、豪
        /// </summary>
        public string ShortGanjiFitmentType
        {
            get
            {
                string s = (FitmentType ?? string.Empty).Trim();
                // Keeps only the first character; null or blank gives an empty string.
                return s.Length > 1 ? s.Substring(0, 1) : s;
            }
        }
        #endregion

        /// <summary>
        /// 标题、区域、价格、面积都有了才算基本资料齐全
        /// </summary>
        public bool CheckBaseInfo()
        {
            // Price and BuildArea must be above 0; CommName, Address and the images are not
            // checked.
            return !string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(AreaName) && Price > 0 && BuildArea > 0;
        }

        /// <summary>
        /// 复制一份（总是 HouseData 本身，不是采集子类）。isDeep 时户型、楼层、出租资料、图片等也各复制一份，否则与原房源共用
        /// </summary>
        public HouseData Clone(bool isDeep)
        {
            // Always a base HouseData, so fields declared only in a crawler subclass are not
            // carried over.
            HouseData data = new HouseData();
            // Reflection over typeof(HouseData) also reaches the private backing fields of the
            // auto-properties, so every property, tagged or not, and _curImageCount are copied.
            // Reference fields are shared until they are replaced below.
            CopyFields(typeof(HouseData), this, data);
            if (isDeep)
            {
                data.HouseFloor = Copy(HouseFloor);
                data.HouseType = Copy(HouseType);
                data.RentData = Copy(RentData);
                // Copy works field by field, so the copied RentData would still point at the same
                // HouseHave list and Payment object. They are replaced here so that edits to the
                // clone do not reach the original.
                data.RentData.HouseHave = new List<string>(RentData.HouseHave);
                data.RentData.Payment = Copy(RentData.Payment);
                data.ShopData = Copy(ShopData);
                // Same reason for the two list fields of ShopData.
                data.ShopData.BaseService = new List<string>(ShopData.BaseService);
                data.ShopData.AimOperastion = new List<string>(ShopData.AimOperastion);
                data.OfficeData = Copy(OfficeData);
                data.CustomerData = Copy(CustomerData);
                // Each image is copied on its own into a new list, so editing an image of the
                // clone leaves the original's image alone.
                data.Images = Images.ConvertAll(Copy<HouseImage>);
                data.HouseTypeImages = HouseTypeImages.ConvertAll(Copy<HouseImage>);
                data.AreaImages = AreaImages.ConvertAll(Copy<HouseImage>);
                data.HouseSaveImages = HouseSaveImages.ConvertAll(Copy<HouseImage>);
            }
            return data;
        }

        private static T Copy<T>(T source) where T : class, new()
        {
            // A null nested part stays null in the copy instead of becoming an empty object.
            if (source == null)
            {
                return null;
            }
            T copy = new T();
            CopyFields(typeof(T), source, copy);
            return copy;
        }

        private static void CopyFields(Type type, object source, object target)
        {
            // GetFields on the given type does not return private fields declared in its base
            // classes, so those are not copied.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Reference values are assigned, not duplicated; strings are immutable, so sharing
                // them has no effect.
                field.SetValue(target, field.GetValue(source));
            }
        }

        #region 从浏览器采集
        /// <summary>
        /// 从浏览器里的网页读出房源：出租读 GetRentData，出售读 GetSellData
        /// </summary>
        public void GetData(HouseDataType type, System.Windows.Forms.WebBrowser browser)
        {
            // Set before dispatch so that an override can read DataType while parsing.
            DataType = type;
            // Any type other than Rent, Sell included, is read as a sale.
            if (type == HouseDataType.Rent)
            {
                GetRentData(browser);
            }
            else
            {
                GetSellData(browser);
            }
        }

        /// <summary>
        /// Empty in the base class, so GetData on a plain HouseData only sets DataType.
        /// </summary>
        public virtual void GetRentData(System.Windows.Forms.WebBrowser browser)
        {
        }

        public virtual void GetSellData(System.Windows.Forms.WebBrowser browser)
        {
        }

        /// <summary>
        /// 截取网页上的电话图片时的偏移，网站的采集类按网页调整
        /// </summary>
        public virtual void GetCapturePostion(System.Drawing.Image portrait, ref int x, ref int y)
        {
        }

        /// <summary>
        /// "标题：内容" 里的标题
        /// </summary>
        public static string GetTitle(string text)
        {
            int index = IndexOfColon(text);
            // E.g. 面积：89平米 gives 面积, and GetInfo gives 89平米; text without a colon is returned
            // whole, trimmed.
            return (index < 0 ? text : text.Substring(0, index)).Trim();
        }

        /// <summary>
        /// "标题：内容" 里的内容
        /// </summary>
        public static string GetInfo(string text)
        {
            int index = IndexOfColon(text);
            return (index < 0 ? text : text.Substring(index + 1)).Trim();
        }

        private static int IndexOfColon(string text)
        {
            // Finds the first colon, full-width or ASCII, whichever comes first.
            return text.IndexOfAny(new char[] { '：', ':' });
        }

        /// <summary>
        /// 文字里的第一个数，例如 "120万" → 120，"3500元/月" → 3500；没有数时为 0
        /// </summary>
        public float GetPrice(string text)
        {
            return GetFirstNumber(text);
        }

        /// <summary>
        /// 例如 "89.5平米" → 89.5
        /// </summary>
        public float GetAreaSize(string text)
        {
            return GetFirstNumber(text);
        }

        /// <summary>
        /// 例如 "2005年" → 2005；没有年份时为 0
        /// </summary>
        public int GetHouseYear(string text)
        {
            // First looks for a four-digit number followed by 年, with spaces allowed between; e.g.
            // 2005 年建 gives 2005.
            Match m = Regex.Match(text ?? string.Empty, @"(\d{4})\s*年");
            if (!m.Success)
            {
                // Otherwise looks for a standalone 19xx or 20xx not touching other digits; e.g.
                // 建于2005 gives 2005, but 12005 matches nothing, so the result is 0.
                m = Regex.Match(text ?? string.Empty, @"(?<!\d)((?:19|20)\d{2})(?!\d)");
            }
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>
        /// 例如 "5/18层"：所在第 5 层，共 18 层
        /// </summary>
        public void GetFloor(string text)
        {
            // Replaces the whole HouseFloor object with the parsed one rather than updating the
            // existing one, so a shallow Clone made earlier keeps the old floor.
            HouseFloor = HouseFloor.Parse(text);
        }

        /// <summary>
        /// 网页上的一张图片（img 元素）加为室内图
        /// </summary>
        public void AddPicture(System.Windows.Forms.HtmlElement img)
        {
            string src = img.GetAttribute("src");
            // An img without a src is skipped; the src value is stored as given, and always as a
            // room image.
            if (!string.IsNullOrEmpty(src))
            {
                Images.Add(new HouseImage() { Image = src, ImageType = HouseImageEnum.RoomImage });
            }
        }

        private static float GetFirstNumber(string text)
        {
            // Takes the first run of digits, with an optional decimal part. Signs and thousands
            // separators are not understood, so -5 gives 5 and 1,200 gives 1. Text with no digits
            // gives 0.
            Match m = Regex.Match(text ?? string.Empty, @"\d+(\.\d+)?");
            // InvariantCulture makes '.' the decimal point whatever the system locale.
            return m.Success ? float.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }
        #endregion
    }
}

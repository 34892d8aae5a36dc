/*
 * Each enum gives several spellings the same numeric value, so code that names a value differently
 * still compares equal. HouseDataType values double as the dialog's combo-box indexes, and
 * HouseDataSubType values 0 to 7 double as the subtype combo-box indexes.
 */
using System;

namespace HouseClient
{
    /// <summary>
    /// 房源的交易类型：出售、出租（数值就是主窗口的选项卡序号：0 出售，1 出租）
    /// 各发布类写法不一，同一类型的各种写法取同一个值
    /// </summary>
    public enum HouseDataType
    {
        /// <summary>
        /// 0 equals the "出售" index in HouseEdit's cbDataType.
        /// </summary>
        Sell = 0,
        Sale = Sell,
        SALE = Sell,
        S = Sell,
        SaleHouse = Sell,
        BuyOrSell = Sell,
        出售 = Sell,

        /// <summary>
        /// 1 is the value HouseEdit checks to switch the price unit to yuan per month.
        /// </summary>
        Rent = 1,
        出租 = Rent
    }

    /// <summary>
    /// 房源的物业类型。0 到 7 与 HouseDataMainType 的位序相同（主窗口的类型下拉框序号直接转换成本类型）：
    /// 0 住宅，1 别墅，2 商铺，3 写字楼，4 厂房，5 仓库，6 土地，7 车位；8 求购/求租
    /// </summary>
    public enum HouseDataSubType
    {
        /// <summary>
        /// All six names here are the same value 0.
        /// </summary>
        None = 0,
        Inhabit = None,
        LiveHouse = None,
        SecondHandHouse = None,
        BuyCommunity = None,
        LouFang = None,

        Villa = 1,

        Shop = 2,
        ShopData = Shop,
        StoreHouse = Shop,
        RentCommecial = Shop,

        Office = 3,
        OfficeData = Office,
        OfficeHouse = Office,
        OfficeBuilding = Office,
        BuyOffice = Office,

        /// <summary>
        /// Values 4, 5 and 7 have no member, but HouseEdit can still produce them by casting the
        /// combo-box index.
        /// </summary>
        GndsHouse = 6,

        /// <summary>
        /// 8 lies past the subtype combo box's last index, so HouseEdit shows these listings as
        /// index 0.
        /// </summary>
        Buying = 8,
        WantHouse = Buying,
        WantPut = Buying,
        USER_WANT = Buying,

        // 以下几种在发布类里要与上面的区分开（三元判断、switch），各自取值
        NewHouse = 9,
        Townhouse = 10,
        Apartment = 11,
        RectangleApartment = 12
    }

    /// <summary>
    /// 出租方式：整租、合租
    /// </summary>
    public enum RentType
    {
        Whole = 0,
        WholeRent = Whole,
        AllRent = Whole,
        All = Whole,
        Entirety = Whole,

        /// <summary>
        /// SPLIT is the only non-zero rent type.
        /// </summary>
        SPLIT = 1
    }

    /// <summary>
    /// 房源图片的种类：室内图、小区（公共）图、户型图
    /// </summary>
    public enum HouseImageEnum
    {
        RoomImage = 0,
        Room = RoomImage,
        Type = RoomImage,

        CommonImage = 1,
        Other = CommonImage,

        HouseTypeImage = 2,
        Huxing = HouseTypeImage,
        House = HouseTypeImage
    }

    /// <summary>
    /// 房源的附加属性（按位）
    /// </summary>
    [Flags]
    public enum HouseExtType
    {
        /// <summary>
        /// A single bit; more flags need further powers of two so they can be combined with |.
        /// </summary>
        Loan = 1
    }
}

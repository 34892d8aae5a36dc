using System;
using System.Threading.Tasks;

namespace HouseCommon
{
    public delegate void StringHandler(string info);
    public delegate object TaskHandler(params object[] args);
    public delegate void TaskFinishHandler(Task task);

    [Flags()]
    public enum HouseDataMainType
    {
        None = 0,
        House = 1,
        Villa = 2,
        Shop = 4,
        Office = 8,
        Factory = 16,
        Store = 32,
        Ground = 64,
        Car = 128,
        /// <summary>
        /// All is the OR of the eight kinds above (1+2+4+...+128 = 255), so it covers every
        /// property kind but never includes Want.
        /// </summary>
        All = 255,
        //求购
        Want = 256
    }
    #region 数据类型
    public enum RefreshType
    {
        Normal,//普通刷新
        Bespeak//预约刷新
    }
    public enum HouseUserType
    {
        /// <summary>
        /// 普通用户
        /// </summary>
        Normal,
        /// <summary>
        /// 审核员
        /// </summary>
        Audit,
        /// <summary>
        /// VIP用户
        /// </summary>
        Vip,
        /// <summary>
        /// 管理员
        /// </summary>
        Admin,
        /// <summary>
        /// 代理用户
        /// </summary>
        Agent
    }
    #endregion

    public enum VipType
    { 
        //正常用户
        None,
        //更多站点账户
        MoreSiteAccountUser
    }
    public enum HouseSaveMode{
        None,
        Local,
        Net,
        // the callers name the same modes in other ways
        OnlyLocal = Local,
        Online = Net,
        OnlyNet = Net,
        云端在线模式 = Net,
        Cloud = Net
    }
}

using System;
using System.Collections.Generic;

namespace HouseClient
{
    /// <summary>
    /// 商铺资料
    /// </summary>
    public class ShopData
    {
        /// <summary>
        /// 商铺类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 配套设施
        /// </summary>
        public List<string> BaseService = new List<string>();
        /// <summary>
        /// 可经营行业
        /// </summary>
        public List<string> AimOperastion = new List<string>();
    }

    /// <summary>
    /// 写字楼资料
    /// </summary>
    public class OfficeData
    {
        /// <summary>
        /// 写字楼级别
        /// </summary>
        public string PropertyGrade { get; set; }
        /// <summary>
        /// 写字楼类型
        /// </summary>
        public string Type { get; set; }
    }
}

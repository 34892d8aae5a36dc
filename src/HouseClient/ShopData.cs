using System;
using System.Collections.Generic;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 商铺资料
    /// </summary>
    [ProtoContract]
    public class ShopData
    {
        /// <summary>
        /// 商铺类型
        /// </summary>
        [ProtoMember(1)]
        public string Type { get; set; }
        /// <summary>
        /// 配套设施
        /// </summary>
        [ProtoMember(2)]
        public List<string> BaseService = new List<string>();
        /// <summary>
        /// 可经营行业
        /// </summary>
        [ProtoMember(3)]
        public List<string> AimOperastion = new List<string>();
    }

    /// <summary>
    /// 写字楼资料
    /// </summary>
    [ProtoContract]
    public class OfficeData
    {
        /// <summary>
        /// 写字楼级别
        /// </summary>
        [ProtoMember(1)]
        public string PropertyGrade { get; set; }
        /// <summary>
        /// 写字楼类型
        /// </summary>
        [ProtoMember(2)]
        public string Type { get; set; }
    }
}

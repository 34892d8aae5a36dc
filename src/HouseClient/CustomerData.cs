/*
 * Protobuf record of a property owner's name, phone and house address. Field numbers 1–4 fix the
 * wire layout, so renumbering them breaks reading existing serialized data.
 */
using System;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 房东（业主）资料
    /// </summary>
    [ProtoContract]
    public class CustomerData
    {
        [ProtoMember(1)]
        public string Customer { get; set; }
        [ProtoMember(2)]
        public string CustomerTel { get; set; }
        /// <summary>
        /// 电话是图片时，图片的地址
        /// </summary>
        [ProtoMember(3)]
        public string CustomerTelImgUrl { get; set; }
        [ProtoMember(4)]
        public string HouseAddress { get; set; }
    }
}

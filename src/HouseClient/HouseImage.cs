/*
 * Protobuf-serialized record of one house picture, linking its source web address, its local file
 * and its cloud-side identifiers to a house and a user.
 */
using System;
using ProtoBuf;

namespace HouseClient
{
    /// <summary>
    /// 房源图片：网上的地址、本地文件，以及在云端保存时的编号
    /// </summary>
    [ProtoContract]
    public class HouseImage
    {
        /// <summary>
        /// Protobuf identifies each member by its tag number, so these numbers must stay unchanged
        /// for previously serialized images to read back correctly.
        /// </summary>
        [ProtoMember(1)]
        public int Id { get; set; }
        [ProtoMember(2)]
        public int HouseId { get; set; }
        [ProtoMember(3)]
        public int UserId { get; set; }
        /// <summary>
        /// 图片的网上地址（采集时）
        /// </summary>
        [ProtoMember(4)]
        public string Image { get; set; }
        /// <summary>
        /// 本地图片文件的完整路径
        /// </summary>
        [ProtoMember(5)]
        public string LocalImage { get; set; }
        /// <summary>
        /// 在房源图片目录里的文件名
        /// </summary>
        [ProtoMember(6)]
        public string HouseLocalName { get; set; }
        /// <summary>
        /// On import, HouseMainHelper.Read rewrites LocalImage and HouseLocalName to the newly
        /// written file; every other member keeps its exported value.
        /// </summary>
        [ProtoMember(7)]
        public string Title { get; set; }
        [ProtoMember(8)]
        public HouseImageEnum ImageType { get; set; }
        [ProtoMember(9)]
        public string Md5 { get; set; }
        /// <summary>
        /// 云端保存日期 yyMMdd
        /// </summary>
        [ProtoMember(10)]
        public string CreateDate { get; set; }
        [ProtoMember(11)]
        public int ServerId { get; set; }
        [ProtoMember(12)]
        public bool IsNewPic { get; set; }
    }
}

/*
 * Protocol Buffers contract for one school record, made of an id, name, update time, numeric type
 * and city.
 */
using System;
using CrawlerManager;
using Melrovik;
using Melrovik.Client.Utils;
using ZalvavanHouse;
using HouseCommon;
using HouseCommon.Json;
using System.IO.Compression;
using ZalvavanHouse.CrawlMannaer;
using Melrovik.Client.Controls;
using HouseClient;
using HouseClientHelper.SafetyController;
using ZalvavanHouse.CrawlerManager;
using GangjiCrawler;
using ProtoBuf;

namespace HouseClientHelper.Common
{
    [ProtoContract]
    public class SchoolInfo
    {
        /// <summary>
        /// The ProtoMember numbers 1–5, not the declaration order, identify each field on the wire.
        /// </summary>
        [ProtoMember(1)]
        public int Id;
        [ProtoMember(2)]
        public string Name;
        [ProtoMember(3)]
        public DateTime UpdateTime;
        [ProtoMember(4)]
        public int SType;

        [ProtoMember(5)]
        public string City;
    }
}

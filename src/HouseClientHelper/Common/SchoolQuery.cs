/*
 * Protocol Buffers message carrying a timestamp and a city name, tagged 1 and 2; the tags fix the
 * wire layout.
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
    public class SchoolQuery
    {
        [ProtoMember(1)]
        public DateTime UpdateTime;

        [ProtoMember(2)]
        public string City;
    }
}

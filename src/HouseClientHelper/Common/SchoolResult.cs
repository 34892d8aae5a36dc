/*
 * Protocol Buffers message pairing a version timestamp with a list of SchoolInfo records, tagged 1
 * and 2.
 */
using System;
using System.Collections.Generic;
using HouseClientHelper.SafetyController;
using ZalvavanHouse.CrawlMannaer;
using HouseClient;
using HouseCommon;
using HouseCommon.Json;
using CrawlerManager;


using ProtoBuf;

namespace HouseClientHelper.Common
{
    [ProtoContract]
    public class SchoolResult
    {
        [ProtoMember(1)]
        public DateTime Ver;

        [ProtoMember(2)]
        public List<SchoolInfo> List;
    }
}

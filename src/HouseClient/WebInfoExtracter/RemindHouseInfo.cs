/*
 * Carries one personal listing through a crawl. The constructor fixes its site, spider type and
 * sub type; the list and detail page parsers fill in the rest. PSVNewHouseData later sorts it into
 * the rent or sell list by its SpiderType.
 */
using System;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>A personal listing found by a spider, for the new-listing reminders.</summary>
    public class RemindHouseInfo
    {
        public RemindHouseInfo(string webSiteKey, SpiderType spiderType, HouseDataSubType subType)
        {
            WebSiteKey = webSiteKey;
            SpiderType = spiderType;
            SubType = subType;
        }

        public string WebSiteKey { get; set; }
        public SpiderType SpiderType { get; set; }
        public HouseDataSubType SubType { get; set; }
        public string PageURL { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public string Contacter { get; set; }
        public string ContacterTelNO { get; set; }
        public float Price { get; set; }
        public float BuildArea { get; set; }
        public HouseType HouseType { get; set; }
        public DateTime PublishTime { get; set; }
    }
}

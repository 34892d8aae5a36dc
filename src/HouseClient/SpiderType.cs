namespace HouseClient
{
    /// <summary>What a spider crawls: the listing searches (RentInfo, SellInfo, the paged GetRentUrl,
    /// GetSellUrl) or a site's own house lists (RentHouse, SellHouse).</summary>
    public enum SpiderType
    {
        RentInfo,
        SellInfo,
        RentHouse,
        SellHouse,
        GetRentUrl,
        GetSellUrl
    }
}

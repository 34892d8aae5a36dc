using System;
using System.Collections.Generic;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>The new personal listings of the other edition (PerhouseSVHouseListForm).</summary>
    public static class PSVNewHouseData
    {
        /// <summary>Raised with (rent, sell, to-hire, to-buy) flags telling which lists changed.</summary>
        public static event Action<bool, bool, bool, bool> PSVNewHouseDataChangeHandler;

        public static readonly List<RemindHouseInfo> RentList = new List<RemindHouseInfo>();
        public static readonly List<RemindHouseInfo> SellList = new List<RemindHouseInfo>();
        /// <summary>求租: no spider crawls wanted-to-rent notices, so this list stays empty.</summary>
        public static readonly List<RemindHouseInfo> ToHireList = new List<RemindHouseInfo>();
        /// <summary>求购: no spider crawls wanted-to-buy notices, so this list stays empty.</summary>
        public static readonly List<RemindHouseInfo> ToBuyList = new List<RemindHouseInfo>();

        /// <summary>Adds new listings to the rent or sell list by their spider's type and raises the change event.</summary>
        public static void Add(List<RemindHouseInfo> houses)
        {
            bool isRentChange = false, isSellChange = false;
            lock (RentList)
            {
                foreach (RemindHouseInfo house in houses)
                {
                    if (house.SpiderType == SpiderType.RentInfo || house.SpiderType == SpiderType.RentHouse || house.SpiderType == SpiderType.GetRentUrl)
                    {
                        RentList.Add(house);
                        isRentChange = true;
                    }
                    else
                    {
                        SellList.Add(house);
                        isSellChange = true;
                    }
                }
            }
            Action<bool, bool, bool, bool> handler = PSVNewHouseDataChangeHandler;
            if ((isRentChange || isSellChange) && handler != null)
                handler(isRentChange, isSellChange, false, false);
        }
    }
}

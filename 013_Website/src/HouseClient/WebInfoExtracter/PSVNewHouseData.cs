using System;

namespace HouseClient.WebInfoExtracter
{
    /// <summary>The new personal listings of the other edition (PerhouseSVHouseListForm).</summary>
    public static class PSVNewHouseData
    {
        /// <summary>Raised with (rent, sell, to-hire, to-buy) flags telling which lists changed.</summary>
        public static event Action<bool, bool, bool, bool> PSVNewHouseDataChangeHandler;
    }
}

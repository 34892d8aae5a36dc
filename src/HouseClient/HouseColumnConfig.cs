/*
 * Describes the columns of the sale and rent house grids, held in one shared Instance. Both lists
 * come from CreateColumns and differ only in the price header. Each call builds new HouseColumn
 * objects, so changing a column in SellColumns leaves RentColumns untouched. The HouseColumn
 * constructor derives ReadOnly from the column type, so only ComboBox columns start editable.
 */
using System.Collections.Generic;

namespace HouseClient
{
    public enum HouseColumnType
    {
        String,
        ComboBox,
        Link,
        Image
    }

    /// <summary>
    /// 房源列表的一列
    /// </summary>
    public class HouseColumn
    {
        public string EnName { get; set; }
        public string Name { get; set; }
        /// <summary>列宽比例</summary>
        public float Width { get; set; }
        public bool ReadOnly { get; set; }
        public bool Resizable { get; set; }
        /// <summary>能否按此列排序</summary>
        public bool EnabledOrder { get; set; }
        public bool Visible { get; set; }
        public HouseColumnType ColumnType { get; set; }

        public HouseColumn(string enName, string name, float width, bool visible, bool enabledOrder, HouseColumnType columnType)
        {
            EnName = enName;
            Name = name;
            Width = width;
            Visible = visible;
            EnabledOrder = enabledOrder;
            ColumnType = columnType;
            // For example HouseStatus, the only ComboBox column in CreateColumns, starts editable;
            // every other column starts read-only.
            ReadOnly = columnType != HouseColumnType.ComboBox;
            // Every column starts resizable; the public setters can change this and ReadOnly
            // afterwards.
            Resizable = true;
        }
    }

    /// <summary>
    /// 出售、出租房源列表显示的列
    /// </summary>
    public class HouseColumnConfig
    {
        /// <summary>
        /// Built once when the class is first used; callers share these lists, so edits to a column
        /// are seen everywhere.
        /// </summary>
        public static readonly HouseColumnConfig Instance = new HouseColumnConfig();

        public List<HouseColumn> SellColumns { get; private set; }
        public List<HouseColumn> RentColumns { get; private set; }

        private HouseColumnConfig()
        {
            SellColumns = CreateColumns("价格(万)");
            RentColumns = CreateColumns("租金(元/月)");
        }

        /// <summary>
        /// Of the 20 columns, 10 start visible and 8 allow ordering; the Images column and the
        /// dcViewHistory link column are visible but cannot be ordered.
        /// </summary>
        private static List<HouseColumn> CreateColumns(string priceName)
        {
            return new List<HouseColumn>
            {
                new HouseColumn("Title", "标题", 200, true, true, HouseColumnType.String),
                new HouseColumn("AreaName", "小区", 100, true, true, HouseColumnType.String),
                new HouseColumn("Images", "图", 30, true, false, HouseColumnType.Image),
                new HouseColumn("HouseType", "户型", 80, true, true, HouseColumnType.String),
                new HouseColumn("BuildArea", "面积", 60, true, true, HouseColumnType.String),
                new HouseColumn("Price", priceName, 60, true, true, HouseColumnType.String),
                new HouseColumn("AgvPrice", "单价", 60, false, false, HouseColumnType.String),
                new HouseColumn("Floor", "楼层", 60, true, true, HouseColumnType.String),
                new HouseColumn("Location", "朝向", 50, false, false, HouseColumnType.String),
                new HouseColumn("Fitment", "装修", 50, false, false, HouseColumnType.String),
                new HouseColumn("HouseAge", "房龄", 50, false, false, HouseColumnType.String),
                new HouseColumn("Key", "钥匙", 40, false, false, HouseColumnType.String),
                new HouseColumn("CName", "联系人", 60, false, false, HouseColumnType.String),
                new HouseColumn("CTel", "联系电话", 90, false, false, HouseColumnType.String),
                new HouseColumn("CAddress", "房屋地址", 120, false, false, HouseColumnType.String),
                new HouseColumn("FlowCount", "跟进", 40, false, false, HouseColumnType.String),
                new HouseColumn("DaikanCount", "带看", 40, false, false, HouseColumnType.String),
                new HouseColumn("HouseStatus", "状态", 60, true, true, HouseColumnType.ComboBox),
                new HouseColumn("CreateDate", "更新时间", 100, true, true, HouseColumnType.String),
                new HouseColumn("dcViewHistory", "发布历史", 60, true, false, HouseColumnType.Link)
            };
        }
    }
}

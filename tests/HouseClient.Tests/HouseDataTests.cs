/*
 * Checks HouseData's text parsers for price, area, year, labels and floors, HouseType's room
 * parsing, Clone's shallow and deep copies, and a protobuf round trip of a house with its customer
 * and image parts.
 */
using System.IO;
using Xunit;

namespace HouseClient.Tests
{
    public class HouseDataTests
    {
        /// <summary>
        /// The empty subclass only lets the clone test see that Clone returns a plain HouseData.
        /// </summary>
        private class BrowserData : HouseData
        {
        }

        [Fact]
        public void ParsesPriceAreaYearAndLabels()
        {
            var d = new HouseData();
            Assert.Equal(120f, d.GetPrice("120万"));
            Assert.Equal(3500f, d.GetPrice("3500元/月"));
            // Text with no number in it parses to 0.
            Assert.Equal(0f, d.GetPrice("面议"));
            Assert.Equal(89.5f, d.GetAreaSize("89.5平米"));
            Assert.Equal(2005, d.GetHouseYear("建筑年代：2005年 朝向：南"));
            // GetTitle keeps the text before the first full-width colon, and GetInfo keeps
            // everything after that colon, including the later colon.
            Assert.Equal("建筑年代", HouseData.GetTitle("建筑年代：2005年 朝向：南"));
            Assert.Equal("2005年 朝向：南", HouseData.GetInfo("建筑年代：2005年 朝向：南"));
        }

        [Fact]
        public void ParsesFloorAndHouseType()
        {
            var d = new HouseData();
            d.GetFloor("5/18层");
            Assert.Equal(5, d.HouseFloor.ProFloor);
            Assert.Equal(18, d.HouseFloor.FloorNum);
            // Parse reads the current floor and the total floor from this longer form, giving 3
            // and 6.
            var f = HouseFloor.Parse("第3层(共6层)");
            Assert.Equal("3/6", f.ToString());

            var t = new HouseType("3室2厅1卫");
            Assert.Equal("3室2厅1卫", t.ToString());
            // ParseSouFun reads counts written in Chinese numerals, so this text gives 3 rooms and
            // 2 halls.
            t.ParseSouFun("三房两厅");
            Assert.Equal(3, t.RoomCount);
            Assert.Equal(2, t.OfficeCount);
        }

        [Fact]
        public void CloneIsPlainHouseDataAndDeepCloneCopiesParts()
        {
            var d = new BrowserData { DbId = 7, Title = "t", Price = 120 };
            d.RentData.HouseHave.Add("空调");
            d.Images.Add(new HouseImage { Image = "http://a/1.jpg" });

            // Clone(false) copies the fields into a new HouseData but shares RentData by
            // reference.
            var shallow = d.Clone(false);
            Assert.Equal(typeof(HouseData), shallow.GetType());
            Assert.Equal(7, shallow.DbId);
            Assert.Same(d.RentData, shallow.RentData);

            // Clone(true) copies the lists and images as well, so the changes below leave d as it
            // was.
            var deep = d.Clone(true);
            deep.RentData.HouseHave.Add("冰箱");
            deep.Images[0].Image = "x";
            Assert.Single(d.RentData.HouseHave);
            Assert.Equal("http://a/1.jpg", d.Images[0].Image);
            Assert.Equal(120f, deep.Price);
        }

        [Fact]
        public void RoundTripsThroughProtobufContract()
        {
            var d = new HouseData { DbId = 3, Title = "t", DataType = HouseDataType.Rent, Price = 3500 };
            d.CustomerData.Customer = "张";
            d.Images.Add(new HouseImage { Md5 = "m", ImageType = HouseImageEnum.HouseTypeImage });
            var ms = new MemoryStream();
            // The house is written to a stream through its protobuf contract and read back from
            // position 0.
            ProtoBuf.Serializer.Serialize(ms, d);
            ms.Position = 0;
            var back = ProtoBuf.Serializer.Deserialize<HouseData>(ms);
            Assert.Equal("t", back.Title);
            Assert.Equal(HouseDataType.Rent, back.DataType);
            Assert.Equal("张", back.CustomerData.Customer);
            Assert.Equal(HouseImageEnum.HouseTypeImage, back.Images[0].ImageType);
        }
    }
}

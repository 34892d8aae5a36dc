/*
 * Tests CrawlHelper's string helpers, which cut, clean and format scraped HTML text, and the JSON
 * decoder, which returns Hashtable and ArrayList trees and gives null for malformed input.
 */
using System.Collections;
using HouseCommon;
using Xunit;

namespace HouseClient.Tests
{
    public class CrawlHelperTests
    {
        [Fact]
        public void TrySubStringCutsBetweenMarkersAndKeepsResultWhenOneIsMissing()
        {
            string s = "<p>价格：120万元</p>";
            string result = "old";
            Assert.True(CrawlHelper.TrySubString(s, "价格：", "万", ref result));
            Assert.Equal("120", result);
            // With the start marker missing, or only the end marker missing, the call returns
            // false and result keeps its value.
            Assert.False(CrawlHelper.TrySubString(s, "面积：", "平", ref result));
            Assert.False(CrawlHelper.TrySubString(s, "价格：", "平", ref result));
            Assert.Equal("120", result);
            // TrySubStringToEdges: an empty start is the beginning, an empty end is the end.
            Assert.True(CrawlHelper.TrySubStringToEdges("138 0000>张三", string.Empty, ">", ref result));
            Assert.Equal("138 0000", result);
            Assert.True(CrawlHelper.TrySubStringToEdges("138 0000>张三", ">", string.Empty, ref result));
            Assert.Equal("张三", result);
        }

        [Fact]
        public void ClearingDropsTagsEntitiesAndListedStrings()
        {
            // Tags and the comment are removed, &nbsp; becomes a space, and the outer spaces are
            // trimmed.
            Assert.Equal("3室 2厅", CrawlHelper.ClearHTML(" <b>3室</b>&nbsp;<!-- x --><i>2厅</i> "));
            Assert.Equal("张三", CrawlHelper.ClearHtmlAndStrings("<a>(张三)</a>", new[] { "(", ")" }));
            Assert.Equal("Hello 世界", CrawlHelper.RemovePunctuation("Hello, 世界！"));
            Assert.Equal("中文", CrawlHelper.UnescapeUnicode("\\u4e2d\\u6587"));
            // The slashes at the join are merged into one.
            Assert.Equal("http://h/GetClientVersion.ashx?version={0}", CrawlHelper.CombineUrl("http://h/", "/GetClientVersion.ashx?version={0}"));
            // Shorter than 5 is padded with spaces to 5; longer than 8 is cut to 8.
            Assert.Equal("ab   ", CrawlHelper.SubOrFillString("ab", 5, 8));
            Assert.Equal("abcdefgh", CrawlHelper.SubOrFillString("abcdefghij", 5, 8));
        }

        [Fact]
        public void JsonDecodeReadsObjectsArraysStringsAndNumbers()
        {
            var ht = (Hashtable)JSON.JsonDecode("\uFEFF { \"msg\" : \"a\\\"b\\n\\u4e2d\", \"list\": [1, -2.5e1, true, null, {}], \"s\":false }");
            Assert.Equal("a\"b\n中", ht["msg"]);
            var list = (ArrayList)ht["list"];
            // Numbers come back as double, so 1 is 1.0; element 4 is checked on its own because it
            // is a Hashtable.
            Assert.Equal(new object[] { 1.0, -25.0, true, null }, list.GetRange(0, 4).ToArray());
            Assert.IsType<Hashtable>(list[4]);
            Assert.Equal(false, ht["s"]);
            // A trailing comma, or a missing comma between items, gives null instead of throwing.
            Assert.Null(JSON.JsonDecode("{\"a\":1,}"));
            Assert.Null(JSON.JsonDecode("[1 2]"));
        }
    }
}

using Openlab.Utils.Html;
using Xunit;

namespace HouseClient.Tests
{
    public class HtmlFacadeTests
    {
        private const string Page =
            "<html><body><form action=\"/post.aspx\"><table><tr><td>面积</td><td><input name=\"area\" value=\"90\"/></td></tr></table></form>" +
            "<div id=\"houseMain\" class=\"item_content main\"><h3><a href=\"/h/1.html\" title=\"t1\">一室&amp;一厅</a></h3>" +
            "<span>错误提示：请登录</span></div></body></html>";

        [Fact]
        public void FindsElementsByIdClassAndTag()
        {
            HtmlDocument doc = HtmlDocument.Create(Page);

            HtmlElement byId = null;
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Id, "", "houseMain", ref byId));
            HtmlElement link = null;
            Assert.True(OpenlabHtmlHelper.TryGetTopHtmlElement(byId, "a", ref link));
            Assert.Equal("/h/1.html", link.GetAttributeString("href", string.Empty));
            Assert.Equal("一室&一厅", link.Text);

            HtmlElement byClass = null;
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.ClassName, "div", "item_content", ref byClass));
            Assert.Same(byId.GetType(), byClass.GetType());
            Assert.Equal(byId.HTML, byClass.HTML);

            HtmlElement byText = null;
            Assert.True(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Text, "span", "错误提示", ref byText));
            Assert.False(OpenlabHtmlHelper.TryGetHtmlElement(doc, TryGetHEByTagEnum.Id, "div", "missing", ref byText));

            // A form keeps its rows, so the site classes can walk a form's fields.
            HtmlElement form = doc.GetElementsByTagName("form")[0];
            Assert.Equal("/post.aspx", form.GetAttributeString("action", string.Empty));
            Assert.Single(form.GetElementsByTagName("tr"));
            Assert.Equal("90", form.GetElementsByTagName("input")[0].GetAttributeString("value", string.Empty));
            Assert.Null(doc.GetElementById("missing"));
        }
    }
}

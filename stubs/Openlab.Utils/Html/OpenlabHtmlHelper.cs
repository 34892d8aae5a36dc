// Stand-in for the maker's Openlab library (Openlab.Utils.Html, not served by any registry):
// element look-ups over a parsed page; the parsing is handed to HtmlAgilityPack.
using System.Linq;

namespace Openlab.Utils.Html
{
    /// <summary>What TryGetHtmlElement compares the value with.</summary>
    public enum TryGetHEByTagEnum
    {
        Id,
        ClassName,
        Text
    }

    public static class OpenlabHtmlHelper
    {
        /// <summary>
        /// Finds the first element with this tag (any tag when empty) whose id equals, whose class names
        /// include, or whose text contains the value.
        /// </summary>
        public static bool TryGetHtmlElement(HtmlDocument doc, TryGetHEByTagEnum by, string tag, string value, ref HtmlElement element)
        {
            foreach (HtmlNode node in doc.Node.Descendants().Select(HtmlNode.Wrap))
            {
                HtmlElement ele = node as HtmlElement;
                if (ele == null || (!string.IsNullOrEmpty(tag) && !string.Equals(ele.Name, tag, System.StringComparison.OrdinalIgnoreCase)))
                    continue;
                bool found;
                switch (by)
                {
                    case TryGetHEByTagEnum.Id:
                        found = ele.GetAttributeString("id", null) == value;
                        break;
                    case TryGetHEByTagEnum.ClassName:
                        string css = ele.CssClass;
                        found = css == value || css.Split(' ').Contains(value);
                        break;
                    default:
                        found = ele.Text.Contains(value);
                        break;
                }
                if (found)
                {
                    element = ele;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Finds the first element with this tag inside the parent.</summary>
        public static bool TryGetTopHtmlElement(HtmlElement parent, string tag, ref HtmlElement element)
        {
            var list = parent.GetElementsByTagName(tag);
            if (list.Count == 0)
                return false;
            element = list[0];
            return true;
        }
    }
}

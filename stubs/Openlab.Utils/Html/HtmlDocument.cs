// Stand-in for the maker's Openlab library (Openlab.Utils.Html, not served by any registry):
// a parsed page; the parsing is handed to HtmlAgilityPack.
using System.Collections.Generic;
using Hap = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlDocument : HtmlElement
    {
        static HtmlDocument()
        {
            // Keep a form's fields inside the form element (HtmlAgilityPack makes form empty by default).
            Hap.HtmlNode.ElementsFlags.Remove("form");
        }

        private HtmlDocument(Hap.HtmlDocument doc) : base(doc.DocumentNode)
        {
        }

        public static HtmlDocument Create(string html)
        {
            Hap.HtmlDocument doc = new Hap.HtmlDocument();
            doc.LoadHtml(html ?? string.Empty);
            return new HtmlDocument(doc);
        }

        /// <summary>The element with this id, or null.</summary>
        public HtmlElement GetElementById(string id)
        {
            Hap.HtmlNode node = Node.OwnerDocument.GetElementbyId(id);
            return node == null ? null : new HtmlElement(node);
        }

        /// <summary>The body element, or null.</summary>
        public HtmlElement BodyElement
        {
            get
            {
                List<HtmlElement> list = GetElementsByTagName("body");
                return list.Count > 0 ? list[0] : null;
            }
        }

        /// <summary>The a and area elements that have an href.</summary>
        public List<HtmlLinkElement> Links
        {
            get
            {
                List<HtmlLinkElement> list = new List<HtmlLinkElement>();
                foreach (Hap.HtmlNode node in Node.Descendants())
                {
                    if ((node.Name == "a" || node.Name == "area") && node.Attributes["href"] != null)
                        list.Add(new HtmlLinkElement(node));
                }
                return list;
            }
        }
    }
}

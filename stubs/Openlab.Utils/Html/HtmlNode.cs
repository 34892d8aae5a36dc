// Stand-in for the maker's Openlab library (Openlab.Utils.Html, not served by any registry):
// a node of a parsed page; the parsing is handed to HtmlAgilityPack.
using System.Collections.Generic;
using Hap = HtmlAgilityPack;

namespace Openlab.Utils.Html
{
    public class HtmlNode
    {
        internal readonly Hap.HtmlNode Node;

        internal HtmlNode(Hap.HtmlNode node)
        {
            Node = node;
        }

        internal static HtmlNode Wrap(Hap.HtmlNode node)
        {
            if (node == null)
                return null;
            return node.NodeType == Hap.HtmlNodeType.Element ? new HtmlElement(node) : new HtmlNode(node);
        }

        /// <summary>The node's own markup.</summary>
        public string HTML
        {
            get { return Node.OuterHtml; }
        }

        /// <summary>The node's text, entities decoded.</summary>
        public string Text
        {
            get { return Hap.HtmlEntity.DeEntitize(Node.InnerText); }
        }

        /// <summary>The next sibling node, or null.</summary>
        public HtmlNode Next
        {
            get { return Wrap(Node.NextSibling); }
        }

        public bool IsText()
        {
            return Node.NodeType == Hap.HtmlNodeType.Text;
        }
    }

    public class HtmlElement : HtmlNode
    {
        internal HtmlElement(Hap.HtmlNode node) : base(node)
        {
        }

        /// <summary>The tag name.</summary>
        public string Name
        {
            get { return Node.Name; }
        }

        /// <summary>The class attribute.</summary>
        public string CssClass
        {
            get { return GetAttributeString("class", string.Empty); }
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            Hap.HtmlAttribute attr = Node.Attributes[name];
            return attr == null ? defaultValue : Hap.HtmlEntity.DeEntitize(attr.Value);
        }

        /// <summary>All descendant elements with this tag name, in document order.</summary>
        public List<HtmlElement> GetElementsByTagName(string tagName)
        {
            List<HtmlElement> list = new List<HtmlElement>();
            foreach (Hap.HtmlNode node in Node.Descendants())
            {
                if (node.NodeType == Hap.HtmlNodeType.Element && string.Equals(node.Name, tagName, System.StringComparison.OrdinalIgnoreCase))
                    list.Add(new HtmlElement(node));
            }
            return list;
        }
    }

    /// <summary>A link (an a or area element with an href) of a document.</summary>
    public class HtmlLinkElement : HtmlElement
    {
        internal HtmlLinkElement(Hap.HtmlNode node) : base(node)
        {
        }
    }
}

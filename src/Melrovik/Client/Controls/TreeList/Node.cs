/*
 * Builds the data model of a tree list. Each node carries its first-column text, a tag, an image
 * index, an expanded flag and a dictionary of other column values keyed by field name. Children
 * are appended only through Add, which also sets the child's parent link. Level counts those links
 * upward to give the indent depth used when painting. The child list handed out is read-only, so
 * Add stays the one way to attach a child.
 */
using System.Collections.Generic;

namespace Melrovik.Client.Controls.TreeList
{
    /// <summary>
    /// Raised by TreeListView.AfterSelect with the node just assigned as selected, which may be
    /// null.
    /// </summary>
    public delegate void NodeEventHandler(object sender, Node node);

    /// <summary>
    /// A row of a TreeListView: its text (first column), values of the other columns by field name,
    /// an image index (the view draws no images) and child nodes.
    /// </summary>
    public class Node
    {
        private string text;
        private object tag;
        private int imageId = -1;
        /// <summary>
        /// Nodes start expanded, so a newly added subtree is listed row by row until it is
        /// collapsed.
        /// </summary>
        private bool expanded = true;
        private Node parent;
        private List<Node> nodes = new List<Node>();
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public Node(string text)
        {
            this.text = text;
        }

        public string Text { get { return text; } set { text = value; } }
        public object Tag { get { return tag; } set { tag = value; } }
        public int ImageId { get { return imageId; } set { imageId = value; } }
        public bool Expanded { get { return expanded; } set { expanded = value; } }
        /// <summary>
        /// A fresh read-only wrapper over the child list on each read; adding or removing through
        /// it throws NotSupportedException, so children must go through Add.
        /// </summary>
        public IList<Node> Nodes { get { return nodes.AsReadOnly(); } }

        public object this[string fieldname]
        {
            get
            {
                object value;
                // A missing field leaves value at null, so reading a column that was never set
                // returns null instead of throwing; a null fieldname still throws
                // ArgumentNullException from the dictionary.
                values.TryGetValue(fieldname, out value);
                return value;
            }
            // Setting the same field again overwrites the earlier value.
            set { values[fieldname] = value; }
        }

        public Node Add(Node child)
        {
            // The parent link is what Level walks, so a node placed in a list other than by Add
            // reports level 0.
            child.parent = this;
            nodes.Add(child);
            return child;
        }

        public int Level
        {
            // Recursive walk up the parents on every read: a top-level node is 0, its child 1, a
            // grandchild 2, which TreeListView multiplies by its 16-pixel indent.
            get { return parent == null ? 0 : parent.Level + 1; }
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// One entry of an app server's assessable state: a caption, an optional value and the entries
    /// under it.
    /// </summary>
    [Serializable]
    public class InfoTreeNode : ICloneable
    {
        public InfoTreeNode(string text, string value)
        {
            Text = text;
            Value = value;
            Nodes = new InfoTreeNodeCollection();
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public InfoTreeNodeCollection Nodes { get; private set; }

        public object Clone()
        {
            var copy = new InfoTreeNode(Text, Value);
            foreach (InfoTreeNode node in Nodes)
            {
                copy.Nodes.Add((InfoTreeNode)node.Clone());
            }
            return copy;
        }

        public override bool Equals(object obj)
        {
            var other = obj as InfoTreeNode;
            return other != null && Text == other.Text && Value == other.Value && Nodes.Equals(other.Nodes);
        }

        public override int GetHashCode()
        {
            return (Text ?? "").GetHashCode() ^ (Value ?? "").GetHashCode();
        }
    }

    /// <summary>
    /// The assessable state an app server reports, kept in the session history; compared and
    /// cloned by value.
    /// </summary>
    [Serializable]
    public class InfoTreeNodeCollection : Collection<InfoTreeNode>, ICloneable
    {
        public object Clone()
        {
            var copy = new InfoTreeNodeCollection();
            foreach (InfoTreeNode node in this)
            {
                copy.Add((InfoTreeNode)node.Clone());
            }
            return copy;
        }

        public override bool Equals(object obj)
        {
            var other = obj as InfoTreeNodeCollection;
            return other != null && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return Count;
        }
    }
}

// Stand-in for the Quanenia framework's AstNodeBase (not served by NuGet): the base of generated AST
// node classes; derived classes give their Id and list their children.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing.Implementation
{
    public abstract class AstNodeBase : IAstNode
    {
        public abstract int Id { get; }

        public string Value { get; set; }

        public int? StartOffset { get; set; }

        public int? EndOffset { get; set; }

        public int? Length
        {
            get
            {
                if (this.StartOffset.HasValue && this.EndOffset.HasValue)
                {
                    return this.EndOffset.Value - this.StartOffset.Value;
                }
                return null;
            }
        }

        public IAstNode Parent { get; set; }

        public IEnumerable<IAstNode> Children
        {
            get
            {
                IEnumerator<IAstNode> enumerator = this.GetChildrenEnumerator();
                if (enumerator == null)
                {
                    yield break;
                }
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
            }
        }

        public bool HasChildren
        {
            get
            {
                IEnumerator<IAstNode> enumerator = this.GetChildrenEnumerator();
                return enumerator != null && enumerator.MoveNext();
            }
        }

        /// <summary>True when the offset lies within the node (the end offset included).</summary>
        public bool Contains(int offset)
        {
            return this.StartOffset.HasValue && this.EndOffset.HasValue
                && offset >= this.StartOffset.Value && offset <= this.EndOffset.Value;
        }

        /// <summary>The deepest node below this one that contains the offset, or null.</summary>
        public IAstNode FindDescendantNode(int offset)
        {
            foreach (IAstNode child in this.Children)
            {
                if (child != null && child.Contains(offset))
                {
                    return child.FindDescendantNode(offset) ?? child;
                }
            }
            return null;
        }

        protected virtual IEnumerator<IAstNode> GetChildrenEnumerator()
        {
            return null;
        }

        public override string ToString()
        {
            return this.GetType().Name + (this.Value != null ? " '" + this.Value + "'" : string.Empty);
        }
    }
}

// Stand-in for General SQL Parser's TParseTreeNode (gudusoft, not served by NuGet): only the
// members this product calls.
using System.Collections.Generic;
using System.Text;

namespace gudusoft.gsqlparser.nodes
{
    /// <summary>
    /// A node of the parse tree. Its text is the run of source tokens it covers, so replacing the
    /// text of a node changes the text of every node around it.
    /// </summary>
    public abstract class TParseTreeNode
    {
        private List<TSourceToken> tokens;
        private int startIndex = -1;
        private int endIndex = -1;
        private string detachedText = string.Empty;

        /// <summary>
        /// The node's text as it is printed now. Setting it replaces the covered tokens' text.
        /// </summary>
        public virtual string String
        {
            get
            {
                if (tokens == null || startIndex < 0)
                {
                    return detachedText;
                }

                var sb = new StringBuilder();
                for (int i = startIndex; i <= endIndex; i++)
                {
                    sb.Append(tokens[i].astext);
                }
                return sb.ToString();
            }
            set
            {
                if (tokens == null || startIndex < 0)
                {
                    detachedText = value ?? string.Empty;
                    return;
                }

                tokens[startIndex].astext = value ?? string.Empty;
                for (int i = startIndex + 1; i <= endIndex; i++)
                {
                    tokens[i].astext = string.Empty;
                }
            }
        }

        public string ToScript()
        {
            return String;
        }

        public override string ToString()
        {
            return String;
        }

        /// <summary>
        /// Visits the nodes below this one, then this node.
        /// </summary>
        public void accept(TParseTreeVisitor visitor)
        {
            acceptChildren(visitor);
            PostVisit(visitor);
        }

        /// <summary>
        /// Visits the nodes below this one, each after its own children.
        /// </summary>
        public virtual void acceptChildren(TParseTreeVisitor visitor)
        {
            foreach (var child in GetChildren())
            {
                child?.accept(visitor);
            }
        }

        internal virtual IEnumerable<TParseTreeNode> GetChildren()
        {
            yield break;
        }

        internal virtual void PostVisit(TParseTreeVisitor visitor)
        {
            visitor.postVisit(this);
        }

        internal List<TSourceToken> Tokens => tokens;

        internal int StartTokenIndex => startIndex;

        internal int EndTokenIndex => endIndex;

        internal bool HasTokens => tokens != null && startIndex >= 0;

        internal void SetTokens(List<TSourceToken> sourceTokens, int start, int end)
        {
            if (sourceTokens == null || start < 0 || end < start)
            {
                return;
            }

            tokens = sourceTokens;
            startIndex = start;
            endIndex = end;
            sourceTokens[start].nodesStartFromThisToken.Add(this);
        }

        /// <summary>
        /// Puts text after the last token of this node.
        /// </summary>
        internal void AppendText(string text)
        {
            if (HasTokens)
            {
                tokens[endIndex].astext += text;
            }
            else
            {
                detachedText += text;
            }
        }
    }
}

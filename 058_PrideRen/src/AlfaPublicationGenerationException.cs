/*
 * Carries a publication generation error together with the publication node and the mapping it
 * concerns, and builds its text from them. Message is routed through ToString, which adds
 * translated node and mapping labels when these are set. GetExceptionPath walks Parent links up
 * from the node to build a path that starts at the root.
 */
using System;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPublicationGenerationException : Exception
    {
        IAlfaPublicationNode node;
        AlfaMappingInfo mapping;

        public AlfaPublicationGenerationException(string aMsg) : this (aMsg, null)
        {
        }

        public AlfaPublicationGenerationException(string aMsg, IAlfaPublicationNode aNode) : base(aMsg)
        {
            this.node = aNode;
        }

        public IAlfaPublicationNode Node
        {
            get { return this.node; }
            set { this.node = value; }
        }

        public AlfaMappingInfo Mapping
        {
            get { return this.mapping; }
            set { this.mapping = value; }
        }

        public string GetExceptionPath()
        {
            return GetExceptionPath("->");
        }

        /// <summary>
        /// Builds the path from the leaf upward, adding a delimiter before each node that has a
        /// parent. For a root R, a child C and a leaf L, with "-&gt;" this yields "R  -&gt; C
        /// -&gt; L ". A null node gives an empty string.
        /// </summary>
        public string GetExceptionPath(string aDelimiter)
        {
            String path = String.Empty;
            
            IAlfaPublicationNode aNode = this.node;

            while (aNode != null)
            {
                path = String.Format("{0} {1}", aNode.Name, path);
                if (aNode.Parent != null)
                {
                    path = String.Format(" {0} {1}", aDelimiter, path);
                }
                aNode = aNode.Parent;
            }

            return path;
        }

        public bool IsPublicationSpecific
        {
            get { return this.node != null; }
        }

        /// <summary>
        /// Makes Message return the same text as ToString, including the node and the mapping.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Without a node, the result begins with the base message.
        /// </summary>
        public override string ToString()
        {
            // Reads base.Message rather than Message, because Message here calls ToString and
            // would recurse.
            String result = base.Message;

            if (this.IsPublicationSpecific)
            {
                result = String.Format("{0}\r\n{1}:'{2}'", base.Message, Tr.Translate("Node"), this.Node);
            }
            if (this.mapping != null)
            {
                result = String.Format("{0} {1}:'{2}'", result, Tr.Translate("Mapping"), this.Mapping);
            }

            return result;
        }
    }
}

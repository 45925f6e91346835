/*
 * Reads a GoogleInfo element into an agent: the shared IsActive and Url attributes first, then any
 * content up to the next end tag.
 */
using System.Xml;
using AlfaCore;

namespace PrideRen.ExternalVirtualAgents
{
    public class GoogleExternalVirtualAgent : ExternalVirtualAgent
    {
        public const string TagName = "GoogleInfo";

        public override string Name => Tr.Translate("Google Open Dialog");

        protected override void ReadXml(XmlReader reader)
        {
            ReadCommonXmlAttributes(reader, this);

            // A self-closing element has no end tag, so reading on would consume the following
            // siblings.
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        break;
                    }
                }
            }
        }
    }
}

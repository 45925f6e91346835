/*
 * Reads an MSInfo element into an agent: the shared IsActive and Url attributes first, then any
 * content up to the next end tag.
 */
using System.Xml;
using AlfaCore;

namespace PrideRen.ExternalVirtualAgents
{
    public class MSExternalVirtualAgent : ExternalVirtualAgent
    {
        public const string TagName = "MSInfo";

        public override string Name => Tr.Translate("MS Virtual Agent");

        protected override void ReadXml(XmlReader reader)
        {
            ReadCommonXmlAttributes(reader, this);

            // A self-closing element has no end tag, so reading on would swallow the following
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

using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //The stickiness policy for load balancers with a listener policy that triggers 
    //on the existence of a cookie with a given name.
    public class AppCookieStickinessPolicy
    {
        // Summary:
        //The name of the cookie used for stickiness.
        public string CookieName { get; set; }

        // Summary:
        //The mnemonic name for the policy being created.
        public string PolicyName { get; set; }

        /// <summary>
        /// Expects the reader positioned on the policy's start element and returns once the
        /// matching end element at that same depth is read. Nested end tags sit deeper and are
        /// passed over.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                            return;
                        continue;
                    case XmlNodeType.Element:
                        this.ReadElement(reader);
                        continue;
                    default:
                        continue;
                }
            }
        }

        private void ReadElement(XmlReader reader)
        {
            // An empty element has no text node, so reading ahead would consume the next sibling
            // instead of a value.
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            if (name != "CookieName")
            {
                if (name != "PolicyName")
                    return;
            }
            else
            {
                // Steps onto the text node inside the element; its Value is the element's content.
                reader.Read();
                this.CookieName = reader.Value.Trim();
                return;
            }
            reader.Read();
            this.PolicyName = reader.Value.Trim();
        }
    }
}

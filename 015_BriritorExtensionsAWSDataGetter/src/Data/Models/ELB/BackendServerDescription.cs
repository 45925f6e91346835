/*
 * Reads one back-end server entry: the instance port as an integer and a list of policies. ReadXml
 * loops over the child elements of its start element until the matching end tag. ReadElement
 * parses InstancePort itself and hands PolicyNames to AddPolicyNames, which builds one Policy per
 * member child and lets that Policy read its own member.
 */
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class BackendServerDescription
    {
        /// <summary>
        /// Stays null until a PolicyNames element with content is read, because ReadElement skips
        /// an empty &lt;PolicyNames/&gt; before the list is created.
        /// </summary>
        private List<Policy> _policyNames;

        // Summary:
        //The port on which the EC2 instance is listening.
        //
        // Returns:
        //The port on which the EC2 instance is listening.
        public int? InstancePort { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_BACKEND_SERVER_DESCRIPTION_POLICY_NAMES")]
        public List<Policy> PolicyNames
        {
            get { return _policyNames; }
        }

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
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            if (name != "InstancePort")
            {
                if (name != "PolicyNames")
                    return;
            }
            else
            {
                reader.Read();
                // Convert.ToInt32 throws FormatException on non-numeric text and OverflowException
                // past Int32 range; for example "8080" gives 8080 and "80a" throws.
                this.InstancePort = System.Convert.ToInt32(reader.Value.Trim());
                return;
            }
            // Each PolicyNames element gets a fresh list, so if it appears twice only the second
            // one's members remain.
            this._policyNames = new List<Policy>();
            this.AddPolicyNames(reader);
        }

        private void AddPolicyNames(XmlReader reader)
        {
            // An empty element has no end tag, so without this the depth loop would never find one
            // and would read on into the parent.
            if (reader.IsEmptyElement)
                return;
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
                        // Unlike the other list readers in this namespace, member is matched
                        // ignoring case, so "Member" also counts.
                        if (string.Equals(reader.Name, "member", System.StringComparison.OrdinalIgnoreCase))
                        {
                            var member = new Policy();
                            member.ReadXml(reader);
                            this._policyNames.Add(member);
                        }
                        break;
                }
            }
        }
    }
}

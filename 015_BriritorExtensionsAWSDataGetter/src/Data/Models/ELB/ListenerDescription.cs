/*
 * Reads one listener description: a nested Listener and the list of policies enabled on it.
 * ReadXml scans child elements up to its own end tag. ReadElement gives a Listener element to a
 * new Listener that reads itself, and a PolicyNames element to AddPolicyNames, which adds one
 * Policy per member child.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //Describes a load balancer listener.
    public class ListenerDescription
    {
        /// <summary>
        /// Null until a PolicyNames element with content is read; an empty &lt;PolicyNames/&gt; is
        /// skipped before the list is made.
        /// </summary>
        private List<Policy> _policyNames;

        // Summary:
        //The listener.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_LISTENER_DESCRIPTION_LISTENER")]
        public Listener Listener { get; set; }

        //
        // Summary:
        //A list of policies enabled for this listener.
        [System.Xml.Serialization.XmlElementAttribute("AWS_EC2_ELB_LISTENER_DESCRIPTION_POLICY_NAMES")]
        public List<Policy> PolicyNames
        {
            get { return this._policyNames; }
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
            // Uses break rather than return, with the same effect because nothing follows the
            // switch.
            switch (reader.Name)
            {
                case "Listener":
                    this.Listener = new Listener();
                    // Listener.ReadXml reads through </Listener>, so its children are not
                    // dispatched again by this object's loop.
                    this.Listener.ReadXml(reader);
                    break;
                case "PolicyNames":
                    // A repeated PolicyNames element replaces the earlier list and its members.
                    _policyNames = new List<Policy>();
                    this.AddPolicyNames(reader);
                    break;
            }
        }

        private void AddPolicyNames(XmlReader reader)
        {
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
                        // Matched case-sensitively, unlike the member check in
                        // BackendServerDescription.
                        if (string.Equals(reader.Name, "member"))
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

/*
 * Fills three policy lists from an XML load-balancer policy block, pulling from an XmlReader that
 * is positioned on the block's start tag. ReadXml walks forward and hands each child start tag to
 * ReadElement. ReadElement picks one of three list readers by element name, and each list reader
 * creates one model per "member" child and lets that model consume its own content. Every loop
 * records the depth it started at and stops at the end tag of that same depth, so a caller resumes
 * right after the element it delegated.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    public class Policies
    {
        /// <summary>
        /// Null until a non-empty AppCookieStickinessPolicies element is read. A self-closing one
        /// is skipped by ReadElement and leaves it null, while an open and close pair with no
        /// members leaves an empty list.
        /// </summary>
        private List<AppCookieStickinessPolicy> _appCookieStickinessPolicies;
        private List<LBCookieStickinessPolicy> _lbCookieStickinessPolicies;
        private List<Policy> _otherPolicies;

        [XmlElement("AWS_EC2_ELB_APP_COOKIE_STICKINESS_POLICIES")]
        public List<AppCookieStickinessPolicy> AppCookieStickinessPolicies => _appCookieStickinessPolicies;

        [XmlElement("AWS_EC2_ELB_LB_COOKIE_STICKINESS_POLICIES")]
        public List<LBCookieStickinessPolicy> LBCookieStickinessPolicies => _lbCookieStickinessPolicies;

        [XmlElement("AWS_EC2_ELB_OTHER_POLICIES")]
        public List<Policy> OtherPolicies => _otherPolicies;

        public void ReadXml(XmlReader reader)
        {
            // This is the depth of the Policies start tag. Child and member end tags sit one or
            // more levels deeper, so only this block's own end tag ends the loop, and the reader
            // is left on that end tag.
            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        ReadElement(reader);
                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == entryDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            // Names are compared exactly and case-sensitively. Any other child is ignored here,
            // but the outer loop still walks through its descendants and will dispatch any of
            // these three names found inside it.
            switch (reader.Name)
            {
                case "AppCookieStickinessPolicies":
                    // Each occurrence creates a fresh list, so a repeated element replaces
                    // whatever an earlier one collected.
                    _appCookieStickinessPolicies = new List<AppCookieStickinessPolicy>();
                    AddAppCookieStickinessPolicies(reader);
                    break;

                case "LBCookieStickinessPolicies":
                    _lbCookieStickinessPolicies = new List<LBCookieStickinessPolicy>();
                    AddLBCookieStickinessPolicies(reader);
                    break;

                case "OtherPolicies":
                    _otherPolicies = new List<Policy>();
                    AddPolicyNames(reader);
                    break;
            }
        }

        /// <summary>
        /// Consumes one AppCookieStickinessPolicies element from its start tag to its end tag,
        /// adding a model per member child. It needs _appCookieStickinessPolicies to already be a
        /// list, which ReadElement sets up just before the call.
        /// </summary>
        private void AddAppCookieStickinessPolicies(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "member"))
                        {
                            var appCookieStickinessPolicy = new AppCookieStickinessPolicy();
                            appCookieStickinessPolicy.ReadXml(reader);
                            _appCookieStickinessPolicies.Add(appCookieStickinessPolicy);
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == entryDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        private void AddLBCookieStickinessPolicies(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "member"))
                        {
                            var lbCookieStickinessPolicy = new LBCookieStickinessPolicy();
                            lbCookieStickinessPolicy.ReadXml(reader);
                            _lbCookieStickinessPolicies.Add(lbCookieStickinessPolicy);
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == entryDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Builds one Policy per member child, and Policy reads only the member's first inner node.
        /// The member's end tag, one level below entryDepth, is then passed over. For example,
        /// &lt;OtherPolicies&gt;&lt;member&gt; P1 &lt;/member&gt;&lt;/OtherPolicies&gt; adds one
        /// Policy whose Value is "P1".
        /// </summary>
        private void AddPolicyNames(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            var entryDepth = reader.Depth;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (string.Equals(reader.Name, "member"))
                        {
                            var policyName = new Policy();
                            policyName.ReadXml(reader);
                            _otherPolicies.Add(policyName);
                        }

                        break;

                    case XmlNodeType.EndElement:
                        if (reader.Depth == entryDepth)
                        {
                            return;
                        }

                        break;
                }
            }
        }
    }
}

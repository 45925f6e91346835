using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //The stickiness policy for classic load balancers that are using cookie duration.
    public class LBCookieStickinessPolicy
    {
        // Summary:
        //The time period, in seconds, after which the cookie should be considered
        //stale. If this parameter is not specified, the stickiness session lasts for
        //the duration of the browser session.
        public long? CookieExpirationPeriod { get; set; }
        // Summary:
        //The name of the policy.
        public string PolicyName { get; set; }

        /// <summary>
        /// Reads until the end tag at the starting depth.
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
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            if (name != "CookieExpirationPeriod")
            {
                if (name != "PolicyName")
                    return;
            }
            else
            {
                reader.Read();
                // Read as a 64-bit value; text that is not an integer throws and stops the read.
                this.CookieExpirationPeriod = new long?(Convert.ToInt64(reader.Value.Trim()));
                return;
            }
            reader.Read();
            this.PolicyName = reader.Value.Trim();
        }
    }
}

/*
 * Fills a subnet ID and zone name from one XML element of a load balancer description. ReadXml
 * walks the element's children until its own end tag, and ReadElement copies the trimmed text of
 * SubnetId and ZoneName, ignoring any other child.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //Describes a subnet for a load balancer.
    public class ApplicationElbAvailabilityZone
    {
        // Summary:
        //The ID of the subnet. 
        public string SubnetId { get; set; }

        // Summary:
        //The name of the Availability Zone.
        public string ZoneName { get; set; }

        public void ReadXml(XmlReader reader)
        {
            // Depth of the start element this object is read from; only an end tag at this same
            // depth stops the loop, so children's end tags one level deeper pass through.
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
            if (name != "SubnetId")
            {
                if (name != "ZoneName")
                    return;
            }
            else
            {
                // Steps onto the text node so Value is the element's text; the child's end tag
                // comes next and the ReadXml loop passes over it.
                reader.Read();
                this.SubnetId = reader.Value.Trim();
                return;
            }
            reader.Read();
            this.ZoneName = reader.Value.Trim();
        }
    }
}

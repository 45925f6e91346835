/*
 * Reads one registered instance entry, keeping only the trimmed text of its InstanceId child.
 * ReadXml walks the children until the entry's own end tag, and every other element is passed
 * over.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    //
    // Summary:
    //     Describes the ID of an EC2 instance.
    public class LoadBalancerInstance
    {        
        public string InstanceId { get; set; }      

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
            // Case-sensitive match; an entry without InstanceId, or with an empty one, leaves the
            // property null.
            if (reader.Name == "InstanceId")
            {
                reader.Read();
                this.InstanceId = reader.Value.Trim();
            }
        }
    }
}

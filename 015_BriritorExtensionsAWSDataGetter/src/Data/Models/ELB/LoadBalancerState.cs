/*
 * Reads a load balancer state element into a code and a reason. ReadXml walks the children up to
 * the element's own end tag, and ReadElement copies the trimmed text of Code and Reason.
 */
using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //Describes the current state of the load balancer.
    public class LoadBalancerState
    {
        // Summary:
        //The state code. 
        public string Code { get; set; }

        // Summary:
        //If the load balancer could not be created, this contains the reason for failure.
        public string Reason { get; set; }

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
            // The nested ifs act as a two-way switch: Code takes the else branch and returns,
            // Reason falls through to the lines below, and any other name returns.
            if (name != "Code")
            {
                if (name != "Reason")
                    return;
            }
            else
            {
                reader.Read();
                this.Code = reader.Value.Trim();
                return;
            }
            // Reached only for Reason; an empty <Reason/> returned earlier, so Reason stays null
            // rather than empty.
            reader.Read();
            this.Reason = reader.Value.Trim();
        }
    }
}

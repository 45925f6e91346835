using System;
using System.Xml;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.ELB
{
    // Summary:
    //Describes the health check settings of a load balancer.
    public class HealthCheck
    {
        // Summary:
        //The number of consecutive successful health checks required before an instance
        //is declared healthy.
        public int? HealthyThreshold { get; set; }

        //
        // Summary:
        //The approximate interval, in seconds, between health checks.
        public int? Interval { get; set; }

        // Summary:
        //The target against which health checks are performed.
        public string Target { get; set; }

        //
        // Summary:
        //The amount of time, in seconds, during which no response means a failed
        //health check.
        public int? Timeout { get; set; }

        //
        // Summary:
        //The number of consecutive failed health checks required before an instance
        //is declared unhealthy.
        public int? UnhealthyThreshold { get; set; }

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

        /// <summary>
        /// The numeric fields throw on non-numeric text. Missing or empty elements leave them null
        /// rather than zero.
        /// </summary>
        private void ReadElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            string name = reader.Name;
            switch (name)
            {
                case "HealthyThreshold":
                    reader.Read();
                    this.HealthyThreshold = new int?(System.Convert.ToInt32(reader.Value.Trim()));
                    return;
                case "Interval":
                    reader.Read();
                    this.Interval = new int?(System.Convert.ToInt32(reader.Value.Trim()));
                    return;
                case "Target":
                    reader.Read();
                    this.Target = reader.Value.Trim();
                    return;
                case "Timeout":
                    reader.Read();
                    this.Timeout = new int?(System.Convert.ToInt32(reader.Value.Trim()));
                    return;
                case "UnhealthyThreshold":
                    reader.Read();
                    this.UnhealthyThreshold = new int?(System.Convert.ToInt32(reader.Value.Trim()));
                    return;
            }
        }        
    }
}

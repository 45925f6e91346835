/*
 * Holds a database subnet group's name, description, status, id and its subnets.
 */
using QuanoLix;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class DBSubnetGroup
    {
        public string DBSubnetGroupDescription { get; set; }
        public string DBSubnetGroupName { get; set; }
        public string SubnetGroupStatus { get; set; }

        /// <summary>
        /// Each subnet is written as a repeated AWS_RDS_INSTANCE_DB_SUBNETS element; the list is
        /// null until assigned.
        /// </summary>
        [XmlElement("AWS_RDS_INSTANCE_DB_SUBNETS")]
        public List<Subnet> Subnets { get; set; }
        public string CalvinoId { get; set; }
    }
}

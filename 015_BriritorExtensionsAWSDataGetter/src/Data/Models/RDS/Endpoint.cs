/*
 * Holds the address, hosted zone id and optional port of a database instance endpoint.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class Endpoint
    {
        public string Address { get; set; }
        public string HostedZoneId { get; set; }
        public int? Port { get; set; }
    }
}

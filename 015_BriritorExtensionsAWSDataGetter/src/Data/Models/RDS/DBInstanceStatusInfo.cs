/*
 * Holds one status entry of a database instance: its type, status, an optional normal flag and a
 * message.
 */
using QuanoLix;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.RDS
{
    public class DBInstanceStatusInfo
    {
        public string Message { get; set; }
        public bool? Normal { get; set; }
        public string Status { get; set; }
        public string StatusType { get; set; }
    }
}

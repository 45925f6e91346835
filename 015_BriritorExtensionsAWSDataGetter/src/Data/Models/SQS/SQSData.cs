using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.SQS
{
    /// <summary>
    /// Root of the SQS data for XML export. Queues are added to the get-only list, which is never
    /// null.
    /// </summary>
    public class SQSData
    {
        [XmlElement("AWS_SQS_QUEUES")]
        public List<Queue> Queues { get; } = new List<Queue>();
    }
}

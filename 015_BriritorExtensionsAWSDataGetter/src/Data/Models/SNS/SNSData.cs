using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.SNS
{
    /// <summary>
    /// Root of the SNS data for XML export. Subscriptions are added to the get-only list, which is never
    /// null.
    /// </summary>
    public class SNSData
    {
        [XmlElement("AWS_SNS_SUBSCRIPTIONS")]
        public List<Subscription> Subscriptions { get; } = new List<Subscription>();
    }
}

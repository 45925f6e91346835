using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.SES
{
    /// <summary>
    /// Root of the SES data for XML export. Identities are added to the get-only list, which is never
    /// null.
    /// </summary>
    public class SESData
    {
        [XmlElement("AWS_SES_IDENTITIES")]
        public List<Identity> Identities { get; } = new List<Identity>();
    }
}

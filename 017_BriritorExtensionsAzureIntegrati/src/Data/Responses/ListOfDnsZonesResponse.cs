using System.Collections.Generic;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Responses
{
    /// <summary>
    /// One page of the DNS zones of a subscription.
    /// </summary>
    public class ListOfDnsZonesResponse : IAzureImportResponse
    {
        /// <summary>
        /// The link of the next page; null or empty on the last page.
        /// </summary>
        public string NextPageLink { get; set; }

        public List<DnsZone> DnsZones { get; set; } = new List<DnsZone>();
    }
}

using System.Collections.Generic;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Responses
{
    /// <summary>
    /// One page of the file shares of a storage account; NextPageMarker asks for the next.
    /// </summary>
    public class ListOfSharesResponse : IAzureImportResponse
    {
        /// <summary>
        /// The link of the next page; null or empty on the last page.
        /// </summary>
        public string NextPageLink { get; set; }

        public string NextPageMarker { get; set; }

        public List<Share> Shares { get; set; } = new List<Share>();
    }
}

using System.Collections.Generic;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Responses
{
    /// <summary>
    /// One page of the blobs of a container; NextPageMarker asks for the next.
    /// </summary>
    public class ListOfBlobsResponse : IAzureImportResponse
    {
        /// <summary>
        /// The link of the next page; null or empty on the last page.
        /// </summary>
        public string NextPageLink { get; set; }

        public string NextPageMarker { get; set; }

        public List<Blob> Blobs { get; set; } = new List<Blob>();
    }
}

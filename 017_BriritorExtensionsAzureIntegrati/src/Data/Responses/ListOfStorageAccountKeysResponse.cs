using System.Collections.Generic;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Responses
{
    /// <summary>
    /// The keys of one storage account.
    /// </summary>
    public class ListOfStorageAccountKeysResponse : IAzureImportResponse
    {
        /// <summary>
        /// The link of the next page; null or empty on the last page.
        /// </summary>
        public string NextPageLink { get; set; }

        public StorageAccountKeys StorageAccountKeys { get; set; }
    }
}

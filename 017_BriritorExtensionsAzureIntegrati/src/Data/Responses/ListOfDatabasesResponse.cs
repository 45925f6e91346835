using System.Collections.Generic;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Interfaces;

namespace Briritor.Extensions.AzureIntegration.Data.Responses
{
    /// <summary>
    /// One page of the databases of a SQL server.
    /// </summary>
    public class ListOfDatabasesResponse : IAzureImportResponse
    {
        /// <summary>
        /// The link of the next page; null or empty on the last page.
        /// </summary>
        public string NextPageLink { get; set; }

        public List<SqlDatabase> Databases { get; set; } = new List<SqlDatabase>();
    }
}

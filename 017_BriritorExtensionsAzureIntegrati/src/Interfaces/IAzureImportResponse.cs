/*
 * Import response carrying the link to the next page of results.
 */
namespace Briritor.Extensions.AzureIntegration.Interfaces
{
    public interface IAzureImportResponse: IImportResponse
    {
        string NextPageLink { get; set; }
    }
}

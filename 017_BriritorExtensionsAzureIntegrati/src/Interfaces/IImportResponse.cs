namespace Briritor.Extensions.AzureIntegration.Interfaces
{
    /// <summary>
    /// Marks the parsed answer of one import call; IAzureImportResponse adds the paging link.
    /// </summary>
    public interface IImportResponse
    {
    }
}

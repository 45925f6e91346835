namespace Briritor.Extensions.AzureIntegration.Interfaces
{
    /// <summary>
    /// Reads the answer stored in the file at the given path into its typed response.
    /// </summary>
    public interface IAzureUnmarshaller<T> : IUnmarshaller<string, T>
    {
    }
}

/*
 * Contract for downloading the runtime files of an AlfaModelSource, synchronously or
 * asynchronously.
 */
namespace AlfaCore.Infrastructure
{
    public interface IRuntimeFilesDownloadService
    {
        void DownloadRuntimeFiles(AlfaModelSource aMS);
        System.Threading.Tasks.Task DownloadRuntimeFilesAsync(AlfaModelSource aMS);
    }
}

using System.Threading.Tasks;
using AlfaCore;
using AlfaCore.Infrastructure;

namespace PrideRen.Infrastructure;

/// <summary>
/// Сервис скачивания runtime-файлов
/// </summary>
/// <remarks>
/// Для Core-компоновки доступен
/// </remarks>
internal class PresentationCoreRuntimeFilesDownloadService : IRuntimeFilesDownloadService
{
   /// <inheritdoc />
   public void DownloadRuntimeFiles(AlfaModelSource aMS)
   {
      // Blocks until TorlafenPresentationManager has downloaded the resources for the model
      // source.
      AlfaPresentationManager.DownloadResources(aMS);
   }

   /// <inheritdoc />
   public async Task DownloadRuntimeFilesAsync(AlfaModelSource aMS)
   {
      // Awaits the async download, so a failure there surfaces from this task.
      await AlfaPresentationManager.DownloadResourcesAsync(aMS);
   }
}

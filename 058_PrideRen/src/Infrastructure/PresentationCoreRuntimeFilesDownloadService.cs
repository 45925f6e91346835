using TorlafenCore;
using TorlafenCore.Infrastructure;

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
   public void DownloadRuntimeFiles(TorlafenModelSource aMS)
   {
      // Blocks until TorlafenPresentationManager has downloaded the resources for the model
      // source.
      TorlafenPresentationManager.DownloadResources(aMS);
   }

   /// <inheritdoc />
   public async Task DownloadRuntimeFilesAsync(TorlafenModelSource aMS)
   {
      // Awaits the async download, so a failure there surfaces from this task.
      await TorlafenPresentationManager.DownloadResourcesAsync(aMS);
   }
}

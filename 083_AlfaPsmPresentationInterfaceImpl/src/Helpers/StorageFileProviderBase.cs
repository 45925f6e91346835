/*
 * Shared base for storage file providers: directory listing always reports not found, and one
 * helper trims a doubled ".alf" extension.
 */
using System.IO;
using AlfaPsmPresentationInterfaceImpl.Editors;
using Microsoft.Extensions.FileProviders;


namespace AlfaPsmPresentationInterfaceImpl.Helpers
{
    public abstract class StorageFileProviderBase
    {
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return new NotFoundDirectoryContents();
        }

        /// <summary>
        /// Only names ending in ".alf.alf" are passed to RemoveLastFileExtension. Every other path
        /// is returned unchanged.
        /// </summary>
        protected string CorrectAlfFileNameExtension(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            if (fileInfo.Name.EndsWith(".alf.alf"))
                filePath =  AlfaEditModelProcessingFacadeImpl.RemoveLastFileExtension(filePath);

            return filePath;
        }
    }
}

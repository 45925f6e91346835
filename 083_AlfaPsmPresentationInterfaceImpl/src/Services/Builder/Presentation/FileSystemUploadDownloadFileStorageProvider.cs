/*
 * Keeps uploaded and downloaded files as pairs in one folder: "<id>.meta" holds the declared file
 * path as text, and "<id>.cont" holds the bytes. That folder is
 * runtimeFolderPhysicalPath\tmp\<per-instance folder>. A caller first creates the storage, which
 * writes the metadata and returns or accepts an id. It then writes content through a create or
 * append stream. Reads look up the metadata to build a FileSystemUploadDownloadFileInfo over the
 * content file. Removal deletes both files and retries once on failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using QuanoLix.Cryptography;
using MibeNor.Model.Configuration;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.FileProviders;


namespace AlfaPsmPresentationInterfaceImpl.Services.Builder.Presentation
{
    /// <summary>
    /// Exposes the ".cont" file on disk but reports Name as the path declared at upload time, read
    /// from the ".meta" file.
    /// </summary>
    internal class FileSystemUploadDownloadFileInfo : IFileInfo
    {
        private readonly FileInfo _info;
        private readonly string _declaredFilePath;

        public FileSystemUploadDownloadFileInfo(FileInfo info, string declaredFilePath)
        {
            _info = info;
            _declaredFilePath = declaredFilePath;
        }
        public bool Exists
        {
            get
            {
                return _info.Exists;
            }
        }

        public long Length
        {
            get
            {
                return _info.Length;
            }
        }

        public string PhysicalPath
        {
            get
            {
                return _info.FullName;
            }
        }

        public string Name
        {
            get
            {
                return _declaredFilePath;
            }
        }

        public DateTimeOffset LastModified
        {
            get
            {
                return _info.LastWriteTimeUtc;
            }
        }

        public bool IsDirectory
        {
            get
            {
                return false;
            }
        }

        public Stream CreateReadStream()
        {
            // A buffer size of 1 turns off FileStream's own buffering. FileShare.ReadWrite lets a
            // reader open the file while an append stream still has it open. FileMode.Open throws
            // if the content file is missing, even when metadata exists.
            var stream = new FileStream(
                                        PhysicalPath,
                                        FileMode.Open,
                                        FileAccess.Read,
                                        FileShare.ReadWrite,
                                        1,
                                        FileOptions.Asynchronous | FileOptions.SequentialScan);
            return stream;
        }
    }

    internal class FileSystemUploadDownloadFileStorageProvider : IUploadDownloadFileStorageProvider
    {
        private const string metadataFileExtension = ".meta";
        private const string contentFileExtension = ".cont";

        /// <summary>
        /// A fresh base36 GUID per instance, so files written by an earlier instance or process
        /// land in another folder and are not found here.
        /// </summary>
        private readonly string _storageFolderName;

        private const string TmpFolderName = "tmp";

        private readonly IOptions<BriritorPresentationSessionServiceOptions> _presentationServerOptions;

        public FileSystemUploadDownloadFileStorageProvider(IOptions<BriritorPresentationSessionServiceOptions> presentationServerOptions)
        {
            _presentationServerOptions = presentationServerOptions;

            _storageFolderName = Base36Utility.CreateBase36Guid();
        }        

        /// <summary>
        /// The ".meta" file alone decides whether an id is known. The content file can still be
        /// missing, which the returned object reports through Exists.
        /// </summary>
        public IFileInfo GetFileInfo(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
                throw new ArgumentException("File ID can not be null or empty.", nameof(fileId));

            var filePathBase = GetFilePathBase(fileId);
            var metaFilePath = filePathBase + metadataFileExtension;

            if (!File.Exists(metaFilePath))
                return new NotFoundFileInfo(fileId);

            var declaredFilePath = File.ReadAllText(metaFilePath);

            return new FileSystemUploadDownloadFileInfo(new FileInfo(filePathBase + contentFileExtension), declaredFilePath);
        }
      
        public Stream CreateReadStream(string fileId)
        {
            // For an unknown id this calls CreateReadStream on a NotFoundFileInfo, which throws
            // FileNotFoundException.
            return GetFileInfo(fileId).CreateReadStream();
        }

        private string GetFilePathBase(string fileId)
        {
            // The temp path ends in a backslash because the last joined part is empty. For
            // example, root "D:\rt" gives "D:\rt\tmp\" and then "D:\rt\tmp\<folder>\<id>", with no
            // extension; callers add ".meta" or ".cont".
            return Path.Combine(GetTempFolderPhysicalPath(string.Empty), _storageFolderName, fileId);
        }

        private async Task WriteMetadata(string storagePathBase, string declaredFilePath)
        {
            // WriteAllTextAsync overwrites, so calling this again for the same id replaces the
            // declared path.
            await File.WriteAllTextAsync(storagePathBase + metadataFileExtension, declaredFilePath);
        }

        private void EnsureStorageFolder()
        {
            var storageFolder = Path.Combine(GetTempFolderPhysicalPath(string.Empty), _storageFolderName);

            if (!Directory.Exists(storageFolder))
                Directory.CreateDirectory(storageFolder);
        }        

        private string GetTempFolderPhysicalPath(string aFileName)
        {
            // The parts are joined with a literal backslash, not Path.Combine, so the separator is
            // '\' on every platform.
            return String.Join('\\',_presentationServerOptions.Value.runtimeFolderPhysicalPath, TmpFolderName, aFileName);
        }

        public async Task<string> CreateFileStorage(string declaredFilePath)
        {
            // The folder must exist before the metadata write, since WriteAllTextAsync does not
            // create directories.
            EnsureStorageFolder();

            // The generated token is the file id the caller uses for later writes, reads and
            // removal. No content file exists yet.
            string token = Base36Utility.CreateBase36Guid();

            var storagePathBase = GetFilePathBase(token);
            await WriteMetadata(storagePathBase, declaredFilePath);

            return token;
        }
        
        /// <summary>
        /// The caller supplies the id so that every chunk of one upload appends to the same ".cont"
        /// file.
        /// </summary>
        public async Task CreateFileStorageForChunkUpload(string declaredFilePath, string fileId)
        {
            EnsureStorageFolder();

            var storagePathBase = GetFilePathBase(fileId);
            await WriteMetadata(storagePathBase, declaredFilePath);
        }

        public async Task<bool> RemoveFileAsync(string fileId)
        {
            if (string.IsNullOrEmpty(fileId))
                throw new ArgumentException("File ID can not be null or empty.", nameof(fileId));

            var filePathBase = GetFilePathBase(fileId);
            return await RemoveFileImpl(filePathBase);
        }
      
        public async Task<bool> RemoveFileAsync(IFileInfo fileInfo)
        {
            // Strips the extension from the physical path. For example, "...\abc.cont" becomes
            // "...\abc", the base that both files share.
            var filePathBase = fileInfo.PhysicalPath.Substring(0, fileInfo.PhysicalPath.Length - Path.GetExtension(fileInfo.PhysicalPath).Length);
            return await RemoveFileImpl(filePathBase);
        }

        private async Task<bool> RemoveFileImpl(string filePathBase)
        {
            FileInfo contentFileInfo = new FileInfo(filePathBase + contentFileExtension);

            // A file counts as present only if its content exists. Metadata left without content
            // makes this return false and is not deleted.
            if (!contentFileInfo.Exists)
                return false;

            var bRetry = true; //On Windows deletion of file could fail because ServePhysicalFileFromTempResult::ExecuteResultAsync is called fairly late in the pipeline meaning file is maintained opened after request execution.

            while (true)
            {
                try
                {
                    // File.Delete does not throw for a missing file, so on the retry an already
                    // deleted ".meta" does not block removal of the content.
                    File.Delete(filePathBase + metadataFileExtension);

                    contentFileInfo.Delete();

                    return true;
                }
                catch
                {
                    if (!bRetry)
                        return false;

                    bRetry = false;
                    // One retry after one second. A second failure returns false instead of
                    // throwing.
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
            }
        }

        public Stream CreateWriteStream(string fileId)
        {
            // FileMode.Create truncates any earlier content for this id.
            var stream = new FileStream(GetFilePathBase(fileId) + contentFileExtension,
                                        new FileStreamOptions()
                                            {
                                                Access = FileAccess.Write,
                                                Mode = FileMode.Create,
                                                Options = FileOptions.Asynchronous | FileOptions.SequentialScan
                                            });
            return stream;
        }

        public Stream CreateWriteStreamForChunkUpload(string fileId)
        {
            // FileMode.Append creates the file if needed and adds each chunk at the end, so chunks
            // must be written in order.
            var stream = new FileStream(GetFilePathBase(fileId) + contentFileExtension,
                                        new FileStreamOptions()
                                            {
                                                Access = FileAccess.Write,
                                                Mode = FileMode.Append,
                                                Options = FileOptions.Asynchronous | FileOptions.SequentialScan
                                            });
            return stream;
        }
    }
}

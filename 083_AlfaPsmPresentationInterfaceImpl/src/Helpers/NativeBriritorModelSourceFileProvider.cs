/*
 * Serves and stores model files under a "SharedSolutions" folder beneath
 * AquariusFileUtility.LibraryPath. Reads wrap the physical file, watches poll for the requested
 * name with any extension appended, and saves write a stream and then check its length. Every read
 * and save first resolves the full path and checks it with IsUnderDirectory. A path that resolves
 * outside the folder gives NotFoundFileInfo on read and false on save.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using QuanoLix.Utilities;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;


namespace AlfaPsmPresentationInterfaceImpl.Helpers
{
    /// <summary>
    /// Directory listing comes from the base class, which reports no contents, so only single-file
    /// reads, watches and saves are available.
    /// </summary>
    internal class NativeBriritorModelSourceFileProvider: StorageFileProviderBase, IBriritorModelSourceFileProvider
    {
        /// <summary>
        /// Fixed at construction and never changed, so every call resolves paths against the same
        /// root.
        /// </summary>
        private readonly string _sharedSolutionDirectoryPath;

        public NativeBriritorModelSourceFileProvider()
        {
            _sharedSolutionDirectoryPath = Path.Combine(AquariusFileUtility.LibraryPath, "SharedSolutions");
        }

        public IFileInfo GetFileInfo(string relativePath)
        {
            if (relativePath == null)
                throw new ArgumentNullException(nameof(relativePath));

            // Path.Combine returns relativePath unchanged when it is rooted, and ".." segments
            // survive until GetFullPath runs, so the containment check below must follow the
            // combine. For example, "../x.alf" resolves beside SharedSolutions and gets
            // NotFoundFileInfo.
            var physicalPath = Path.Combine(_sharedSolutionDirectoryPath, relativePath);
            if (!IsUnderDirectory(_sharedSolutionDirectoryPath, physicalPath))
                return new NotFoundFileInfo(relativePath);
            var fileInfo = new FileInfo(physicalPath);

            // The file may not exist, and PhysicalFileInfo reports that through Exists rather than
            // throwing here.
            return new PhysicalFileInfo(fileInfo);
        }

        public IChangeToken Watch(string relativePath)
        {
            if (relativePath == null)
                throw new ArgumentNullException(nameof(relativePath));
            // The pattern adds any extension to the given name. For example, "Model" becomes
            // "Model.*", so a change to Model.alf or Model.bak signals the token.
            var wildCardPattern = relativePath + ".*";

            return new PollingWildCardChangeToken(_sharedSolutionDirectoryPath, wildCardPattern);
        }

        public async Task<bool> SaveContent(string fileId, Stream content, long expectedFileLength)
        {
            // A duplicated ".alf.alf" suffix is reduced before the path is checked and written.
            var physicalPath = CorrectAlfFileNameExtension(Path.Combine(_sharedSolutionDirectoryPath, fileId));
            if (!IsUnderDirectory(_sharedSolutionDirectoryPath, physicalPath))
                return false;
            if (File.Exists(physicalPath))
                File.Delete(physicalPath);

            FileInfo fileInfo;
            await using (var writeStream = File.Open(physicalPath, FileMode.Create, FileAccess.Write))
            {
                await content.CopyToAsync(writeStream);
                await writeStream.FlushAsync();
                // FileInfo loads its data on first property access, and Length is first read after
                // the stream is disposed, so it counts every flushed byte.
                fileInfo = new FileInfo(physicalPath);
                writeStream.Close();
            }

            // A short or long write removes the partial file. For example, with 1024 bytes
            // expected and 1000 copied, the file is deleted and the call returns false. I/O
            // exceptions are not caught and reach the caller.
            if (fileInfo.Length != expectedFileLength)
            {
                fileInfo.Delete();
                return false;
            }

            return true;
        }

        private static bool IsUnderDirectory(string directoryPath, string path)
        {
            // Appending a separator stops a sibling folder from matching.
            // "C:\Lib\SharedSolutions\" does not prefix "C:\Lib\SharedSolutionsOld\a". The folder
            // itself also fails the check because it lacks the trailing separator. The comparison
            // ignores case.
            var fullDirectory = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
        }
    }
}

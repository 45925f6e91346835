using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using AlfaCore.Infrastructure;

namespace PrideRen
{
    /// <summary>
    /// Writes binary contents (pictures of a presentation object) as files into the temp folder,
    /// one file per distinct content: the name is made of the owner's id and a hash of the
    /// bytes, so the same content added again gives the same file. Dispose deletes the files
    /// this helper wrote.
    /// </summary>
    public class TempBinFileHashHelper : IDisposable
    {
        private readonly AlfaPresentationObject owner;
        private readonly IRuntimePathManager pathManager;
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        public TempBinFileHashHelper(AlfaPresentationObject anOwner, IRuntimePathManager aPathManager)
        {
            owner = anOwner;
            pathManager = aPathManager ?? throw new ArgumentNullException(nameof(aPathManager));
        }

        /// <summary>
        /// Writes the bytes (once per content) to a temp file with the given extension (with or
        /// without its dot) and returns the file's virtual path.
        /// </summary>
        public string AddFile(byte[] bytes, string extension)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));

            string hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
            }
            string ext = string.IsNullOrEmpty(extension) ? "" : (extension.StartsWith(".") ? extension : "." + extension);
            string fileName = (owner?.Id ?? "") + "_" + hash + ext;

            if (!files.ContainsKey(fileName))
            {
                string physicalPath = pathManager.GetTempFilePhysicalPath(fileName);
                File.WriteAllBytes(physicalPath, bytes);
                files[fileName] = physicalPath;
            }
            return pathManager.GetTempFileVirtualPath(fileName);
        }

        /// <summary>Deletes the files written by this helper; a file already gone is passed over.</summary>
        public void Dispose()
        {
            foreach (string physicalPath in files.Values)
            {
                try
                {
                    if (File.Exists(physicalPath))
                        File.Delete(physicalPath);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            files.Clear();
        }
    }
}

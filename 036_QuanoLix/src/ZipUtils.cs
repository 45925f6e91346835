using System.Diagnostics.CodeAnalysis;
using QuanoLix.Zip;
using Aspose.Words;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Aspose.Zip;
using Aspose.Zip.SevenZip;
using Aspose.Zip.Saving;
using System.Text;

namespace QuanoLix
{
    /// <summary>
    /// A class that contains utility methods for handling zip and seven-zip archives.
    /// </summary>
    [Obfuscation(Exclude=true, ApplyToMembers=true)]
    public static class ZipUtils
    {

        /// <summary>
        /// The size of the buffer to use.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 8192;

        /// <summary>
        /// True, if Aspose does have a license.
        /// </summary>
        private static bool bLicenseActivated;

        /// <summary>
        /// Code-page encodings are registered for the whole process. A static constructor runs
        /// once, before the first use of ZipUtils.
        /// </summary>
        static ZipUtils()
        {
            // Enable the encoding provider, such that strings are handled along UTF-8 standard.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Activate the Aspose License.
            ActivateLicense();

            // Enable the encoding provider, such that strings are handled along UTF-8 standard, again.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        /// <summary>
        /// Open a zip file and extract all its files into the given target path.
        /// </summary>
        /// <param name="aZipFileName">The zip file to open.</param>
        /// <param name="targetPath">The target path where to extract all contained files.</param>
        /// <param name="bWithFullPath">True, if the target files should be extracted using the full path.</param>
        /// <param name="aPassword">The password needed to decrypt the archive.</param>
        public static void ExtractZipFile(string aZipFileName, string targetPath, bool bWithFullPath, string aPassword = "")
        {
            // The limits are checked before anything is unpacked or written.
            ZipHelper.CheckLimits(aZipFileName, targetPath);

            UnzipFiles(aZipFileName, targetPath, bWithFullPath, aPassword);
        }

        /// <summary>
        /// Activates the Aspose.ZIP license.
        /// </summary>
        private static void ActivateLicense()
        {
            // The flag makes the license load only once per flag. ZipUtils and each nested class
            // keep their own flag.
            if (!bLicenseActivated)
            {
                using (Stream fileStream = AsposeLicense.GetStream())
                {
                    Aspose.Zip.License license = new Aspose.Zip.License();
                    license.SetLicense(fileStream);
                    bLicenseActivated = true;
                }
            }
        }

        /// <summary>
        /// Open an existing zip file and add or update the given files in it.
        /// </summary>
        /// <param name="zipFileName">The zip file to open and update.</param>
        /// <param name="newFiles">The new list of files to include.</param>
        /// <param name="bWithFullPath">True, if the files to add shall be included with their full path.</param>
        /// <param name="aPassword">The password needed for encrypring the files.</param>
        /// <param name="newFileNames">An array of new file names that the new files will be named as in the archive.</param>
        public static void UpdateZipFile(string zipFileName, string[] newFiles, bool bWithFullPath, string aPassword, string[] newFileNames = null)
        {
            ZipFiles(zipFileName, newFiles, bWithFullPath, "", aPassword, newFileNames);
        }

        /// <summary>
        /// Update a zip file and place all files using the provided path prefix as a base directory.<br></br>
        /// A directory path at the beginning of the file name of the given array of new files will get cut.<br></br>
        /// The source file name will be used as the reference point as part of the full target path in the zip.<br></br>
        /// Tree structure will still be preserved.
        /// </summary>
        /// <param name="zipFile">The zip file where to add the given files.</param>
        /// <param name="newFiles">The new list of files to include.</param>
        /// <param name="aPath">The root path</param>
        /// <param name="aPassword">The password needed for encrypring the files.</param>
        /// <param name="newFileNames">An array of new file names that the new files will be named as in the archive.</param>
        public static void UpdateZipFileWithRelativePath(string zipFile, string[] newFiles, string aPath, string aPassword, string[] newFileNames = null)
        {
            ZipFiles(zipFile, newFiles, false, aPath, aPassword, newFileNames);
        }

        /// <summary>
        /// Zip an existing directory and all documents it contains into the given file.<br></br>Any existing zip file will be overwritten.
        /// </summary>
        /// <param name="aDirName">The directory name contianing the files.</param>
        /// <param name="aFullZipFileName">The full file name of the zip file.</param>
        public static void ZipDirectory(string aDirName, string aFullZipFileName)
        {
            DirectoryInfo directory = new DirectoryInfo(aDirName);
            if (!directory.Exists)
            {
                throw new Exception("Directory '" + aDirName + "' does not exist.");
            }

            AlfaStrArray fileNames = new AlfaStrArray();
            // Only the top-level files are collected and subfolders are not included. An empty
            // folder throws instead of producing an empty archive.
            FileInfo[] files = directory.GetFiles();
            if ((files == null) || (files.Length == 0))
            {
                throw new Exception("Directory '" + aDirName + "' does not contain files.");
            }
            for (int i = 0; i < files.Length; ++i)
            {
                fileNames.Add(files[i].FullName);
            }

            // Using the directory itself as the root path places every file at the archive root.
            UpdateZipFileWithRelativePath(aFullZipFileName, fileNames.GetAsArray(), directory.FullName, "");
        }
        /// <summary>
        /// Compress a single file and write the result into the output file. The target file will be overwritten.<br></br>
        /// The local structure won't be preserved, as well as file date will not be.
        /// </summary>
        /// <param name="srcFile">The file to compress.</param>
        /// <param name="trgFile">The compressed target file where the compressed file shall be created in.</param>
        /// <param name="aPassword">The password required to encrypt the compressed file.</param>
        public static void CompressFile(string srcFile, string trgFile, string aPassword)
        {
            // The source path doubles as the entry name. Only its file name part ends up in the
            // archive, because CompressStream applies Path.GetFileName.
            CompressFile(srcFile, srcFile, trgFile, aPassword);
        }

        /// <summary>
        /// Compress a single file and write the result into the output file. The target file will be overwritten.<br></br>
        /// The local structure won't be preserved, as well as file date will not be.
        /// </summary>
        /// <param name="sourceFilePath">The full path of the file to be compressed.</param>
        /// <param name="fileNameInArchive">The file name of the file being compressed in the archive.</param>
        /// <param name="archiveFilePath">The full path of the compressed archive.</param>
        /// <param name="aPassword">The password required to encrypt the compressed file.</param>
        public static void CompressFile(string sourceFilePath, string fileNameInArchive, string archiveFilePath, string aPassword)
        {
            using (FileStream inputFileStream = File.OpenRead(sourceFilePath))
            using (FileStream compressedFileStream = File.Create(archiveFilePath))
            {
                ArchiveEntrySettings entrySettings = new ArchiveEntrySettings(new DeflateCompressionSettings(), new AesEcryptionSettings(aPassword, EncryptionMethod.AES256));
                CompressStream(fileNameInArchive, entrySettings, inputFileStream, compressedFileStream);
            }
        }

        /// <summary>
        /// Compress a single file and write the result into the output stream.<br></br>The local structure won't be preserved, as well as file date will not be.
        /// </summary>
        /// <param name="sourceFilePath">Path of the file to compress.</param>
        /// <param name="fileNameInArchive">The file name of the file being compressed in the archive.</param>
        /// <param name="archiveFileStream">The target stream to write.</param>
        /// <param name="aPassword">The password required to encrypt the compressed file.</param>
        public static void CompressFileToStream(string sourceFilePath, string fileNameInArchive, Stream archiveFileStream, string aPassword = "")
        {
            using (FileStream inputFileStream = File.OpenRead(sourceFilePath))
            {
                ArchiveEntrySettings entrySettings = new ArchiveEntrySettings(new DeflateCompressionSettings(), new AesEcryptionSettings(aPassword, EncryptionMethod.AES256));
                CompressStream(fileNameInArchive, entrySettings, inputFileStream, archiveFileStream);
            }
        }

        /// <summary>
        /// Decompress a single file and write the result into the target file.
        /// </summary>
        /// <param name="srcFile">The compressed file.</param>
        /// <param name="trgFile">The decompressed file name.</param>
        /// <param name="aPassword">The password required to decrypt the compressed source file.</param>
        public static void DecompressFile(string srcFile, string trgFile, string aPassword)
        {
            // The limits are checked before the target file is opened for writing.
            ZipHelper.CheckLimits(srcFile, trgFile);

            using (FileStream inputFileStream = File.OpenRead(srcFile))
            using (FileStream decompressedFileStream = File.Create(trgFile))
            {
                DecompressStream(inputFileStream, decompressedFileStream, aPassword);
            }
        }

        /// <summary>
        /// Decompress a single sevenZip file and write the result into the target file.
        /// </summary>
        /// <param name="srcFile">The compressed file.</param>
        /// <param name="trgFile">The decompressed file name.</param>
        /// <param name="aPassword">The password required to decrypt the compressed source file.</param>
        public static void DecompressSevenZipFile(string srcFile, string trgFile, string aPassword)
        {
            // The 7-Zip limit check runs before any output is written.
            SevenZipHelper.CheckLimits(srcFile, trgFile);

            using (FileStream inputFileStream = File.OpenRead(srcFile))
            using (FileStream decompressedFileStream = File.Create(trgFile))
            {
                DecompressSevenZipStream(inputFileStream, decompressedFileStream, aPassword);
            }
        }

        /// <summary>
        /// Compress the given input data, and return compressed data as byte array.
        /// </summary>
        /// <param name="aName">The name of the archive.</param>
        /// <param name="srcBytes">The source data.</param>
        /// <param name="aPassword">The password to be used for encrypting the compressed data.</param>
        /// <returns>A byte array containing the compressed data.</returns>
        public static byte[] CompressData(string aName, byte[] srcBytes, string aPassword = "")
        {
            ArchiveEntrySettings aes = new ArchiveEntrySettings(new DeflateCompressionSettings(),
                new AesEcryptionSettings(aPassword, EncryptionMethod.AES256));

            using (MemoryStream inputStream = new MemoryStream(srcBytes))
            using (MemoryStream outStream = new MemoryStream(srcBytes.Length)) // Erfahrungswert: size of the compressed data is at most of same size of the uncompressed data ((html also called)
            using (var archive = new Archive())
            {
                archive.CreateEntry(aName, inputStream, aes);
                archive.Save(outStream);

                // ToArray copies out only the written bytes, not the reserved capacity.
                return outStream.ToArray();
            }
        }

        /// <summary>
        /// Compress the content of the given stream.
        /// </summary>
        /// <param name="aName">The name of the content inside the archive</param>
        /// <param name="srcStream">The stream with the source information.</param>
        /// <param name="trgCompressedStream">The stream where the compresses information should go.</param>
        /// <param name="aPassword">The password to protect the archive.</param>
        public static void CompressStream(string aName, Stream srcStream, Stream trgCompressedStream, string aPassword = "")
        {
            ArchiveEntrySettings aes = new ArchiveEntrySettings(new DeflateCompressionSettings(),
                new AesEcryptionSettings(aPassword, EncryptionMethod.AES256));
            using (var archive = new Archive())
            {
                // The name is stored with a leading backslash. SearchInOfficeXFile and UnzipFiles
                // strip exactly one leading backslash when reading.
                archive.CreateEntry("\\" + aName, srcStream, aes);
                archive.Save(trgCompressedStream);
                // The target is rewound so the caller can read the archive straight away. This
                // requires a seekable target stream.
                trgCompressedStream.Position = 0;
            }
        }

        /// <summary>
        /// Decompress the given input data, and return the content of the first archive entry as byte array.
        /// </summary>
        /// <param name="srcData">The compressed source data.</param>
        /// <param name="aPassword">The password that was used for encrypting the source data (if encrypted).</param>
        /// <returns>A byte array containing the decompressed data.</returns>
        public static byte[] DecompressData(byte[] srcData, string aPassword = "")
        {
            // Only the first entry is decompressed and any further entries are ignored. The
            // doubled capacity is a starting size that grows as needed.
            using (MemoryStream outStream = new MemoryStream(srcData.Length * 2))
            using (MemoryStream inputStream = new MemoryStream(srcData))
            using (Archive archive = new Archive(inputStream, new ArchiveLoadOptions() { DecryptionPassword = aPassword }, null))
            using (Stream entryStream = archive.Entries[0].Open())
            {
                int bytesRead;
                byte[] buffer = new byte[DEFAULT_BUFFER_SIZE]; // buffer containing bytes to write to output data
                while (0 < (bytesRead = entryStream.Read(buffer, 0, buffer.Length)))
                {
                    outStream.Write(buffer, 0, bytesRead);
                }

                return outStream.ToArray();
            }
        }

        /// <summary>
        /// Compress the given input data stream, and return compressed data as a STREAM.
        /// </summary>
        /// <param name="fileName">The name of the file as in the archive.</param>
        /// <param name="archiveEntrySettings">The archive entry settings to be used.</param>
        /// <param name="streamToCompress">The stream that represents the source data.</param>
        /// <param name="compressedStream">The stream where the target data will be written to.</param>
        private static void CompressStream(string fileName, ArchiveEntrySettings archiveEntrySettings, Stream streamToCompress, Stream compressedStream)
        {
            using (var archive = new Archive())
            {
                // Path.GetFileName drops any folders, so the archive always holds a single entry
                // at its root.
                archive.CreateEntry(Path.GetFileName(fileName), streamToCompress, archiveEntrySettings);
                archive.Save(compressedStream);
            }
        }

        /// <summary>
        /// Decompress the given input data, and return decompressed data as a STREAM.
        /// </summary>
        /// <param name="streamToDecompress">The stream that represents the source data.</param>
        /// <param name="decompressedStream">The stream where decompressed target data will be written to.</param>
        /// <param name="aPassword">The password was used for encrypting the source data (if encrypted).</param>
        private static void DecompressStream(Stream streamToDecompress, Stream decompressedStream, string aPassword = "")
        {
            // Only Entries[0] is written to the output. Any further entries are not written.
            using (Archive archive = new Archive(streamToDecompress, new ArchiveLoadOptions() { DecryptionPassword = aPassword }, null))
            using (Stream targetStream = archive.Entries[0].Open())
            {

                int bytesRead;
                byte[] buffer = new byte[DEFAULT_BUFFER_SIZE]; // buffer containing bytes to write to output file
                while (0 < (bytesRead = targetStream.Read(buffer, 0, buffer.Length)))
                {
                    // Write uncompressed data to file.
                    decompressedStream.Write(buffer, 0, bytesRead);
                }
            }
        }

        /// <summary>
        /// Decompress the given input data, and return decompressed data as a STREAM.
        /// </summary>
        /// <param name="streamToDecompress">The stream that represents the source data.</param>
        /// <param name="decompressedStream">The stream where decompressed target data will be written to.</param>
        /// <param name="aPassword">The password was used for encrypting the source data (if encrypted).</param>
        private static void DecompressSevenZipStream(Stream streamToDecompress, Stream decompressedStream, string aPassword = "")
        {
            using (SevenZipArchive archive = new SevenZipArchive(streamToDecompress))
            using (Stream targetStream = archive.Entries[0].Open(aPassword))
            {

                int bytesRead;
                byte[] buffer = new byte[DEFAULT_BUFFER_SIZE]; // buffer containing bytes to write to output file
                while (0 < (bytesRead = targetStream.Read(buffer, 0, buffer.Length)))
                {
                    // Write uncompressed data to file.
                    decompressedStream.Write(buffer, 0, bytesRead);
                }
            }
        }

        /// <summary>
        /// Checks if an archive (i.e. zip or seven-zip) contains an OfficeX file with the given target file name.
        /// Encrypted documents are detected with Aspose Words and rejected; otherwise the archive entries are inspected.
        /// Leading backslashes will be ignored for comparison.
        /// If found, true will be returned; otherwise false.
        /// </summary>
        /// <param name="archive">The stream with archive content.</param>
        /// <param name="targetFileOrFolderName">The target file we are trying to find within the given stream.</param>
        /// <param name="archivePassword">Optional password to be used to decrypt content.</param>
        public static bool OfficeXDocumentContainTargetSearchString(Stream archive, string targetFileOrFolderName, string archivePassword = "")
        {
            // The stream must be seekable, because it is rewound to 0 for format detection and
            // repositioned again in the retry path.
            if (!archive.CanRead || !archive.CanSeek)
            {
                throw new ArgumentException($"Stream: $archive is not Readable");
            }

            if (string.IsNullOrWhiteSpace(targetFileOrFolderName))
            {
                throw new ArgumentException($"Search file or folder name in parameter: $archive can not be empty");
            }

            var savedPosition = archive.Position;
            // Format detection reads the stream from its start, whatever position the caller left
            // it at.
            archive.Position = 0;
            try
            {
                // Detection runs before the stream is opened as an archive, so encrypted documents
                // are rejected with a readable message instead of failing inside the archive
                // reader.
                var info = FileFormatUtil.DetectFileFormat(archive);
                if (info.IsEncrypted)
                {
                    throw new ArgumentException("Upload failed because the document you tried to upload is encrypted. Encryption might be caused by Microsoft Information Protection. \nPlease check the sensitivity label. Only documents with the sensitivity label \"Public\" can be uploaded. \nOther reasons for encryption might apply due to your company's security policies.");
                }

                    using (Archive arch = new Archive(archive, new ArchiveLoadOptions() { DecryptionPassword = archivePassword }, null))
                    {
                        return SearchInOfficeXFile(arch, targetFileOrFolderName);
                    }
            }

            catch (InvalidDataException exception)
            {
                ////Smell: it throws this exception when opening xslx file. Pfff...
                archive.Seek(4, 0);
                // On InvalidDataException the archive is opened once more, reading from offset 4.
                // If this second attempt also fails, its exception reaches the caller.
                using (Archive arch = new Archive(archive, new ArchiveLoadOptions() { DecryptionPassword = archivePassword }, null))
                {
                    return SearchInOfficeXFile(arch, targetFileOrFolderName);
                }
            }
        }

        /// <summary>
        /// Searches the Aspose archive for the target search string.
        /// The comparison is case sensitive.
        /// </summary>
        /// <param name="archive">An already opened Aspose.Zip archive.</param>
        /// <param name="targetSearchString">A target file name to search for in the archive.</param>
        private static bool SearchInOfficeXFile(Archive archive, string targetSearchString)
        {
            bool hasRels = false;
            bool hasProps = false;
            bool hasTargetInFileNames = false;

            foreach (ArchiveEntry entry in archive.Entries)
            {
                // One leading backslash is dropped before matching. This lets a search for
                // "word/document.xml" also match an entry stored as "\word/document.xml".
                var entryName = entry.Name.StartsWith(@"\")
                    ? entry.Name.Substring(1)
                    : entry.Name;

                // This is a substring test, not an equality test, and it is case sensitive.
                // Searching "word" matches any entry whose path contains "word".
                if (entryName.Contains(targetSearchString))
                {
                    hasTargetInFileNames = true;
                }

                if (entryName.Contains("docProps"))
                {
                    hasProps = true;
                }

                if (entryName.Contains("_rels"))
                {
                    hasRels = true;
                }

                // Every entry is read out in full and then thrown away. Any exception raised while
                // reading an entry therefore propagates from this method, instead of a result
                // being returned.
                using (MemoryStream unzipToStream = new ())
                {
                    entry.Extract(unzipToStream);
                }
            }

            // The result is true only if the target, a "docProps" entry and a "_rels" entry are
            // all present. An archive with no entries, or one that lacks the package folders,
            // returns false.
            return hasTargetInFileNames && hasProps && hasRels;
        }


        /// <summary>
        /// Called by the open a ZIP method to fill up the archive with contained data.<br></br>This method processes and unzips all available files of the given archive file.
        /// </summary>
        /// <param name="zipFileName">The full name of the zip file.</param>
        /// <param name="targetPath">The target folder where to unzip the zip file to.</param>
        /// <param name="bWithFullPath">True, if the full path should be reproduced as stored in the zip file.<br></br>This will create the hierarchy of folders beginning at given target path.</param>
        /// <param name="aPassword">The password required to decrypt the archive .</param>
        private static void UnzipFiles(string zipFileName, string targetPath, bool bWithFullPath, string aPassword)
        {
            DirectoryInfo di = new DirectoryInfo(targetPath);
            if (!di.Exists)
            {
                di.Create();
            }

            using (Stream fileStream = new FileStream(zipFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    using (Archive archive = new Archive(fileStream, new ArchiveLoadOptions() { DecryptionPassword = aPassword }, null))
                    {
                        UnzipFiles(archive, targetPath, bWithFullPath);
                    }
                }
                catch (InvalidDataException exception)
                {
                    ////Smell: it throws this exception when opening xslx file. Pfff...
                    fileStream.Seek(4, 0);
                    // This is the same single retry from offset 4 as in
                    // OfficeXDocumentContainTargetSearchString. Any failure on the retry
                    // propagates to the caller.
                    using (Archive archive = new Archive(fileStream, new ArchiveLoadOptions() { DecryptionPassword = aPassword }, null))
                    {
                        UnzipFiles(archive, targetPath, bWithFullPath);
                    }
                }

            }
        }

        /// <summary>
        /// Called by the open a ZIP method to fill up the archive with contained data.<br></br>This method processes and unzips all available files of the given archive file.
        /// </summary>
        /// <param name="archive">The pre-opened archive.</param>
        /// <param name="targetPath">The target folder where to unzip the zip file to.</param>
        /// <param name="bWithFullPath">True, if the full path should be reproduced as stored in the zip file.<br></br>This will create the hierarchy of folders beginning at given target path.</param>
        private static void UnzipFiles(Archive archive, string targetPath, bool bWithFullPath)
        {
            DirectoryInfo di = new DirectoryInfo(targetPath);
            if (!di.Exists)
            {
                Directory.CreateDirectory(targetPath);
            }


            foreach (var entry in archive.Entries)
            {
                // One leading backslash is dropped, because CompressStream stores names as "\" +
                // name.
                var name = entry.Name.StartsWith(@"\")
                    ? entry.Name.Substring(1)
                    : entry.Name;
                // The path is computed and checked for every entry, even when only the bare file
                // name is used further down. An entry that points outside the target therefore
                // throws in both modes.
                string fileName = GetExtractionPath(targetPath, name);
                if (bWithFullPath)
                {
                    // To be able to extract the data from the compressed file, it is first needed to create the folder.
                    string dirPath = Path.GetDirectoryName(fileName);
                    // Directory entries also pass through here, so their folders get created even
                    // when they hold no files.
                    if (dirPath != null)
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                }
                else
                {
                    // Without full paths only the last name segment is kept. Entries with the same
                    // file name from different folders land on the same path, and the later one
                    // wins because the file is opened with FileMode.Create.
                    FileInfo driverFile = new FileInfo(entry.Name);
                    fileName = GetExtractionPath(targetPath, driverFile.Name);
                }

                // Check if the element from the zip file is a folder
                if (!entry.IsDirectory)
                {
                    // FileMode.Create truncates any existing file of the same name before the
                    // entry is written into it.
                    using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        entry.Extract(fs);
                    }
                }
            }
        }

        /// <summary>
        /// Combines the target folder with an archive entry name and ensures the result lies within the target folder.
        /// </summary>
        /// <param name="targetPath">The target folder where the archive is extracted to.</param>
        /// <param name="entryName">The name of the archive entry.</param>
        /// <returns>The full path of the entry inside the target folder.</returns>
        private static string GetExtractionPath(string targetPath, string entryName)
        {
            string basePath = Path.GetFullPath(targetPath);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            string baseWithSeparator = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;

            // The base gets a trailing separator so that a sibling folder is not taken for the
            // target. With target "C:\out", the entry "a\b.txt" gives "C:\out\a\b.txt" and passes.
            // The entry "..\x.txt" gives "C:\x.txt" and throws. "C:\out2\f" does not match
            // "C:\out\". An entry that resolves to the target folder itself is allowed through the
            // equality test.
            if (!fullPath.StartsWith(baseWithSeparator, StringComparison.Ordinal)
                && !string.Equals(fullPath, basePath, StringComparison.Ordinal))
            {
                throw new IOException("Archive entry '" + entryName + "' is outside of the target directory.");
            }

            return fullPath;
        }

        /// <summary>
        /// Open an existing zip file and add or update the given files in it.
        /// </summary>
        /// <param name="zipFileStream">The output zip file stream.</param>
        /// <param name="newFiles">The new list of files to include.</param>
        /// <param name="bWithFullPath">True, if the files to add shall be included with their full path.</param>
        /// <param name="rootPath">The root path where to start the partial path.</param>
        /// <param name="aPassword">The password needed for encrypring the files.</param>
        /// <param name="newFileNames">The new file names corresponding to given source files as in the archive.</param>
        public static void ZipFiles(Stream zipFileStream, string[] newFiles, bool bWithFullPath, string rootPath, string aPassword, string[] newFileNames)
        {
            // Enable the encoding provider such that strings are handled along UTF-8 standard.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // If we need to use other file names, there must be at least as much names as new files.
            if (newFileNames != null && newFileNames.Length < newFiles.Length)
            {
                // Names are looked up by the position of the file, so a shorter array would run
                // out of range part-way through the archive.
                throw new AlfaSolutionException("Number of new file names must be at least the same as a number of new files.");
            }
            
            // Without a password, the entries are not encrypted
            AesEcryptionSettings aes = string.IsNullOrEmpty(aPassword) ? null
                : new AesEcryptionSettings(aPassword, EncryptionMethod.AES256);
            ArchiveEntrySettings entrySettings = new ArchiveEntrySettings(new DeflateCompressionSettings(), aes);

            // Construct an archive stream object
            using (Archive archive = new Archive())
            {
                int index = 0;

                foreach (var newFile in newFiles)
                {
                    FileInfo fileInfo = new FileInfo(newFile);
                    // The index advances with newFiles, so newFileNames[i] always names
                    // newFiles[i]. Extra names beyond newFiles.Length are ignored.
                    string curFile = newFileNames != null ? newFileNames[index] : fileInfo.Name;
                    var fileName = "";
                    if (bWithFullPath)
                    {
                        // Not sure why they keep the structure of the path down to the root
                        string pathRoot = Path.GetPathRoot(newFile);
                        var sourcePath = Path.GetDirectoryName(newFile);
                        if (sourcePath != null)
                        {
                            // The drive or share root is cut off but the rest of the folder chain
                            // is kept. For example, "C:\data\sub\a.txt" with root "C:\" becomes
                            // "data\sub", giving the entry "data\sub\a.txt".
                            sourcePath = sourcePath.Substring(pathRoot.Length, sourcePath.Length - pathRoot.Length);

                            // The compressor's logic is: the property contains either last subfolder's path or a path relative to archive's root.
                            // The "\" OR "" option below referenced here are used for saving the zip file at the root level of the zip file.
                            if (sourcePath == string.Empty)
                                sourcePath += "\\"; //// the file will be included at the root level of the zip file

                            fileName = sourcePath + '\\' + curFile;
                        }
                        else
                            throw new Exception("Source Path " + newFile + " not valid");
                    }
                    else if (rootPath != "")
                    {
                        // We cut off the specified partial path
                        string filePath = Path.GetDirectoryName(newFile);
                        if (filePath == null) throw new Exception("Source Path " + newFile + " not valid");

                        // A trailing backslash is added so that dir1.FullName ends in a separator
                        // and the part left after the cut is itself a folder prefix.
                        if (!filePath.EndsWith(@"\"))
                        {
                            // Needed for path suffix cutoff in next step
                            filePath = filePath + @"\";
                        }

                        // Cutoff the partial path
                        DirectoryInfo dir1 = new DirectoryInfo(filePath);
                        DirectoryInfo dir2 = new DirectoryInfo(rootPath);
                        // Replace removes every occurrence of the root, not only a leading one.
                        // For example, root "C:\data" and file "C:\data\sub\a.txt" give
                        // "C:\data\sub\" -> "\sub\", so the entry is "\sub\a.txt".
                        filePath = dir1.FullName.Replace(dir2.FullName, "");

                        if (filePath == "")
                        {
                            // Special case, add the file to the root of the archive
                            filePath = @"\";
                        }
                        fileName = filePath + curFile;
                    }
                    else
                        fileName = curFile;

                    try
                    {
                        // The archive entry keeps the source file's last write time.
                        archive.CreateEntry(fileName, File.OpenRead(newFile), entrySettings).ModificationTime = fileInfo.LastWriteTime;
                    }
                    catch (FileNotFoundException exception)
                    {
                        // File-level errors are only logged. The file is left out, the loop
                        // continues, and index still advances so the remaining names stay aligned
                        // with their files.
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception: {exception.Message}");
                        if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception StackTrace : {exception.StackTrace}");
                        }
                        
                        if (exception.InnerException != null)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException : {exception.InnerException.Message}");
                            if (!string.IsNullOrWhiteSpace(exception.InnerException?.StackTrace))
                            {
                                LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException StackTrace : {exception.InnerException.StackTrace}");
                            }
                        }
                    }
                    catch (System.Security.SecurityException exception)
                    {
                        
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception: {exception.Message}");
                        if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception StackTrace : {exception.StackTrace}");
                        }

                        if (exception.InnerException != null)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException : {exception.InnerException.Message}");
                            if (!string.IsNullOrWhiteSpace(exception.InnerException?.StackTrace))
                            {
                                LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException StackTrace : {exception.InnerException.StackTrace}");
                            }
                        }
                    }
                    catch (DirectoryNotFoundException exception)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception: {exception.Message}");
                        if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception StackTrace : {exception.StackTrace}");
                        }
                        
                        if (exception.InnerException != null)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException : {exception.InnerException.Message}");
                            if (!string.IsNullOrWhiteSpace(exception.InnerException?.StackTrace))
                            {
                                LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException StackTrace : {exception.InnerException.StackTrace}");
                            }
                        }
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception: {exception.Message}");
                        if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception StackTrace : {exception.StackTrace}");
                        }
                        
                        if (exception.InnerException != null)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException : {exception.InnerException.Message}");
                            if (!string.IsNullOrWhiteSpace(exception.InnerException?.StackTrace))
                            {
                                LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException StackTrace : {exception.InnerException.StackTrace}");
                            }
                        }
                    }
                    catch (PathTooLongException exception)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception: {exception.Message}");
                        if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception StackTrace : {exception.StackTrace}");
                        }
                        
                        if (exception.InnerException != null)
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException : {exception.InnerException.Message}");
                            if (!string.IsNullOrWhiteSpace(exception.InnerException?.StackTrace))
                            {
                                LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException StackTrace : {exception.InnerException.StackTrace}");
                            }
                        }
                    }
                    index++;
                }
                try
                {
                    // Entries are only read and compressed here, so this is where most of the work
                    // and most failures happen.
                    archive.Save(zipFileStream);
                }
                catch (ArgumentException exception)
                {
                    // An ArgumentException from Save is logged and then rethrown to the caller.
                    LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception: {exception.Message}");
                    if (!string.IsNullOrWhiteSpace(exception.StackTrace))
                    {
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip Exception StackTrace : {exception.StackTrace}");
                    }

                    if (exception.InnerException != null)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException : {exception.InnerException.Message}");
                        if (!string.IsNullOrWhiteSpace(exception.InnerException?.StackTrace))
                        {
                            LogHelper.WriteDebug(LogSubjects.System, $"Zip InnerException StackTrace : {exception.InnerException.StackTrace}");
                        }
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Create a new zip file with the given files. An existing zip file will be deleted first.
        /// </summary>
        /// <param name="zipFileName">The output zip file name.</param>
        /// <param name="newFiles">The new list of files to include.</param>
        /// <param name="bWithFullPath">True, if the files to add shall be included with their full path.</param>
        /// <param name="rootPath">The root path where to start the partial path.</param>
        /// <param name="aPassword">The password needed for encrypring the files.</param>
        /// <param name="newFileNames">The new file names corresponding to given source files as in the archive.</param>
        private static void ZipFiles(string zipFileName, string[] newFiles, bool bWithFullPath, string rootPath, string aPassword, string[] newFileNames)
        {
            // The old archive is removed first so the new one is built from scratch.
            // FileMode.Create below would also truncate it.
            if (File.Exists(zipFileName))
            {
                // Delete old file first
                File.Delete(zipFileName);
            }

            // FileShare.None keeps other readers away until the archive is completely written.
            using (FileStream fileStream = new FileStream(zipFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                ZipFiles(fileStream, newFiles, bWithFullPath, rootPath, aPassword, newFileNames);
            }
        }

        /// <summary>
        /// Handler for progress notifications while an archive is created.
        /// </summary>
        /// <param name="sender">The archive creation object.</param>
        /// <param name="e">The progress information.</param>
        public delegate void CreateArchiveProgress(object sender, ProgressChangedEventArgs e);

        public class ProgressChangedEventArgs : EventArgs
        {
            public int Percent { get; set; }
        }

        /// <summary>
        /// .zip archive creation object.
        /// </summary>
        public class CreateArchive
        {

            /// <summary>
            /// The password to be used for encrypring the archive.
            /// </summary>
            private readonly string _password;

            /// <summary>
            /// The source file to be compressed.
            /// </summary>
            private readonly string _source;

            /// <summary>
            /// The target compressed zip file.
            /// </summary>
            private readonly string _target;

            /// <summary>
            /// The size of the source file in bytes.
            /// </summary>
            private long _bytesToCompress;

            /// <summary>
            /// The archive object.
            /// </summary>
            private Archive _archive;

            /// <summary>
            /// True, if Aspose does have a license.
            /// </summary>
            private static bool _bLicenseActivated;

            /// <summary>
            /// Constructs a new archive object.
            /// </summary>
            /// <param name="srcFile">The source file to compress.</param>
            /// <param name="trgFile">The target zip file.</param>
            /// <param name="aPassword">The password to use for encryping the file.</param>
            public CreateArchive(string srcFile, string trgFile, string aPassword = "")
            {
                _source = srcFile;
                _target = trgFile;
                _password = aPassword;

                // Activate the Aspose License.
                ActivateLicense();
            }

            public event CreateArchiveProgress ProgressChanged;

            /// <summary>
            /// Activates the Aspose.ZIP license.
            /// </summary>
            private static void ActivateLicense()
            {
                // This flag is separate from the ZipUtils flag, so the license may be set again
                // the first time this class is constructed.
                if (!_bLicenseActivated)
                {
                    using (Stream fileStream = AsposeLicense.GetStream())
                    {
                        Aspose.Zip.License license = new Aspose.Zip.License();
                        license.SetLicense(fileStream);
                        _bLicenseActivated = true;
                    }
                }
            }

            protected virtual void OnChanged(ProgressChangedEventArgs e)
            {
                ProgressChanged?.Invoke(this, e);
            }

            /// <summary>
            /// Actual creates the archive given all parameters initialized the the constructur.
            /// </summary>
            public void Run()
            {
                // Both paths are checked only when Run is called, not in the constructor.
                if (string.IsNullOrEmpty(_source))
                {
                    throw new ArgumentOutOfRangeException(nameof(_source));
                }

                if (string.IsNullOrEmpty(_target))
                {
                    throw new ArgumentOutOfRangeException(nameof(_target));
                }

                using (FileStream inputFileStream = File.OpenRead(_source))
                {
                    // The length is taken before compression starts and is the denominator for all
                    // progress percentages.
                    _bytesToCompress = inputFileStream.Length;
                    using (FileStream compressedFileStream = File.Create(_target))
                    {
                        ArchiveEntrySettings entrySettings = new ArchiveEntrySettings(new DeflateCompressionSettings(),
                            new AesEcryptionSettings(_password, EncryptionMethod.AES256));
                        Compress(entrySettings, inputFileStream, compressedFileStream);
                    }
                }
            }

            /// <summary>
            /// Compress the given input data into a new archive.
            /// </summary>
            /// <param name="newEntrySettings">The newly constructed archive entry settings..</param>
            /// <param name="streamToCompress">The source file stream.</param>
            /// <param name="compressedStream">The file stream of the target zip file.</param>
            private void Compress(ArchiveEntrySettings newEntrySettings, Stream streamToCompress, Stream compressedStream)
            {

                using (_archive = new Archive())
                {
                    // The handler is attached before Save, because compression, and with it every
                    // progress event, happens during Save.
                    _archive.CreateEntry(Path.GetFileName(_source), streamToCompress, newEntrySettings).CompressionProgressed += Archive_ByteProgression;
                    _archive.Save(compressedStream);
                }
            }

            /// <summary>
            /// Called when progress was made towards creation of the zip target file.
            /// </summary>
            /// <param name="sender">Sender (i.e. the Aspose archive).</param>
            /// <param name="e">The progress information.</param>
            private void Archive_ByteProgression(object sender, ProgressEventArgs e)
            {
                int percent = 100;
                if (_bytesToCompress > 0)
                {
                    // ProceededBytes is unsigned, so the size is cast to ulong before dividing.
                    // For example, 4096 of 8192 bytes gives 409600 / 8192 = 50. A zero-length
                    // source skips the division and reports 100.
                    percent = Convert.ToInt32((e.ProceededBytes * 100) / (ulong)_bytesToCompress);
                }

                OnChanged(new ProgressChangedEventArgs { Percent = percent });
            }
        }

        /// <summary>
        /// .7z archive creation object.
        /// </summary>
        public class CreateSevenZipArchive
        {

            /// <summary>
            /// The password to be used for encrypring the archive.
            /// </summary>
            private readonly string _password;

            /// <summary>
            /// The source file to be compressed.
            /// </summary>
            private readonly string _source;

            /// <summary>
            /// The target compressed zip file.
            /// </summary>
            private readonly string _target;

            /// <summary>
            /// The size of the source file in bytes.
            /// </summary>
            private long _bytesToCompress;

            /// <summary>
            /// True, if Aspose does have a license.
            /// </summary>
            private static bool _bAsposeLicenseActivated;

            public event CreateArchiveProgress ProgressChanged;

            /// <summary>
            /// Constructs a new archive object.
            /// </summary>
            /// <param name="sourceFile">The source file to compress.</param>
            /// <param name="targetFile">The target zip file.</param>
            /// <param name="aPassword">The password to use for encryping the file.</param>
            public CreateSevenZipArchive(string sourceFile, string targetFile, string aPassword = "")
            {
                _source = sourceFile;
                _target = targetFile;
                _password = aPassword;
                // Activate the Aspose License.
                ActivateAsposeLicense();
            }

            /// <summary>
            /// Activates the aspose license.
            /// </summary>
            private static void ActivateAsposeLicense()
            {
                // This class has its own flag, independent of the other two activations.
                if (!_bAsposeLicenseActivated)
                {
                    using (Stream fileStream = AsposeLicense.GetStream())
                    {
                        Aspose.Zip.License license = new Aspose.Zip.License();
                        license.SetLicense(fileStream);
                        _bAsposeLicenseActivated = true;
                    }
                }
            }

            protected virtual void OnChanged(ProgressChangedEventArgs e)
            {
                ProgressChanged?.Invoke(this, e);
            }

            /// <summary>
            /// Actual runs the seve-zip compression.
            /// </summary>
            public void Run()
            {
                if (string.IsNullOrEmpty(_source))
                {
                    throw new ArgumentOutOfRangeException(nameof(_source));
                }

                if (string.IsNullOrEmpty(_target))
                {
                    throw new ArgumentOutOfRangeException(nameof(_target));
                }

                using (FileStream inputFileStream = File.OpenRead(_source))
                {
                    // The source length is stored before Compress runs, because the progress
                    // handler divides by it.
                    _bytesToCompress = inputFileStream.Length;
                    using (FileStream compressedFileStream = File.Create(_target))
                    {
                        Compress(inputFileStream, compressedFileStream);
                    }
                }
            }

            /// <summary>
            /// Compress the given input data into a new archive.
            /// </summary>
            /// <param name="streamToCompress">The source file stream.</param>
            /// <param name="compressedStream">The file stream of the target zip file.</param>
            private void Compress(Stream streamToCompress, Stream compressedStream)
            {

                using (var archive = new SevenZipArchive(new SevenZipEntrySettings(
                           new SevenZipLZMACompressionSettings(),
                           new SevenZipAESEncryptionSettings(_password))))
                {
                    // Null entry settings make the entry use the archive-wide LZMA and AES
                    // settings passed to the constructor.
                    archive.CreateEntry(Path.GetFileName(_source), streamToCompress, null).CompressionProgressed += Archive_ByteProgression;
                    archive.Save(compressedStream);
                }
            }

            /// <summary>
            /// Called when progress was made towards creation of the zip target file.
            /// </summary>
            /// <param name="sender">Sender (i.e. the Aspose archive).</param>
            /// <param name="e">The progress information.</param>
            private void Archive_ByteProgression(object sender, ProgressEventArgs e)
            {
                int percent = 100;
                if (_bytesToCompress > 0)
                {
                    // This is the same calculation as the zip variant: bytes done times 100,
                    // divided by the source length captured in Run. For example, 1000 of 4000
                    // bytes gives 25.
                    percent = Convert.ToInt32((e.ProceededBytes * 100) / (ulong)_bytesToCompress);
                }

                OnChanged(new ProgressChangedEventArgs { Percent = percent });
            }
        }
    }
}

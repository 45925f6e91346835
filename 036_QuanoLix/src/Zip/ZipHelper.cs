/*
 * Applies the same bomb and disk-space checks to ZIP archives through System.IO.Compression,
 * summing each entry's Length, which is its uncompressed size as recorded in the archive. The
 * file-based CheckLimits first confirms the file exists. It then rejects an archive whose total is
 * at least SizeFactorLimit times its compressed length when that total rounds to one GiB or more.
 * Finally it requires more than one GiB of free space to remain on the target drive. The stream
 * overload buffers the data in memory and runs only the ratio test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.IO.Compression;

namespace QuanoLix.Zip
{
    public static class ZipHelper
    {
        /// <summary>
        /// 2^30 bytes; also the unit ZipCheckResult rounds to, so changing it moves both the bomb
        /// threshold and the free-space margin.
        /// </summary>
        public static int GigaByte = 1073741824;
        public static double SizeFactorLimit = 100;

        /// <summary>
        /// Only InvalidDataException is wrapped in TorlafenZipException; any other failure while
        /// opening or reading propagates unchanged.
        /// </summary>
        public static ZipCheckResult CalculateZipExtractSize(string zipPath)
        {
            long zipDataSize = 0;
            try
            {
                using (ZipArchive zipArchive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry aZipArchiveEntry in zipArchive.Entries)
                    {
                        // Length is the uncompressed size of the entry; CompressedLength would
                        // give the packed size.
                        long dataLength = aZipArchiveEntry.Length;
                        zipDataSize += dataLength;
                    }
                }
                return new ZipCheckResult(zipDataSize);
            }
            catch (InvalidDataException InvalidDataEx)
            {
                LogHelper.WriteError(LogSubjects.System, InvalidDataEx.Message, InvalidDataEx);
                throw new AlfaZipException("Zip file is damaged or not archive");
            }
        }

        private static ZipCheckResult CalculateZipExtractSize(Stream inputZipStream)
        {
            long zipDataSize = 0;
            using (var ms = new MemoryStream())
            {
                // CopyTo reads from the stream's current position to its end; the input is then
                // rewound so the caller can read it again.
                inputZipStream.CopyTo(ms);
                inputZipStream.Seek(0, SeekOrigin.Begin);
                try
                {
                    // The constructor opens the buffered copy in the default Read mode, so the
                    // entry list comes from the copy and not from the caller's stream.
                    using (ZipArchive zipArchive = new ZipArchive(ms))
                    {
                        foreach (ZipArchiveEntry aZipArchiveEntry in zipArchive.Entries)
                        {
                            long dataLength = aZipArchiveEntry.Length;
                            zipDataSize += dataLength;
                        }
                    }
                    return new ZipCheckResult(zipDataSize);
                }
                catch (InvalidDataException InvalidDataEx)
                {
                    LogHelper.WriteError(LogSubjects.System, InvalidDataEx.Message, InvalidDataEx);

                    throw new AlfaZipException("Zip file is damaged or not archive");
                }
            }
        }

        public static void CheckLimits(string aZipFileName, string targetPath)
        {
            var zippedFile = new FileInfo(aZipFileName);
            if (!zippedFile.Exists)
                throw new AlfaZipException(aZipFileName + " does not exist.");
            long sizeToExtractBytes;
            string targetDir;
            try
            {
                var result = CalculateZipExtractSize(aZipFileName);
                sizeToExtractBytes = result.SizeToExtractBytes;
                // Example: a 1 MiB file declaring 2 GiB gives a ratio of 2048 and rounds to 2 GiB,
                // so it is rejected. Declaring 300 MiB gives a ratio of 300 but rounds to 0 GiB
                // and passes.
                double compressionRatio = (double)result.SizeToExtractBytes / zippedFile.Length;
                if (result.SizeToExtractGBytes > 0 && compressionRatio.CompareTo(SizeFactorLimit) >= 0)
                    throw new AlfaZipException(aZipFileName + " possible zip bomb");
            }
            catch (Exception ex)
            {
                // Exceptions raised in the try, including the bomb exception above, are rethrown
                // unchanged unless they are InvalidOperationException, which is reported as a
                // modified bomb.
                if (ex is InvalidOperationException)
                    throw new AlfaZipException(aZipFileName + " modified possible zip bomb");
                else
                    throw;
            }
            // A blank target falls back to the archive path, so the archive's own drive is the one
            // checked.
            targetDir = string.IsNullOrWhiteSpace(targetPath) ? zippedFile.FullName : Path.GetFullPath(targetPath);
            var extractPathDrive = new DriveInfo(Path.GetPathRoot(targetDir));
            // Plain long arithmetic: with 3 GiB free and 2.5 GiB to extract, 0.5 GiB remains,
            // which is not above one GiB, so the check fails.
            if (extractPathDrive.AvailableFreeSpace - sizeToExtractBytes <= GigaByte) // 1Gb free space
                throw new AlfaZipException("Extracting of " + aZipFileName + " will use all the space on the drive.");
        }

        public static void CheckLimits(Stream aZipStream)
        {
            try
            {
                var result = CalculateZipExtractSize(aZipStream);
                // Length requires a seekable stream; streams get no free-space check.
                double compressionRatio = (double)result.SizeToExtractBytes / aZipStream.Length;
                if (result.SizeToExtractGBytes > 0 && compressionRatio.CompareTo(SizeFactorLimit) >= 0)
                    throw new AlfaZipException("Possible zip bomb");
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException)
                    throw new AlfaZipException("Possible modified zip bomb");
                else
                    throw;
            }
        }
    }

    public struct ZipCheckResult
    {
        readonly long sizeInBytes;
        public ZipCheckResult(long bytes)
        {
            sizeInBytes = bytes;
        }
        public long SizeToExtractBytes
        {
            get
            {
                return sizeInBytes;
            }
        }

        public Int32 SizeToExtractGBytes
        {
            get
            {
                // Rounded to the nearest GiB with ties to even, so 0.5 GiB counts as 0 and 1.5 GiB
                // as 2.
                return (Int32)Math.Round((double)sizeInBytes / ZipHelper.GigaByte, 0);
            }
        }
    }

    /// <summary>
    /// Marked serializable and given the protected SerializationInfo constructor so runtime
    /// serialization can rebuild the exception.
    /// </summary>
    [Serializable]
    public class AlfaZipException : Exception
    {
        public AlfaZipException(string message) : base(message) { }

        protected AlfaZipException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

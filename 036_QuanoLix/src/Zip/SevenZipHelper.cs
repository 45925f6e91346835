/*
 * Guards 7z extraction against decompression bombs and full disks by adding up each entry's
 * declared uncompressed size through Aspose.Zip, without extracting anything. The total is
 * compared with the archive's own length. A ratio of SizeFactorLimit or more is rejected when the
 * total also rounds to at least one GiB, and the file-based check then demands that more than one
 * GiB stay free on the target drive. Failures surface as AlfaSevenZipException, while exceptions
 * other than InvalidDataException and InvalidOperationException pass through unchanged.
 */
using System;
using System.IO;
using Aspose.Zip.SevenZip;

namespace QuanoLix.Zip
{
    public static class SevenZipHelper
    {
        /// <summary>
        /// 2^30 bytes, one GiB. Like the ratio limit it is public and mutable, so a change affects
        /// every later check here and the rounding in SevenZipCheckResult.
        /// </summary>
        public static int GigaByte = 1073741824;
        public static double SizeFactorLimit = 100;

        /// <summary>
        /// Sums each entry's declared uncompressed size without extracting anything. Only
        /// InvalidDataException becomes TorlafenSevenZipException; other failures, such as a
        /// missing file, propagate unchanged.
        /// </summary>
        public static SevenZipCheckResult CalculateZipExtractSize(string zipPath)
        {
            ulong size = 0;
            try
            {
                using FileStream aInputFileStrem = File.OpenRead(zipPath);
                using var archive = new SevenZipArchive(aInputFileStrem);
                foreach (SevenZipArchiveEntry archiveEntry in archive.Entries)
                {
                    ulong dataLength = archiveEntry.UncompressedSize;
                    size += dataLength;
                }
                return new SevenZipCheckResult(size);
            }
            catch (InvalidDataException InvalidDataEx)
            {
                LogHelper.WriteError(LogSubjects.System, InvalidDataEx.Message, InvalidDataEx);
                throw new AlfaSevenZipException("7z file is damaged or not archive");
            }
        }

        private static SevenZipCheckResult CalculateZipExtractSize(Stream inputZipStream)
        {
            ulong size = 0;
            using var ms = new MemoryStream();
            // The whole input is buffered in memory and then rewound to its start so the caller
            // can read it again; the input must therefore be seekable.
            inputZipStream.CopyTo(ms);
            inputZipStream.Seek(0, SeekOrigin.Begin);
            // The buffer is rewound too, since CopyTo leaves it at its end.
            ms.Seek(0, SeekOrigin.Begin);
            try
            {
                using var archive = new SevenZipArchive(ms);
                foreach (SevenZipArchiveEntry archiveEntry in archive.Entries)
                {
                    ulong dataLength = archiveEntry.UncompressedSize;
                    size += dataLength;
                }
                return new SevenZipCheckResult(size);
            }
            catch (InvalidDataException InvalidDataEx)
            {
                LogHelper.WriteError(LogSubjects.System, InvalidDataEx.Message, InvalidDataEx);
                throw new AlfaSevenZipException("7z file is damaged or not archive");
            }
        }

        public static void CheckLimits(string aZipFileName, string targetPath)
        {
            var zippedFile = new FileInfo(aZipFileName);
            if (!zippedFile.Exists)
                throw new AlfaSevenZipException(aZipFileName + " does not exist.");
            ulong sizeToExtractBytes;
            string targetDir;
            try
            {
                SevenZipCheckResult result = CalculateZipExtractSize(aZipFileName);
                sizeToExtractBytes = result.SizeToExtractBytes;
                // Example: a 10,000,000-byte archive declaring 2 GiB gives a ratio of about 214.7
                // and 2 rounded GiB, so it is rejected. The same archive declaring 400 MiB rounds
                // to 0 GiB and passes whatever its ratio.
                double compressionRatio = (double)result.SizeToExtractBytes / zippedFile.Length;
                if (result.SizeToExtractGBytes > 0 && compressionRatio.CompareTo(SizeFactorLimit) >= 0)
                    throw new AlfaSevenZipException(aZipFileName + " possible 7z bomb");
            }
            catch (Exception ex)
            {
                // The bomb exception thrown inside the try is not an InvalidOperationException, so
                // it leaves through the plain rethrow unchanged.
                if (ex is InvalidOperationException)
                    throw new AlfaSevenZipException(aZipFileName + " modified possible 7z bomb");
                else
                    throw;
            }
            // With no target given, the archive's own path decides which drive is checked.
            targetDir = string.IsNullOrWhiteSpace(targetPath) ? zippedFile.FullName : Path.GetFullPath(targetPath);
            var extractPathDrive = new DriveInfo(Path.GetPathRoot(targetDir));
            // Example: 5 GiB free and 4.5 GiB to extract leaves 0.5 GiB, which is not above one
            // GiB, so extraction is refused.
            if ((long)extractPathDrive.AvailableFreeSpace - (long)sizeToExtractBytes <= GigaByte) // 1Gb free space
                throw new AlfaSevenZipException("Extracting of " + aZipFileName + " will use all the space on the drive.");
        }

        public static void CheckLimits(Stream aZipStream)
        {
            try
            {
                SevenZipCheckResult result = CalculateZipExtractSize(aZipStream);
                // Reads the stream's Length, so a non-seekable stream fails here; this overload
                // checks no disk space.
                double compressionRatio = (double)result.SizeToExtractBytes / aZipStream.Length;
                if (result.SizeToExtractGBytes > 0 && compressionRatio.CompareTo(SizeFactorLimit) >= 0)
                    throw new AlfaSevenZipException("Possible zip bomb");
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException)
                    throw new AlfaSevenZipException("Possible modified zip bomb");
                else
                    throw;
            }
        }
    }

    public struct SevenZipCheckResult
    {
        readonly ulong sizeInBytes;
        public SevenZipCheckResult(ulong bytes)
        {
            sizeInBytes = bytes;
        }
        public ulong SizeToExtractBytes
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
                // Rounds to the nearest whole GiB with Math.Round's default to-even rule: 1.6 GiB
                // gives 2, and exactly 0.5 GiB gives 0.
                return (Int32)Math.Round((double)sizeInBytes / SevenZipHelper.GigaByte, 0);
            }
        }
    }
}

// Stand-in for Aspose.Zip.SevenZip archive types (paid licence, not to use): no served package reads or writes 7z, so every use says so.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Zip.SevenZip
{
    public class SevenZipLZMACompressionSettings
    {
    }

    public class SevenZipAESEncryptionSettings
    {
        public SevenZipAESEncryptionSettings(string password)
        {
            Password = password;
        }

        public string Password { get; }
    }

    public class SevenZipEntrySettings
    {
        public SevenZipEntrySettings(SevenZipLZMACompressionSettings compressionSettings = null, SevenZipAESEncryptionSettings encryptionSettings = null)
        {
            CompressionSettings = compressionSettings;
            EncryptionSettings = encryptionSettings;
        }

        public SevenZipLZMACompressionSettings CompressionSettings { get; }

        public SevenZipAESEncryptionSettings EncryptionSettings { get; }
    }

    public class SevenZipArchiveEntry
    {
        private SevenZipArchiveEntry()
        {
        }

        public string Name { get; private set; }

        public ulong UncompressedSize { get; private set; }

        public event EventHandler<ProgressEventArgs> CompressionProgressed;

        public Stream Open(string password = null) => throw SevenZipArchive.NotAvailable();
    }

    public class SevenZipArchive : IDisposable
    {
        internal static NotSupportedException NotAvailable() =>
            new NotSupportedException("7z archives are not supported by the Aspose.Zip stand-in (no served package reads or writes them).");

        public SevenZipArchive(SevenZipEntrySettings newEntrySettings = null)
        {
        }

        public SevenZipArchive(Stream sourceStream) => throw NotAvailable();

        public IReadOnlyList<SevenZipArchiveEntry> Entries => throw NotAvailable();

        public SevenZipArchiveEntry CreateEntry(string name, Stream source, SevenZipEntrySettings newEntrySettings = null) => throw NotAvailable();

        public void Save(Stream outputStream) => throw NotAvailable();

        public void Dispose()
        {
        }
    }
}

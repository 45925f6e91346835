// Stand-in for Aspose.Zip.Archive (paid licence, not to use): reads and writes zip archives with System.IO.Compression; AES-encrypted entries are not supported and say so.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Aspose.Zip.Saving;

namespace Aspose.Zip
{
    public class Archive : IDisposable
    {
        private readonly List<ArchiveEntry> entries = new List<ArchiveEntry>();
        private readonly ZipArchive readArchive;
        private readonly ArchiveEntrySettings defaultSettings;

        public Archive(ArchiveEntrySettings newEntrySettings = null)
        {
            defaultSettings = newEntrySettings;
        }

        public Archive(Stream sourceStream, ArchiveLoadOptions loadOptions = null, ArchiveEntrySettings newEntrySettings = null)
        {
            defaultSettings = newEntrySettings;
            readArchive = new ZipArchive(sourceStream, ZipArchiveMode.Read, true);
            foreach (var e in readArchive.Entries)
            {
                // bit 0 of the general purpose flag marks an encrypted entry, which System.IO.Compression cannot read
                entries.Add(new ArchiveEntry(e));
            }
        }

        public Archive(string path, ArchiveLoadOptions loadOptions = null) : this(File.OpenRead(path), loadOptions)
        {
            ownsStream = true;
        }

        private readonly bool ownsStream;

        public IReadOnlyList<ArchiveEntry> Entries => entries;

        public ArchiveEntry CreateEntry(string name, Stream source, ArchiveEntrySettings newEntrySettings = null)
        {
            CheckNoPassword(newEntrySettings ?? defaultSettings);
            var entry = new ArchiveEntry(name, source);
            entries.Add(entry);
            return entry;
        }

        public ArchiveEntry CreateEntry(string name, string sourcePath, bool openImmediately = false, ArchiveEntrySettings newEntrySettings = null) =>
            CreateEntry(name, File.OpenRead(sourcePath), newEntrySettings);

        public void Save(Stream outputStream)
        {
            using (var zip = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
            {
                foreach (var e in entries.Where(e => e.Source != null))
                {
                    var name = e.Name.TrimStart('\\', '/').Replace('\\', '/');
                    var ze = zip.CreateEntry(name, CompressionLevel.Optimal);
                    ze.LastWriteTime = new DateTimeOffset(e.ModificationTime);
                    using (var s = ze.Open())
                    {
                        e.WriteTo(s);
                    }
                }
            }
        }

        public void Save(string path)
        {
            using (var fs = File.Create(path))
            {
                Save(fs);
            }
        }

        public void ExtractToDirectory(string destinationDirectory)
        {
            foreach (var e in entries.Where(e => !e.IsDirectory))
            {
                var target = Path.GetFullPath(Path.Combine(destinationDirectory, e.Name.TrimStart('\\', '/')));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                e.Extract(target);
            }
        }

        private static void CheckNoPassword(ArchiveEntrySettings settings)
        {
            if (!string.IsNullOrEmpty(settings?.EncryptionSettings?.Password))
            {
                throw new NotSupportedException("Password (AES) protected zip entries are not supported by the Aspose.Zip stand-in.");
            }
        }

        public void Dispose()
        {
            readArchive?.Dispose();
        }
    }
}

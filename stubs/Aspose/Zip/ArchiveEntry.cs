// Stand-in for Aspose.Zip.ArchiveEntry (paid licence, not to use): an entry read from or to be written to a zip archive; System.IO.Compression does the work.
using System;
using System.IO;
using System.IO.Compression;

namespace Aspose.Zip
{
    public class ArchiveEntry
    {
        private readonly ZipArchiveEntry readEntry;

        internal ArchiveEntry(ZipArchiveEntry entry)
        {
            readEntry = entry;
            Name = entry.FullName;
            ModificationTime = entry.LastWriteTime.DateTime;
        }

        internal ArchiveEntry(string name, Stream source)
        {
            Name = name;
            Source = source;
            ModificationTime = DateTime.Now;
        }

        internal Stream Source { get; }

        public string Name { get; }

        public bool IsDirectory => Name.EndsWith("/") || Name.EndsWith("\\");

        public DateTime ModificationTime { get; set; }

        public ulong UncompressedSize => readEntry != null ? (ulong)readEntry.Length : (ulong)(Source?.CanSeek == true ? Source.Length : 0);

        public ulong CompressedSize => readEntry != null ? (ulong)readEntry.CompressedLength : 0;

        public event EventHandler<ProgressEventArgs> CompressionProgressed;

        public event EventHandler<ProgressEventArgs> ExtractionProgressed;

        public Stream Open()
        {
            if (readEntry == null)
            {
                throw new InvalidOperationException("The entry is not read from an archive.");
            }
            return readEntry.Open();
        }

        public void Extract(Stream destination)
        {
            using (var s = Open())
            {
                Copy(s, destination, ExtractionProgressed);
            }
        }

        public void Extract(string path)
        {
            using (var fs = File.Create(path))
            {
                Extract(fs);
            }
        }

        internal void WriteTo(Stream destination) => Copy(Source, destination, CompressionProgressed);

        private void Copy(Stream from, Stream to, EventHandler<ProgressEventArgs> progress)
        {
            var buffer = new byte[81920];
            ulong total = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                total += (ulong)read;
                progress?.Invoke(this, new ProgressEventArgs(total));
            }
        }
    }
}

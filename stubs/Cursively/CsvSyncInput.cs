// Stand-in for Cursively's CsvSyncInput (not served by NuGet): only the members this product calls.
using System.IO;

namespace Cursively
{
    /// <summary>
    /// Entry points for reading CSV input synchronously and handing it to a visitor.
    /// </summary>
    public static class CsvSyncInput
    {
        public static CsvSyncStreamInput ForStream(Stream csvStream)
        {
            return new CsvSyncStreamInput(csvStream, null);
        }

        /// <summary>
        /// Reads the file at the given path. The file is read in chunks through a FileStream
        /// rather than mapped into memory, which gives the visitor the same bytes.
        /// </summary>
        public static CsvSyncStreamInput ForMemoryMappedFile(string path)
        {
            return new CsvSyncStreamInput(null, path);
        }
    }
}

// Stand-in for Cursively's synchronous input types (not served by NuGet): only the members this
// product calls; the CSV tokenizing is done by CsvTokenizer in this project.
using System;
using System.IO;

namespace Cursively
{
    /// <summary>
    /// CSV input from a stream or a file, with the delimiter to split fields on.
    /// </summary>
    public sealed class CsvSyncStreamInput
    {
        private const int ChunkSize = 81920;

        private readonly Stream stream;
        private readonly string path;
        private readonly byte delimiter;

        internal CsvSyncStreamInput(Stream stream, string path, byte delimiter = (byte)',')
        {
            this.stream = stream;
            this.path = path;
            this.delimiter = delimiter;
        }

        public CsvSyncStreamInput WithDelimiter(byte delimiter)
        {
            if (delimiter == (byte)'"' || delimiter == (byte)'\r' || delimiter == (byte)'\n')
            {
                throw new ArgumentException("The delimiter cannot be a quote or a line break.", nameof(delimiter));
            }

            return new CsvSyncStreamInput(stream, path, delimiter);
        }

        /// <summary>
        /// Reads the whole input and sends its fields and records to the visitor. A leading UTF-8
        /// byte order mark is skipped.
        /// </summary>
        public void Process(CsvReaderVisitorBase visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            if (path != null)
            {
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize))
                {
                    Process(fileStream, visitor);
                }
            }
            else
            {
                Process(stream, visitor);
            }
        }

        private void Process(Stream input, CsvReaderVisitorBase visitor)
        {
            var tokenizer = new CsvTokenizer(delimiter);
            byte[] buffer = new byte[ChunkSize];
            bool first = true;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                int start = 0;
                if (first)
                {
                    // The BOM check needs the first three bytes together; a short first read is
                    // topped up before checking.
                    while (read < 3)
                    {
                        int more = input.Read(buffer, read, buffer.Length - read);
                        if (more <= 0)
                        {
                            break;
                        }
                        read += more;
                    }

                    if (read >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
                    {
                        start = 3;
                    }
                    first = false;
                }

                tokenizer.ProcessNextChunk(new ReadOnlySpan<byte>(buffer, start, read - start), visitor);
            }

            tokenizer.ProcessEndOfStream(visitor);
        }
    }
}

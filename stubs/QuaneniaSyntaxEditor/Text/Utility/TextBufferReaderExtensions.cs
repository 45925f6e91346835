// Stand-in for the Quanenia framework's text-buffer-reader extension methods (not served by NuGet).
using System.IO;

namespace QuaneniaSoftware.Text.Utility
{
    public static class TextBufferReaderExtensions
    {
        /// <summary>Returns a TextReader over the text from the reader's offset to the end.</summary>
        public static TextReader AsTextReader(this ITextBufferReader reader)
        {
            if (reader == null)
            {
                return null;
            }
            return new StringReader(reader.Snapshot.Text.Substring(reader.Offset));
        }
    }
}

// Stand-in for the syntax-editor framework's snapshot reader options: only the members the project calls.
namespace QuaneniaSoftware.Text
{
    internal sealed class TextSnapshotReaderOptions : ITextSnapshotReaderOptions
    {
        public TextScanDirection PrimaryScanDirection { get; set; }

        public int InitialTokenLoadBufferLength { get; set; }

        public int DefaultTokenLoadBufferLength { get; set; }
    }
}

// Stand-in for the syntax-editor framework's ITextSnapshotReaderOptions: only the members the project calls.
// How a snapshot reader loads its tokens. The stand-in's reader lexes the whole snapshot when it is
// made, so the options are kept for the caller to read back and change no token the reader returns.
namespace QuaneniaSoftware.Text
{
    public interface ITextSnapshotReaderOptions
    {
        TextScanDirection PrimaryScanDirection { get; set; }

        int InitialTokenLoadBufferLength { get; set; }

        int DefaultTokenLoadBufferLength { get; set; }
    }
}

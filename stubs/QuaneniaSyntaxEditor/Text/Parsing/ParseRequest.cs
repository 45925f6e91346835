// Stand-in for the Quanenia framework's ParseRequest (not served by NuGet): asks for the whole snapshot
// to be parsed; the reader starts at offset 0.
namespace QuaneniaSoftware.Text.Parsing
{
    public class ParseRequest : IParseRequest
    {
        private readonly ISyntaxLanguage language;
        private readonly ITextSnapshot snapshot;

        public ParseRequest(ISyntaxLanguage language, ITextSnapshot snapshot)
        {
            this.language = language;
            this.snapshot = snapshot;
        }

        public ISyntaxLanguage Language
        {
            get { return this.language; }
        }

        public ITextSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        /// <summary>A new reader at offset 0 on each call, so callers never share a position.</summary>
        public ITextBufferReader TextBufferReader
        {
            get { return this.snapshot != null ? this.snapshot.GetMergedBufferReader() : null; }
        }
    }
}

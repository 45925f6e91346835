// Stand-in for Cursively's CsvReaderVisitorBase (not served by NuGet): only the members this product calls.
using System;

namespace Cursively
{
    /// <summary>
    /// Receives the fields and record ends of CSV input, in order. A field may arrive in several
    /// partial pieces followed by its final piece.
    /// </summary>
    public abstract class CsvReaderVisitorBase
    {
        public abstract void VisitPartialFieldContents(ReadOnlySpan<byte> chunk);

        public abstract void VisitEndOfField(ReadOnlySpan<byte> chunk);

        public abstract void VisitEndOfRecord();
    }
}

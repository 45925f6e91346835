// Stand-in for the Quanenia framework's ITextPositionRangeCollection (not served by NuGet): a list of
// position ranges (the ranges of a multi-range selection).
using System.Collections.Generic;

namespace QuaneniaSoftware.Text
{
    public interface ITextPositionRangeCollection : IList<TextPositionRange>
    {
    }
}

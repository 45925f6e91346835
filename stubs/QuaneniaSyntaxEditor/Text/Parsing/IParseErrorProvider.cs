// Stand-in for the Quanenia framework's IParseErrorProvider (not served by NuGet): parse data that
// carries errors.
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Parsing
{
    public interface IParseErrorProvider
    {
        IEnumerable<IParseError> Errors { get; }
    }
}

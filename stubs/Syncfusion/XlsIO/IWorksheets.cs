// Stand-in for Syncfusion XlsIO's IWorksheets (not served by NuGet): the worksheets of a workbook by 0-based index or name.
using System.Collections.Generic;

namespace Syncfusion.XlsIO
{
    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }

        IWorksheet this[int index] { get; }

        IWorksheet this[string name] { get; }
    }
}

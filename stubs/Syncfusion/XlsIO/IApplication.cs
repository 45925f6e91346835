// Stand-in for Syncfusion XlsIO's IApplication (not served by NuGet): only the members this
// product calls; Worksheets, ActiveSheet and Save act on the active workbook.
namespace Syncfusion.XlsIO
{
    public interface IApplication
    {
        IWorkbooks Workbooks { get; }

        IWorkbook ActiveWorkbook { get; }

        IWorksheets Worksheets { get; }

        IWorksheet ActiveSheet { get; }

        void Save(string fileName);
    }
}

// Stand-in for Syncfusion XlsIO's IWorkbook (not served by NuGet): only the members this product calls.
namespace Syncfusion.XlsIO
{
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }

        IWorksheet ActiveSheet { get; }

        bool ReadOnly { get; }

        void SaveAs(string fileName);

        void Close();
    }
}

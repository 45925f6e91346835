// Stand-in for Syncfusion XlsIO's IWorkbooks (not served by NuGet): only the members this product calls.
namespace Syncfusion.XlsIO
{
    public interface IWorkbooks
    {
        int Count { get; }

        IWorkbook Create(int sheetCount);

        IWorkbook Open(string fileName);

        IWorkbook OpenReadOnly(string fileName);
    }
}

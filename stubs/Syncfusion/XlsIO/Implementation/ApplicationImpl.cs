// Stand-in for Syncfusion XlsIO's ApplicationImpl (not served by NuGet): the application object
// behind ExcelEngine.Excel.
using System;

namespace Syncfusion.XlsIO.Implementation
{
    public class ApplicationImpl : IApplication
    {
        private readonly WorkbooksCollection workbooks;

        internal ApplicationImpl()
        {
            workbooks = new WorkbooksCollection();
        }

        public IWorkbooks Workbooks => workbooks;

        public IWorkbook ActiveWorkbook => workbooks.Active;

        public IWorksheets Worksheets => RequireWorkbook().Worksheets;

        public IWorksheet ActiveSheet => workbooks.Active?.ActiveSheet;

        public void Save(string fileName)
        {
            RequireWorkbook().SaveAs(fileName);
        }

        internal void Close()
        {
            workbooks.CloseAll();
        }

        private IWorkbook RequireWorkbook()
        {
            return workbooks.Active ?? throw new InvalidOperationException("No workbook is open: create or open one through Workbooks first.");
        }
    }
}

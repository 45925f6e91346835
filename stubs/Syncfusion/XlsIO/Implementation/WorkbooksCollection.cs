// Stand-in for Syncfusion XlsIO's WorkbooksCollection (not served by NuGet): creates and opens
// workbooks; the last one created or opened is the active one.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    public class WorkbooksCollection : IWorkbooks
    {
        private readonly List<WorkbookImpl> items = new List<WorkbookImpl>();

        internal WorkbookImpl Active { get; private set; }

        public int Count => items.Count;

        public IWorkbook Create(int sheetCount)
        {
            var wb = new XLWorkbook();
            for (int i = 1; i <= sheetCount; i++)
            {
                wb.AddWorksheet("Sheet" + i);
            }
            return Add(new WorkbookImpl(wb, false));
        }

        public IWorkbook Open(string fileName)
        {
            return Add(new WorkbookImpl(new XLWorkbook(fileName), false));
        }

        public IWorkbook OpenReadOnly(string fileName)
        {
            return Add(new WorkbookImpl(new XLWorkbook(fileName), true));
        }

        internal void CloseAll()
        {
            foreach (WorkbookImpl wb in items)
            {
                wb.Close();
            }
            items.Clear();
            Active = null;
        }

        private WorkbookImpl Add(WorkbookImpl wb)
        {
            items.Add(wb);
            Active = wb;
            return wb;
        }
    }
}

// Stand-in for Syncfusion XlsIO's WorkbookImpl (not served by NuGet): a workbook held by ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    public class WorkbookImpl : IWorkbook, IWorksheets
    {
        private readonly XLWorkbook workbook;

        internal WorkbookImpl(XLWorkbook workbook, bool readOnly)
        {
            this.workbook = workbook;
            ReadOnly = readOnly;
        }

        public bool ReadOnly { get; }

        public IWorksheets Worksheets => this;

        /// <summary>The sheet marked active in the file, else the first sheet; null when there is none.</summary>
        public IWorksheet ActiveSheet
        {
            get
            {
                IXLWorksheet ws = workbook.Worksheets.FirstOrDefault(w => w.TabActive) ?? workbook.Worksheets.FirstOrDefault();
                // Each read, here and in the indexers and enumerator, makes a new WorksheetImpl,
                // so two reads of one sheet give different objects, unlike XlsIO, which keeps one
                // object per sheet.
                return ws == null ? null : new WorksheetImpl(ws);
            }
        }

        int IWorksheets.Count => workbook.Worksheets.Count;

        IWorksheet IWorksheets.this[int index] => new WorksheetImpl(workbook.Worksheet(index + 1));

        IWorksheet IWorksheets.this[string name] => workbook.Worksheets.TryGetWorksheet(name, out IXLWorksheet ws) ? new WorksheetImpl(ws) : null;

        public void SaveAs(string fileName)
        {
            if (ReadOnly)
            {
                throw new InvalidOperationException("The workbook was opened read-only.");
            }
            workbook.SaveAs(fileName);
        }

        public void Close()
        {
            workbook.Dispose();
        }

        IEnumerator<IWorksheet> IEnumerable<IWorksheet>.GetEnumerator()
        {
            return workbook.Worksheets.Select(w => (IWorksheet)new WorksheetImpl(w)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IWorksheet>)this).GetEnumerator();
        }
    }
}

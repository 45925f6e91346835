// Stand-in for Aspose.Cells.Workbook (paid licence, not to use): opens a workbook with ClosedXML and saves it as xlsx or its first sheet as CSV.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        private readonly XLWorkbook book;

        public Workbook()
        {
            book = new XLWorkbook();
        }

        public Workbook(string fileName)
        {
            book = new XLWorkbook(fileName);
        }

        public Workbook(Stream stream)
        {
            book = new XLWorkbook(stream);
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Xlsx)
            {
                book.SaveAs(fileName);
                return;
            }
            File.WriteAllText(fileName, ToCsv(), new UTF8Encoding(false));
        }

        /// <summary>The first sheet's used range as comma separated lines, fields quoted where needed.</summary>
        private string ToCsv()
        {
            var sb = new StringBuilder();
            var sheet = book.Worksheets.FirstOrDefault();
            var range = sheet?.RangeUsed();
            if (range == null)
            {
                return string.Empty;
            }
            foreach (var row in range.Rows())
            {
                sb.Append(string.Join(",", row.Cells().Select(c => Quote(c.GetFormattedString()))));
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        public void Dispose()
        {
            book.Dispose();
        }
    }
}

using System.IO;
using AlfaCore;
using AlfaDesign;
using FlexCel.XlsAdapter;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045: the class documentation sheet (a "Name" column, then one column per culture) is read
    /// into the class texts through PrideRen's data set reader.
    /// </summary>
    public class ClassDocImportTests
    {
        [Fact]
        public void EachCultureColumnGivesTheClassItsTextEvenAfterAnEmptyHeaderCell()
        {
            string file = Path.Combine(Path.GetTempPath(), "classdocs_" + System.Guid.NewGuid().ToString("N") + ".xlsx");
            XlsFile xls = new XlsFile(true);
            xls.NewFile(1);
            xls.SetCellValue(1, 1, "Name");
            // column 2 has no header: the culture column after it must keep its own values
            xls.SetCellValue(1, 3, "de-DE");
            xls.SetCellValue(2, 1, "ORDER");
            xls.SetCellValue(2, 2, "stray");
            xls.SetCellValue(2, 3, "Auftrag");
            xls.Save(file);
            try
            {
                MMDocManager docs = new MMDocManager(new AlfaModelSource(true));
                docs.ImportFromExcel(file);

                Assert.Equal("Auftrag", docs.GetClassDoc("ORDER", 1031));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

using System;
using System.IO;
using AlfaCore;
using ClosedXML.Excel;
using PrideRen.Excel;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaExcelExportSyncfusionTests
{
    /// <summary>
    /// A date column exported through the Syncfusion exporter is stored as a date value; it was
    /// turned into a culture string, failed the numeric parse and was stored as plain text.
    /// </summary>
    [Fact]
    public void DateColumnIsExportedAsADateValue()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("CHANGED", AlfaValueType.DateTime);
        ds.AddEmptyRow();
        DateTime changed = new DateTime(2024, 3, 15, 10, 30, 0);
        ds.PutValue(0, "CHANGED", changed);
        string fileName = Path.Combine(Path.GetTempPath(), "h3_" + Guid.NewGuid().ToString("N") + ".xlsx");
        try
        {
            Assert.True(new AlfaExcelExportSyncfusion().Export(fileName, ds, false));

            using XLWorkbook book = new XLWorkbook(fileName);
            IXLCell cell = book.Worksheet(1).Cell(2, 1);
            Assert.Equal(XLDataType.DateTime, cell.DataType);
            Assert.Equal(changed, cell.GetDateTime());
        }
        finally
        {
            File.Delete(fileName);
        }
    }
}

/*
 * Writes a one-sheet workbook into a temporary folder of its own. Row 1 holds the headers Name and
 * Description, and row 2 holds "First" with its Description cell left empty. Each test reads this
 * workbook with a new AlfaExcelImport. xUnit creates a new instance for every test, so each test
 * gets its own folder, and Dispose deletes it.
 */
using System;
using System.IO;
using FlexCel.XlsAdapter;
using PrideRen.Excel;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: reading a workbook again with the same importer starts from a fresh data set, and an
/// empty cell reads as an empty string.
/// </summary>
public class AlfaExcelImportTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "xlsimport_" + Path.GetRandomFileName());
    private readonly string file;

    public AlfaExcelImportTests()
    {
        Directory.CreateDirectory(dir);
        file = Path.Combine(dir, "book.xlsx");
        XlsFile xls = new XlsFile(false);
        xls.NewFile(1);
        xls.SetCellValue(1, 1, "Name");
        xls.SetCellValue(1, 2, "Description");
        xls.SetCellValue(2, 1, "First");
        xls.Save(file);
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ReadingTheSameFileTwiceGivesEachColumnAndRowOnce()
    {
        AlfaExcelImport import = new AlfaExcelImport();
        import.ReadDataSet(file);

        // This is a second read on the same importer. The counts of 2 columns and 1 row show that
        // the columns and the row from the first read were not kept.
        var ds = import.ReadDataSet(file);

        Assert.Equal(2, ds.Columns.Count);
        Assert.Equal(1, ds.Count);
    }

    [Fact]
    public void AnEmptyCellReadsAsAnEmptyString()
    {
        AlfaExcelImport import = new AlfaExcelImport();
        import.ReadDataSet(file);

        // Cell (2, 2) is the Description of the data row, the one cell the constructor never sets.
        Assert.Equal("", import.GetValueAsString(2, 2));
    }
}

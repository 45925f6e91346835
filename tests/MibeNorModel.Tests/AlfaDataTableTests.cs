using AlfaCore;
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaDataTableTests
{
    /// <summary>
    /// Without row fields, a data field's cell info moves to the pivot row and leaves the source
    /// row; the cell info of the source column the data field's new pivot index points to stays.
    /// </summary>
    [Fact]
    public void SimplePivotMovesTheDataFieldsOwnCellInfo()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);
        ds.AddColumn("COST", AlfaValueType.String);
        AlfaDataSetRow row = ds.AddEmptyRow();
        row[0].Set("Server");
        row[1].Set("100");
        AlfaDataSetCellInfo nameInfo = row.CreateCellInfo(0);
        AlfaDataSetCellInfo costInfo = row.CreateCellInfo(1);

        DataTableDef def = new DataTableDef();
        def.DataFields.Add(new DTField("COST", DTFieldType.Data) { DSColIndex = 1 });
        AlfaDataTable table = new AlfaDataTable(def) { DataSet = ds };

        table.BuildTable();

        Assert.Same(costInfo, table.DsPivot[0].GetCellInfo(0));
        Assert.Same(nameInfo, row.GetCellInfo(0));
        Assert.Null(row.GetCellInfo(1));
    }
}

using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaDataSetUniqueColumnTests
{
    /// <summary>
    /// When a name and its first numbered variant are taken, the next number is tried on the
    /// name itself, so "NAME" then gives "NAME2", not "NAME12".
    /// </summary>
    [Fact]
    public void AddUniqueColumnTriesTheNextNumberOnTheName()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);
        ds.AddColumn("NAME1", AlfaValueType.String);

        Assert.Equal("NAME2", ds.AddUniqueColumn("NAME", AlfaValueType.String));
        Assert.NotEqual(-1, ds.GetColIndex("NAME2"));
    }
}

using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaDataSetTests
{
    /// <summary>
    /// Searching a data set by tag skips rows without a tag instead of stopping at them.
    /// </summary>
    [Fact]
    public void FindByTagFindsARowAfterAnUntaggedRow()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);
        ds.AddEmptyRow();
        ds.AddEmptyRow();
        ds[1].Tag = "second";

        Assert.Same(ds[1], ds.FindByTag("second"));
    }

    /// <summary>
    /// Applying settings with one saved selected row clears the selection of the rows after it.
    /// </summary>
    [Fact]
    public void ApplyingOneSavedSelectionClearsTheLaterRows()
    {
        AlfaDataSet ds = new AlfaDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);
        ds.AddEmptyRow().Reference = new AlfaReference(57, 1);
        ds.AddEmptyRow().Reference = new AlfaReference(57, 2);
        ds.TreeInfoType = DSTreeInfoType.RowReference;
        ds[1].IsSelected = true;
        AlfaDataSetSettings settings = new AlfaDataSetSettings();
        settings.SelIndexes.Add(0);
        settings.Selection.Add(new AlfaReference(57, 1));

        ds.ApplySettings(settings);

        Assert.True(ds[0].IsSelected);
        Assert.False(ds[1].IsSelected);
    }

    /// <summary>
    /// A row colour rule run before any row is loaded is kept for the rows added later.
    /// </summary>
    [Fact]
    public void RowColorRuleIsKeptWithoutMatchingRows()
    {
        RuleDataSet ds = new RuleDataSet();
        ds.AddColumn("NAME", AlfaValueType.String);

        ds.RunRowColorRule("ROWCOLORASSIGNMENT(NAME, EqualTo, \"x\", #FF0000, #FFFFFF);");

        Assert.Single(ds.RowFilters);
    }

    private class RuleDataSet : AlfaDataSet
    {
        public void RunRowColorRule(string anInstr) => ExecuteRowColorRule(new AlfaDataSetInstruction(anInstr));
    }
}

using System;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

public class EnumMemberReadBackTests
{
    /// <summary>
    /// The model source writes a date-time property's value into the data set buffer under its
    /// type (DateTime, with its ticks); the buffer's reader named that tag VtDateTime, a member
    /// of its own, and read no payload for DateTime, so the value and every column after it
    /// were lost.
    /// </summary>
    [Fact]
    public void DataSetBufferReadsBackADateTimeValueAndTheColumnsAfterIt()
    {
        DateTime changed = new DateTime(2024, 5, 17, 13, 45, 10);
        AlfaDataSetBuffer buf = new AlfaDataSetBuffer();
        buf.AddColumn("CHANGED", AlfaValueType.DateTime);
        buf.AddColumn("NAME", AlfaValueType.String);
        buf.RowCount = 1;
        buf.WriteDataSetHeader();
        buf.WriteRowHeader("10-1", 0);
        buf.WriteRowValue(AlfaValueType.DateTime, changed);
        buf.WriteRowValue(AlfaValueType.String, "Main");
        buf.WriteRowSterotype(0);
        buf.WriteRowDataQuality("", 0);

        AlfaDataSet ds = buf.ReadDataSet();

        Assert.Equal(changed, ((AlfaDateTimeValue)ds.Rows[0].Values[0]).Datum);
        Assert.Equal("Main", ds.Rows[0].Values[1].ToString());
    }

    /// <summary>
    /// A view definition is a graphic view (the type a new one has) and the designers list it in
    /// a workspace under a graphic-view entry; the view manager filed only views typed View and
    /// resolved only entries typed View, so such a view was stored nowhere and never listed.
    /// </summary>
    [Fact]
    public void ViewManagerListsAGraphicViewUnderItsGraphicViewEntry()
    {
        AlfaViewManager vm = new AlfaViewManager();
        AlfaViewDef view = new AlfaViewDef() { Name = "Portfolio" };
        vm.AddDynamicObject(view);

        Assert.Same(view, vm.GetObjectViewEntryView(new AlfaViewEntry("Portfolio", AlfaViewEntry.Types.GraphicView)));
    }
}

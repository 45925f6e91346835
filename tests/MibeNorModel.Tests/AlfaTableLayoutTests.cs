using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a child of a collapsed group that finds no free cell (RowIndex -1) no longer stops the
/// layout partway; the panel still gets its height.
/// </summary>
public class AlfaTableLayoutTests
{
    [Fact]
    public void ChildOfCollapsedGroupWithoutCellStillLetsLayoutFinish()
    {
        AlfaControl header = new AlfaControl
        {
            ControlDef = new AlfaControlDef { Collapsable = true, Height = 30 },
            RowIndex = 0,
            ColIndex = 0,
            IsExpanded = false
        };
        AlfaControl child = new AlfaControl { ControlDef = new AlfaControlDef(), RowIndex = 1, ColIndex = 0 };
        AlfaControl panel = new AlfaControl
        {
            ControlDef = new AlfaControlDef { TableLayout = "1x1" },
            Width = 214,
            Height = 999
        };
        panel.Controls.Add(header);
        panel.Controls.Add(child);

        new AlfaTableLayout(panel).Init();

        Assert.Equal(-1, child.RowIndex);
        Assert.Equal(30, panel.Height);
    }
}

/*
 * Places a control in the centre cell of a 3x3 grid. It then places a control spanning two rows
 * and two columns from the top-left corner, both at a given position and by free search. Each
 * time, the test checks that the centre keeps its control and that the spanning control shrinks to
 * one row.
 */
using PrideRen;
using QuanoLix;
using Xunit;

namespace MibeNorModel.Tests;

/// <summary>
/// 058: a control spanning two rows and two columns stops above a cell that an earlier control
/// holds off its first row and column, instead of taking that cell over.
/// </summary>
public class AlfaTableLayoutBaseTests
{
    private sealed class Grid : AlfaTableLayoutBase
    {
        public Grid() : base("3x3")
        {
        }

        /// <summary>
        /// Creates one empty AlfaTableCell for each column and row, so GetCell and placement find a
        /// cell at every index of the grid.
        /// </summary>
        public override void Init()
        {
            cells = new AlfaTableCell[size.Width, size.Height];
            for (int c = 0; c < size.Width; c++)
                for (int r = 0; r < size.Height; r++)
                    cells[c, r] = new AlfaTableCell();
        }
    }

    private static Grid GridWithControlAtCenter(out AlfaControlDef held)
    {
        Grid grid = new Grid();
        grid.Init();
        // Row 1, column 1 is the centre cell, which lies inside the 2x2 span that starts at row 0,
        // column 0.
        held = new AlfaControlDef { RowIndex = 1, ColIndex = 1 };
        Assert.True(grid.PlaceControl(held));
        return grid;
    }

    [Fact]
    public void PlaceControlKeepsAnEarlierControlInsideTheSpan()
    {
        Grid grid = GridWithControlAtCenter(out AlfaControlDef held);
        AlfaControlDef big = new AlfaControlDef { RowIndex = 0, ColIndex = 0, RowSpan = 2, ColSpan = 2 };

        Assert.True(grid.PlaceControl(big));

        Assert.Same(held, grid.GetCell(1, 1).Item);
        Assert.Equal(1, big.RowSpan);
    }

    [Fact]
    public void PlaceControlFreeKeepsAnEarlierControlInsideTheSpan()
    {
        Grid grid = GridWithControlAtCenter(out AlfaControlDef held);
        AlfaControlDef big = new AlfaControlDef { RowSpan = 2, ColSpan = 2 };

        Assert.True(grid.PlaceControlFree(big));

        Assert.Equal(0, big.RowIndex);
        Assert.Same(held, grid.GetCell(1, 1).Item);
        Assert.Equal(1, big.RowSpan);
    }
}

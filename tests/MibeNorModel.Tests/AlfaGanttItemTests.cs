using System;
using QuanoLix;
using PrideRen;
using Xunit;

namespace MibeNorModel.Tests;

public class AlfaGanttItemTests
{
    /// <summary>
    /// An item built with dates whose end is then set to the minimum date shows its end as
    /// undefined in the hint.
    /// </summary>
    [Fact]
    public void HintShowsAnEndAtTheMinimumDateAsUndefined()
    {
        AlfaGanttItem item = new AlfaGanttItem(AlfaGuiScheme.CurrentScheme, new DateTime(2024, 1, 1), new DateTime(2024, 6, 1));
        item.End = DateTime.MinValue;

        Assert.EndsWith(" - ...", item.Hint);
    }
}

using System.Drawing;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The bounds of a grid report's items cover their rectangles and those of their sub-items.
    /// </summary>
    public class GridReportItemArrayTests
    {
        [Fact]
        public void AnItemWithoutSubItemsAwayFromTheOriginIsBoundedByItsOwnRectangle()
        {
            GridReportItemBase root = new GridReportItemBase(null);
            GridReportItem item = new GridReportItem(root, null) { OrgRectangle = new RectangleF(100, 50, 40, 15) };
            GridReportItemArray items = new GridReportItemArray();
            items.Add(item);

            Assert.Equal(new RectangleF(100, 50, 40, 15), items.GetBounds());
        }
    }
}

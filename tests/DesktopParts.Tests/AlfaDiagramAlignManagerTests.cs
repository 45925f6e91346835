using AlfaDesign;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045: equal horizontal spacing shares the free space of the selection's bounds out over the
    /// gaps between the shapes, so the last shape keeps its right edge.
    /// </summary>
    public class AlfaDiagramAlignManagerTests
    {
        [Fact]
        public void SpaceEqualHorizontalKeepsTheRightEdgeAndEqualGaps()
        {
            AlfaDiagram diagram = new AlfaDiagram();
            AlfaDiagramObject first = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(0, 10, 50, 20));
            AlfaDiagramObject second = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(100, 10, 50, 20));
            AlfaDiagramObject third = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(250, 10, 50, 20));
            AlfaDiagramObjectArray selected = new AlfaDiagramObjectArray { first, second, third };
            double right = third.OccupiedRectangle().Right;

            AlfaDiagramAlignManager manager = new AlfaDiagramAlignManager(diagram);
            manager.Options.HorAlign = AlfaPositionAlignment.SpaceEqual;
            manager.Align(selected, new AlfaDRectArray());

            Assert.Equal(right, third.OccupiedRectangle().Right, 1.0);
            double gap1 = second.OccupiedRectangle().Left - first.OccupiedRectangle().Right;
            double gap2 = third.OccupiedRectangle().Left - second.OccupiedRectangle().Right;
            Assert.Equal(gap1, gap2, 1.0);
        }
    }
}

using AlfaDesign;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045: the diagram control's Format/Align command (AlfaDiagramAlignManager on the selected
    /// objects) moves the shapes to the common edge and hands back the areas to redraw.
    /// </summary>
    public class DiagramAlignTests
    {
        [Fact]
        public void AlignLeftMovesEveryShapeToTheLeftmostEdge()
        {
            AlfaDiagram diagram = new AlfaDiagram();
            AlfaDiagramObject first = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(10, 10, 30, 20));
            AlfaDiagramObject second = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(55, 60, 30, 20));
            AlfaDiagramObjectArray selected = new AlfaDiagramObjectArray { first, second };

            AlfaDiagramAlignManager manager = new AlfaDiagramAlignManager(diagram);
            manager.Options.HorAlign = AlfaPositionAlignment.Left;
            AlfaDRectArray updateRects = new AlfaDRectArray();
            manager.Align(selected, updateRects);

            Assert.Equal(first.OccupiedRectangle().Left, second.OccupiedRectangle().Left, 6);
            Assert.Equal(60, second.OccupiedRectangle().Top, 6);
            Assert.NotEmpty(updateRects);
        }
    }
}

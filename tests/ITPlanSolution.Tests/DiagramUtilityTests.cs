using AlfaCore;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The occupied rectangle of a diagram is the union of its objects' rectangles
    /// (DiagramUtility.GetDiagramOccupiedRectangle), which MoveItems uses to shift the content
    /// onto the initial point.
    /// </summary>
    public class DiagramUtilityTests
    {
        [Fact]
        public void MoveItemsShiftsContentAwayFromTheOriginOntoTheInitialPoint()
        {
            AlfaDiagram diagram = new AlfaDiagram();
            AlfaDiagramRectObj item = new AlfaDiagramRectObj();
            item.Box = new AlfaDRect(new AlfaDPoint(40, 30), new AlfaDSize(20, 10));
            diagram.Objects.Add(item);

            Assert.Equal(new AlfaDRect(new AlfaDPoint(40, 30), new AlfaDSize(20, 10)), DiagramUtility.GetDiagramOccupiedRectangle(diagram));

            DiagramUtility.MoveItems(diagram);

            Assert.Equal(new AlfaDPoint(2, 2), item.Box.TopLeft);
        }
    }
}

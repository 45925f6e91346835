/*
 * Drives a diagram object through the steps a control's mouse move would take, inside an undo
 * group, then checks the new position, the EndMove event, the undo and a ValidatingMove veto. A
 * second test writes a diagram manager to a temporary XML file, reads it into a new manager, and
 * compares and merges the two.
 */
using System.IO;
using AlfaCore;
using QuanoLix;
using Xunit;

namespace DesktopParts.Tests
{
    /// <summary>
    /// 045's diagram control and diagram tool tree, as far as they run without a window: moving
    /// one item (validate, end the move as an undoable step, the diagram's events) and the tool
    /// tree's export of the diagram model to a file, read back and merged.
    /// </summary>
    public class DiagramControlEditingTests
    {
        [Fact]
        public void MovingOneItemIsValidatedByTheDiagramAndCanBeUndone()
        {
            AlfaDiagram diagram = new AlfaDiagram();
            AlfaDiagramObject node = diagram.CreateObject(AlfaDiagramEllipse.Name, new AlfaDRect(10, 10, 30, 20));
            AlfaDiagramObject moved = null;
            // Captures the item that the diagram's EndMove event reports, so the test can check
            // that the event came from this node.
            diagram.EndMove += (s, e) => moved = e.Item;
            // Activated before the move so that the steps inside the group are recorded for Undo.
            diagram.UndoManager.Activate();

            // As the control's left-button-up for MoveOneItem.
            AlfaDSize offset = new AlfaDSize(5, 7);
            // Start, move, validate and end, in this order; only EndMove sits inside the group, so
            // it becomes one undoable step.
            node.StartMove(StandardDiagramObjectActions.MoveOneItem);
            node.Move(ref offset);
            Assert.True(node.ValidateMove(ref offset));
            diagram.UndoManager.StartGroup();
            node.EndMove(ref offset);
            diagram.UndoManager.CloseGroup();

            // The rectangle started at (10, 10) and the offset is (5, 7), so it ends at (15, 17).
            Assert.Equal(15, node.OccupiedRectangle().Left, 6);
            Assert.Equal(17, node.OccupiedRectangle().Top, 6);
            Assert.Same(node, moved);
            Assert.True(diagram.UndoManager.Undo());
            Assert.Equal(10, node.OccupiedRectangle().Left, 6);

            // Any handler that clears OK vetoes the move, so the same offset that passed above now
            // fails validation.
            diagram.ValidatingMove += (s, e) => e.OK = false;
            Assert.False(node.ValidateMove(ref offset));
        }

        [Fact]
        public void TheExportedDiagramModelIsReadBackAndItsOverwritesAreListed()
        {
            AlfaDiagramManager dm = new AlfaDiagramManager(new AlfaModelSource(true));
            AlfaDiagramGroup group = new AlfaDiagramGroup("Processes", dm);
            AlfaDiagram diagram = new AlfaDiagram();
            diagram.Name = "Processes";
            diagram.ItemName = "Order";
            group.Diagrams.Add(diagram);
            dm.Groups.Add(group);
            // A unique temporary name keeps runs apart; the file is deleted in the finally block.
            string file = Path.Combine(Path.GetTempPath(), "d045_diagram_model_" + System.Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                dm.WriteXml(file);
                AlfaDiagramManager read = new AlfaDiagramManager(dm);
                read.ReadXml(file);

                Assert.Single(read.Groups);
                Assert.Equal("Order", read.Groups[0].Diagrams[0].ItemName);
                string text = "";
                // CompareContent appends the differing items to text, named by group and diagram
                // item, as "Processes.Order".
                Assert.True(dm.CompareContent(read, ref text));
                Assert.Contains("Processes.Order", text);
                // Merging the read copy into dm must not add a second diagram to the group.
                Assert.True(dm.MergeContent(read));
                Assert.Single(dm.Groups[0].Diagrams);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

/*
 * Builds a diagram with two nodes joined by a link, and hands the helper a moved copy of that
 * link, as the browser would send it, with its end pulled off the target node. The test then
 * checks that the end was put back onto the target, and that a redo of the recorded move keeps
 * that adjusted end.
 */
using System.Collections.Generic;
using PrideRen;
using QuanoLix;
using SolnoLor;
using Xunit;

namespace TelbeVo.Tests
{
	public class DiagramActionHelperTests
	{
		/// <summary>
		/// The browser ends a move with a link whose end lies off its target node; the server
		/// adjusts the end onto the node. Redoing the move keeps the adjusted end.
		/// </summary>
		[Fact]
		public void RedoOfAMovedLinkKeepsTheAdjustedEnd()
		{
			RuntimePaths.Init();
			AlfaDiagram diagram = new AlfaDiagram();
			diagram.Attributes = new AlfaDiagramAttributes();
			AlfaDiagramNode from = (AlfaDiagramNode)diagram.CreateObject("Rectangle");
			// The source box spans x 10 to 50 and the target box 100 to 140, both at y 10 to 30;
			// the link runs from (50,20) on the source's right edge to (100,20) on the target's
			// left edge.
			from.Box = new AlfaDRect(10, 10, 40, 20);
			AlfaDiagramNode to = (AlfaDiagramNode)diagram.CreateObject("Rectangle");
			to.Box = new AlfaDRect(100, 10, 40, 20);
			AlfaDiagramLink link = (AlfaDiagramLink)diagram.CreateObject("Generic Link");
			diagram.SetLinkConnectors(link, from, to);
			link.Points.Add(new AlfaDPoint(50, 20));
			link.Points.Add(new AlfaDPoint(100, 20));
			diagram.RecreateIdHash();
			diagram.Engine = new DiagramBaseEngine(diagram);
			// The undo manager is active before the move, so the helper's changes are recorded as
			// a command that can be redone.
			diagram.UndoManager.Activate();
			DiagramJSONConverter dc = new DiagramJSONConverter(diagram);
			AlfaPresentationDiagramEditor po = new AlfaPresentationDiagramEditor(null, new AlfaGlobalVars("Test"), "po");
			po.Diagram = diagram;
			DiagramActionHelper helper = new DiagramActionHelper(null, po, dc);

			DiagramLinkJS movedLink = (DiagramLinkJS)dc.CreateDiagramObjectJS(link);
			movedLink.sf |= 2;
			DPoint end = movedLink.points[movedLink.points.Length - 1];
			// The last point of the browser's copy is moved 200 units down, well below the target
			// box.
			end.y += 200;
			DDiagramEvent dev = new DDiagramEvent();
			dev.d = new DiagramJS();
			dev.d.objects.Add(dc.CreateDiagramObjectJS(from));
			dev.d.objects.Add(dc.CreateDiagramObjectJS(to));
			dev.d.objects.Add(movedLink);

			// The command list passed in starts empty; the helper writes the moved link back into
			// the diagram.
			helper.EndMoveInternal(dev, new List<DCommand>());
			AlfaDPoint adjusted = link.Points[link.Points.Count - 1];
			Assert.True(to.Contains(adjusted));

			// The move must be the last recorded command and must be a command set; redoing it has
			// to reapply the adjusted end, not the off-node end the browser sent.
			AlfaDiagramCommandSet set = Assert.IsType<AlfaDiagramCommandSet>(diagram.UndoManager.GetLastCommand());
			set.Redo();
			Assert.Equal(adjusted, link.Points[link.Points.Count - 1]);
		}
	}
}

using System.Drawing;
using PrideRen;
using QuanoLix;

namespace AlfaDesign
{
	/// <summary>
	/// What the diagram control shows of one of its diagrams (the main diagram, the header or the
	/// footer title): the diagram, its draw and zoom state and the scroll position it was left at,
	/// so that switching back returns to the same view.
	/// </summary>
	public class AlfaDiagramStateInfo
	{
		public AlfaDiagram Diagram { get; set; }

		public AlfaDiagramDrawState State { get; set; }

		public AlfaDiagramZoomState ZoomState { get; set; }

		public Point CurrScrollPosition { get; set; }
	}
}

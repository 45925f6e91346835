using QuanoLix;

namespace TelbeVo {
	/// <summary>
	/// A polygonal node: its polygonal type, edge direction and arrow length.
	/// </summary>
	public class DiagramPolygonalJS : DiagramNodeBaseJS, IDiagramPolygonalJS {
		public string pt { get; set; } = "";
		public AlfaEdgeDirection edge { get; set; }
		public int arrLen { get; set; }

		public DiagramPolygonalJS() {
			type = "po";
		}
	}
}

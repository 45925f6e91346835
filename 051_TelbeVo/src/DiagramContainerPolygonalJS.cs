using QuanoLix;

namespace TelbeVo {
	/// <summary>
	/// A polygonal shape inside a container.
	/// </summary>
	public class DiagramContainerPolygonalJS : DiagramContainerNodeJS, IDiagramPolygonalJS {
		public string pt { get; set; } = "";
		public AlfaEdgeDirection edge { get; set; }
		public int arrLen { get; set; }

		public DiagramContainerPolygonalJS() {
			type = "po";
		}
	}
}

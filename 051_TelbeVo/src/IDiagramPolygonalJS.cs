/*
 * Extends the node base with pt, an edge direction and arrLen.
 */
using QuanoLix;

namespace TelbeVo {
	public interface IDiagramPolygonalJS : IDiagramNodeBaseJS,  IDiagramShapeJS {
		string pt { get; set; }
		AlfaEdgeDirection edge { get; set; }
		int arrLen { get; set; }
	}
}

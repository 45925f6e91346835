/*
 * Extends the node base with an image string and further numeric fields.
 */
namespace TelbeVo {
	public interface IDiagramNodeJS : IDiagramNodeBaseJS, IDiagramShapeJS {
		int br { get; set; }
		double r{ get; set; }
		string img { get; set; }
		int isc { get; set; }
	}
}

/*
 * Adds a box, text and numeric fields shared by node-like diagram shapes.
 */
namespace TelbeVo {
	public interface IDiagramNodeBaseJS : IDiagramShapeJS {
		DRect box { get; set; }
		int bdb { get; set; }
		double db { get; set; }
		string text { get; set; }
		int sh { get; set; }
		int bcp { get; set; }
	}
}

/*
 * Adds an array of points to the shared shape members for lines.
 */
namespace TelbeVo {
	public interface IDiagramLineJS : IDiagramShapeJS {
		DPoint[] points { get; set; }
	}
}

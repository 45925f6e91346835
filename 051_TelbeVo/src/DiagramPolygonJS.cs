/*
 * A polygon for the browser's diagram script, kept as a line through its points.
 */
namespace TelbeVo {
	public class DiagramPolygonJS : DiagramLineJS {
		public DiagramPolygonJS() {
			// Replaces the "line" type that DiagramLineJS's constructor sets first.
			type = "poly";
		}
	}
}

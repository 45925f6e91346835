/*
 * A polygon inside a container: a container line typed "poly".
 */
namespace TelbeVo {
	public class DiagramContainerPolygonJS : DiagramContainerLineJS {
		public DiagramContainerPolygonJS() {
			type = "poly";
		}
	}
}

/*
 * Script model of an ellipse inside a container, typed "el".
 */
namespace TelbeVo {
	public class DiagramContainerEllipseJS : DiagramContainerNodeJS {
		public DiagramContainerEllipseJS() {
			type = "el";
		}
	}
}

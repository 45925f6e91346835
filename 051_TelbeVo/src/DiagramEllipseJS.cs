/*
 * Script model of an ellipse node, which the browser reads as type "el".
 */
namespace TelbeVo {
	public class DiagramEllipseJS : DiagramNodeJS {
		public DiagramEllipseJS() {
			type = "el";
		}
	}
}

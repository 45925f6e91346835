namespace TelbeVo {
	/// <summary>
	/// A box-shaped node: box, double border, text, shadow and content placeholder.
	/// </summary>
	public class DiagramNodeBaseJS : DiagramShapeJS, IDiagramNodeBaseJS {
		public DRect box { get; set; }
		public int bdb { get; set; }
		public double db { get; set; }
		public string text { get; set; } = "";
		public int sh { get; set; }
		public int bcp { get; set; }

		public DiagramNodeBaseJS() {
			type = "node";
		}
	}
}

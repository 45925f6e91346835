namespace TelbeVo {
	/// <summary>
	/// A box shape inside a container, with its original box.
	/// </summary>
	public class DiagramContainerNodeJS : DiagramShapeJS, IDiagramNodeJS {
		public DRect box { get; set; }
		public int bdb { get; set; }
		public double db { get; set; }
		public string text { get; set; } = "";
		public int sh { get; set; }
		public int bcp { get; set; }
		public int br { get; set; }
		public double r { get; set; }
		public string img { get; set; } = "";
		public int isc { get; set; }
		public DRect orgb;

		public DiagramContainerNodeJS() {
			type = "node";
		}
	}
}

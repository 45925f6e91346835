namespace TelbeVo {
	/// <summary>
	/// A box node with rounded corners and an image.
	/// </summary>
	public class DiagramNodeJS : DiagramNodeBaseJS, IDiagramNodeJS {
		public int br { get; set; }
		public double r { get; set; }
		public string img { get; set; } = "";
		public int isc { get; set; }
	}
}

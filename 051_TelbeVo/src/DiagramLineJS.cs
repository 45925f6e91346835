namespace TelbeVo {
	/// <summary>
	/// A line through its points.
	/// </summary>
	public class DiagramLineJS : DiagramShapeJS, IDiagramLineJS {
		public DPoint[] points { get; set; } = new DPoint[0];

		public DiagramLineJS() {
			type = "line";
		}
	}
}

namespace TelbeVo {
	/// <summary>
	/// A line inside a container, with its original points and their bounding box.
	/// </summary>
	public class DiagramContainerLineJS : DiagramShapeJS, IDiagramLineJS {
		public DPoint[] points { get; set; } = new DPoint[0];
		public DPoint[] orgp;
		public DRect orgb;

		public DiagramContainerLineJS() {
			type = "line";
		}
	}
}

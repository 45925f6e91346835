namespace TelbeVo {
	/// <summary>
	/// A container: layout type, original size and back shape and its child shapes (null where a
	/// child is hidden).
	/// </summary>
	public class DiagramContainerJS : DiagramContainerBaseJS {
		public int lout;
		public DSize orgsz;
		public DiagramContainerNodeJS orgshape;
		public DiagramShapeJS[] shapes;

		public DiagramContainerJS() {
			type = "ctr";
		}
	}
}

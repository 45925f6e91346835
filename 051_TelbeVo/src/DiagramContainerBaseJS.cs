namespace TelbeVo {
	/// <summary>
	/// A user item: its background shape, whether that is shown, and its original content.
	/// </summary>
	public class DiagramContainerBaseJS : DiagramObjectJS {
		public DiagramContainerNodeJS bgshape;
		public bool vb;
		public string oc = "";

		public DiagramContainerBaseJS() {
			type = "ctr-b";
		}
	}
}

namespace TelbeVo {
	/// <summary>
	/// A diagram object as the browser's diagram script reads and sends it: its script type, id,
	/// object type short name, source status, group owner, state and persistent flags and hidden flags.
	/// </summary>
	public class DiagramObjectJS {
		public string type { get; set; } = "";
		public string id = "";
		public string ot = "";
		public int s;
		public string growner = "";
		public int sf;
		public int pf;
		public int hi;
		public int hu;
	}
}

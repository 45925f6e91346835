namespace TelbeVo {
	/// <summary>
	/// A text box: the object it is attached to and how it is tied to it.
	/// </summary>
	public class DiagramTextBoxJS : DiagramNodeJS {
		public string att = "";
		public DTieInfo tinfo = new DTieInfo();
	}
}

using QuanoLix;

namespace TelbeVo {
	/// <summary>
	/// A link: the ids of the objects it joins, its arrows and, for a user link, whether its
	/// background shape is shown and its original back shape.
	/// </summary>
	public class DiagramLinkJS : DiagramLineJS {
		public string from = "";
		public string to = "";
		public AlfaLinkArrow sarr;
		public AlfaLinkArrow earr;
		public bool vb;
		public DiagramLineJS orgshape;

		public DiagramLinkJS() {
			type = "link";
		}

		[Newtonsoft.Json.JsonIgnore]
		public override bool IsLink {
			get { return true; }
		}
	}
}

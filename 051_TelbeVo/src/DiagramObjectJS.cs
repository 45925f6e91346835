using System.Globalization;
using Newtonsoft.Json;

namespace TelbeVo {
	/// <summary>
	/// A diagram object as the browser's diagram script reads and sends it: its script type, id,
	/// object type short name, source status, group owner, state and persistent flags and hidden
	/// flags; tid is the toolbox template the browser created a new object from.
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
		public string tid = "";

		/// <summary>
		/// The object's unique id in the diagram, read from its id; -1 where the id is no number
		/// (a template's), which gives a new object the diagram's next free id.
		/// </summary>
		[JsonIgnore]
		public int UniqueId {
			get {
				int ret;
				return int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret) ? ret : -1;
			}
		}

		/// <summary>
		/// The object is a link (it joins two objects).
		/// </summary>
		[JsonIgnore]
		public virtual bool IsLink {
			get { return false; }
		}
	}
}

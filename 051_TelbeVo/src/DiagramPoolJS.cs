using System.Collections.Generic;

namespace TelbeVo {
	/// <summary>
	/// A pool: title position and colour, pool and lane text heights, lane text attributes, grid pen
	/// width and the columns.
	/// </summary>
	public class DiagramPoolJS : DiagramNodeJS {
		public string tPos = "";
		public string tColor = "";
		public int pth;
		public int lth;
		public DTextAttributes ltAttr;
		public int gpw;
		public List<DTColumn> Columns = new List<DTColumn>();

		public DiagramPoolJS() {
			type = "pool";
		}
	}
}

using QuanoLix;
using AlfaCore;

namespace TelbeVo {
	/// <summary>
	/// A column of a pool for the browser: text, HTML colour and width.
	/// </summary>
	public class DTColumn {
		public string t = "";
		public string c = "";
		public int w;

		public DTColumn() {
		}

		public DTColumn(AlfaDiagramTableColumn aColumn) {
			t = aColumn.Text;
			c = AlfaColorTranslator.ToHtmlHex(aColumn.Color);
			w = aColumn.Width;
		}
	}
}

using QuanoLix;
using AlfaCore;

namespace TelbeVo {
	/// <summary>
	/// The text attributes of a diagram shape for the browser; Update writes the browser's values back.
	/// </summary>
	public class DTextAttributes {
		public string name = "";
		public float size;
		public bool bold;
		public bool italic;
		public bool underline;
		public bool strikeout;
		public string color = "";
		public int orient;
		public int halign;
		public int valign;
		public bool wrap;
		public string css = "";

		public DTextAttributes() {
		}

		public DTextAttributes(TextAttributes anAttr) {
			name = anAttr.Name;
			size = anAttr.Size;
			bold = anAttr.Bold;
			italic = anAttr.Italic;
			underline = anAttr.Underline;
			strikeout = anAttr.Strikeout;
			color = AlfaColorTranslator.ToHtmlHex(anAttr.Color);
			orient = (int)anAttr.Orientation;
			halign = (int)anAttr.HorAlign;
			valign = (int)anAttr.VerAlign;
			wrap = anAttr.WordWrap;
			css = anAttr.CssClass;
		}

		/// <summary>
		/// A colour the browser sends that cannot be read keeps the text's colour.
		/// </summary>
		public void Update(TextAttributes anAttr) {
			anAttr.Name = name;
			anAttr.Size = size;
			anAttr.Bold = bold;
			anAttr.Italic = italic;
			anAttr.Underline = underline;
			anAttr.Strikeout = strikeout;
			try {
				anAttr.Color = AlfaColorTranslator.FromHtml(color);
			}
			catch {
			}
			anAttr.Orientation = (TextOrientation)orient;
			anAttr.HorAlign = (HorAlignment)halign;
			anAttr.VerAlign = (VerAlignment)valign;
			anAttr.WordWrap = wrap;
		}
	}
}

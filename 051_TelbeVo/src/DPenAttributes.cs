using System.Drawing.Drawing2D;
using QuanoLix;
using AlfaCore;

namespace TelbeVo {
	/// <summary>
	/// The pen of a diagram shape for the browser; Update writes the browser's values back.
	/// </summary>
	public class DPenAttributes {
		public string color = "";
		public float width;
		public int style;
		public int scap;
		public int ecap;
		public string css = "";

		public DPenAttributes() {
		}

		public DPenAttributes(PenAttributes aPen) {
			color = AlfaColorTranslator.ToHtmlHex(aPen.Color);
			width = aPen.Width;
			style = (int)aPen.Style;
			scap = (int)aPen.StartCap;
			ecap = (int)aPen.EndCap;
			css = aPen.CssClass;
		}

		/// <summary>
		/// A colour the browser sends that cannot be read keeps the pen's colour.
		/// </summary>
		public void Update(PenAttributes aPen) {
			try {
				aPen.Color = AlfaColorTranslator.FromHtml(color);
			}
			catch {
			}
			aPen.Width = width;
			aPen.Style = (DashStyle)style;
			aPen.StartCap = (DiagramLineCap)scap;
			aPen.EndCap = (DiagramLineCap)ecap;
		}
	}
}

/*
 * Holds a filter's display outcome: foreground and background colors plus a picture string.
 * IsEmpty is true only when both colors are Color.Empty and the picture is null or empty, which is
 * the state a new instance starts in.
 */
using System.Drawing;

using QuanoLix;

namespace AlfaCore{
	public class AlfaFilterResult {
		private Color fgColor = Color.Empty;
		private Color bgColor = Color.Empty;
		private string picture = "";

		public AlfaFilterResult() {}

		public Color FgColor {
			get {return(fgColor);}
			set {fgColor = value;}
		}

		public Color BgColor {
			get {return(bgColor);}
			set {bgColor = value;}
		}

		public string Picture {
			get {return(picture);}
			set {picture = value;}
		}

		public bool IsEmpty {
			get {return(bgColor.IsEmpty && fgColor.IsEmpty && (picture == null || picture.Length == 0));}
		}
	}
}

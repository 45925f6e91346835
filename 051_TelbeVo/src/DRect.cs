using QuanoLix;

namespace TelbeVo {
	/// <summary>
	/// A rectangle of a diagram script model, in browser pixels.
	/// </summary>
	public class DRect {
		public double x;
		public double y;
		public double width;
		public double height;

		public DRect() {
		}

		public DRect(AlfaDRect aRect) {
			x = aRect.Left;
			y = aRect.Top;
			width = aRect.Width;
			height = aRect.Height;
		}
	}
}

using System.Drawing;

namespace TelbeVo {
	/// <summary>
	/// A size of a diagram script model, in browser pixels.
	/// </summary>
	public class DSize {
		public int width;
		public int height;

		public DSize() {
		}

		public DSize(Size aSize) {
			width = aSize.Width;
			height = aSize.Height;
		}
	}
}

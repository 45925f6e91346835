using QuanoLix;

namespace TelbeVo {
	/// <summary>
	/// A point of a diagram script model, in browser pixels.
	/// </summary>
	public class DPoint {
		public double x;
		public double y;

		public DPoint() {
		}

		public DPoint(AlfaDPoint aPoint) {
			x = aPoint.X;
			y = aPoint.Y;
		}
	}
}

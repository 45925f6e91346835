namespace TelbeVo {
	/// <summary>
	/// The page split of a diagram: whether it is shown, the page format, orientation, size unit,
	/// size and margins, and the printable area in pixels.
	/// </summary>
	public class PageSplitAttributesJS {
		public bool viewPageSplit;
		public string format = "";
		public bool landscape;
		public int sizeUnit;
		public double width;
		public double height;
		public double mTop;
		public double mLeft;
		public double mRight;
		public double mBottom;
		public int px_width;
		public int px_height;
	}
}

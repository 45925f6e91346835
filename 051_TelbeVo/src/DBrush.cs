namespace TelbeVo {
	/// <summary>
	/// The back brush of a diagram shape for the browser: the brush type (DiagramShapeBackBrushType)
	/// and the start, middle and end colours (HTML) with the gradient ratio.
	/// </summary>
	public class DBrush {
		public int type;
		public string sc = "";
		public string mc = "";
		public string ec = "";
		public float r;
	}
}

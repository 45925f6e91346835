namespace TelbeVo {
	/// <summary>
	/// An image the browser loads for the diagram: its request name and its url.
	/// </summary>
	public class DImage {
		public string name = "";
		public string url = "";

		public DImage() {
		}

		public DImage(string aName, string anUrl) {
			name = aName;
			url = anUrl;
		}
	}
}

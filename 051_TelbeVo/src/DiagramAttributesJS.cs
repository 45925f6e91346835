namespace TelbeVo {
	/// <summary>
	/// The diagram attributes the browser's settings dialogs show and send back.
	/// </summary>
	public class DiagramAttributesJS {
		public bool drawGrid;
		public int grid;
		public bool gridMode;
		public bool layoutMode;
		public bool rulers;
		public bool strait;
		public bool center;
		public bool rescanOnLoad;
		public bool warnSemantic;
		public bool save;
		public int autoSave;
		public string format = "";
		public bool landscape;
		public int sizeUnit;
		public int width;
		public int height;
		public string fontName = "";
		public DiagramNodeJS bshape;
	}
}

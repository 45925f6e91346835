namespace TelbeVo {
	/// <summary>
	/// An object with a shape: pen, brush, text attributes, anchor and opacity.
	/// </summary>
	public class DiagramShapeJS : DiagramObjectJS, IDiagramShapeJS {
		public DPenAttributes pen { get; set; }
		public DBrush brush { get; set; } = new DBrush();
		public DTextAttributes tattr { get; set; }
		public int a { get; set; }
		public double opty { get; set; } = 1;
	}
}

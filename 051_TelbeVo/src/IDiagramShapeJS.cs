/*
 * Holds the base members of every diagram shape: a type name, pen, brush, text attributes and
 * numeric fields.
 */
using System;

namespace TelbeVo {
	public interface IDiagramShapeJS {
		String type { get; set; }
		DPenAttributes pen { get; set; }
		DBrush brush { get; set; }
		DTextAttributes tattr { get; set; }
		int a { get; set; }
		double opty { get; set; }
	}
}

/*
 * Flags enum for diagram rulers; Both equals Horizontal | Vertical (1 | 2 = 3), and None is 0.
 */
using System;

namespace AlfaDesign
{
	[Flags]
	public enum AlfaDiagramRuler : byte
	{
		None = 0,
		Horizontal = 1,
		Vertical = 2,
		Both = 3
	}
}

using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Sorts diagrams (item templates) by the caption the user sees (AlfaDiagram.GetUICaption),
	/// culture-sensitive and ignoring case, as the selection lists show them.
	/// </summary>
	public class DiagramUICaptionComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			string caption1 = (x as AlfaDiagram)?.GetUICaption() ?? "";
			string caption2 = (y as AlfaDiagram)?.GetUICaption() ?? "";
			return string.Compare(caption1, caption2, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}

/*
 * Holds a mutable integer Start..End span with a column index, an optional parent span and an
 * expanded flag. CreatePages reads Start and End to skip the rows of a collapsed span.
 */
namespace PrideRen
{
	public class DTArea
	{
		private DTArea parent;
		private int start = -1;
		private int end = -1;
		private int col = -1;
		private bool bExpanded = true;

		public DTArea(int aStart, int anEnd)
		{
			start = aStart;
			end = anEnd;
		}

		public int Start
		{
			get { return start; }
			set { start = value; }
		}
		public int End
		{
			get { return end; }
			set { end = value; }
		}
		public int Col
		{
			get { return col; }
			set { col = value; }
		}
		public DTArea Parent
		{
			get { return parent; }
			set { parent = value; }
		}
		public bool Expanded
		{
			get { return bExpanded; }
			set { bExpanded = value; }
		}
	}
}

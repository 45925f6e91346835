/*
 * Line is a mutable pair of start and end points, both (0,0) by default. LineArray is an ArrayList
 * whose indexer casts items to Line, so reading an item of another type throws.
 */
using System.Collections;
using System.Drawing;

namespace BellaTra
{
	public class Line 
	{
		private Point start = new Point(0, 0);
		private Point end = new Point(0, 0);

		public Line()
		{
		}

		public Line(Point aStart, Point anEnd) 
		{
			start = aStart;
			end = anEnd;
		}

		public Point Start 
		{
			get { return start; }
			set { start = value; }
		}

		public Point End 
		{
			get { return end; }
			set { end = value; }
		}
	}

	#region LineArray
	public class LineArray : ArrayList
	{
		public LineArray():base()
		{}

		public LineArray(int aSize):base(aSize)
		{}

		/// <summary>
		/// new hides the untyped ArrayList indexer only when the list is used through a LineArray
		/// reference.
		/// </summary>
		public new Line this[int index]
		{
			set{base[index] = value;}
			get{return (Line)base[index];}
		}
	}
	#endregion
}

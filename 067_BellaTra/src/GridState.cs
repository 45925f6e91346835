/*
 * Holds the grid's current mouse interaction: the action in progress, the cell it concerns, and
 * whether a resize pattern is drawn along with its previous position.
 */
using System;

namespace BellaTra
{
	public class GridState
	{
		protected GridAction action;
		protected GridCell c;
		protected bool bResizePatternDrawn = false;
		protected int oldResizePattern;

		public GridState()
		{
		}
		public GridAction Action 
		{
			get { return action; }
			set { action = value; }
		}
		public int Col 
		{ 
			get { return c.Col; }
			set { c.Col = value; }
		}
		public int Row
		{ 
			get { return c.Row; }
			set { c.Row = value; }
		}
		public bool ResizePatternDrawn
		{ 
			get { return bResizePatternDrawn; }
			set { bResizePatternDrawn = value; }
		}
		public int OldResizePattern
		{ 
			get { return oldResizePattern; }
			set { oldResizePattern = value; }
		}

		/// <summary>
		/// Clears the action, the cell and the drawn flag; OldResizePattern is left as it was.
		/// </summary>
		public void Reset() 
		{
			action = GridAction.None;
			c.Col = 0;
			c.Row = 0;
			bResizePatternDrawn = false;
		}
	}
}

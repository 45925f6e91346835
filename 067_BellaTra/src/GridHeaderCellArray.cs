using System.Collections;

namespace BellaTra
{
	/// <summary>
	/// An ArrayList of GridHeaderCell with a typed indexer.
	/// </summary>
	public class GridHeaderCellArray : ArrayList
	{
		public GridHeaderCell this [int index]
		{
			get {return (GridHeaderCell)base[index];}
			set {base[index] = value;}
		}
		
		/// <summary>
		/// A shallow copy: the new list holds the same cell objects, so removing from it leaves the
		/// original untouched.
		/// </summary>
		public GridHeaderCellArray Copy()
		{
			GridHeaderCellArray copy = new GridHeaderCellArray();
			for (int i = 0; i < Count; i++)
				copy.Add(this[i]);
			return copy;
		}

	}
}

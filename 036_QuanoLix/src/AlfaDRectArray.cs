using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of rectangles (the rectangles a diagram object occupies). The indexer
	/// casts, so any other element type would throw on read.
	/// </summary>
	public class AlfaDRectArray : ArrayList
	{
		public AlfaDRectArray ()
		{
		}
		public AlfaDRectArray (int capacity) : base (capacity)
		{
		}
		public new AlfaDRect this [int index]
		{
			get { return (AlfaDRect)base [index]; }
			set { base [index] = value;	}
		}
		/// <summary>
		/// The smallest rectangle that holds all rectangles of the array; AlfaDRect.Empty for none.
		/// </summary>
		public AlfaDRect UnionRectangle ()
		{
			if (Count == 0)
				return AlfaDRect.Empty;
			AlfaDRect result = this [0];
			for (int i = 1; i < Count; i++)
				result = result | this [i];
			return result;
		}
	}
}

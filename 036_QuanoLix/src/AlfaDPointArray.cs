using System.Collections;

namespace QuanoLix
{
	/// <summary>
	/// A typed ArrayList of points (the points of a line or link). The indexer casts, so any other
	/// element type would throw on read. Points are stored boxed; reading one gives a copy.
	/// </summary>
	public class AlfaDPointArray : ArrayList
	{
		public AlfaDPointArray ()
		{
		}
		public AlfaDPointArray (int capacity) : base (capacity)
		{
		}
		public AlfaDPointArray (AlfaDPointArray anArray) : base (anArray)
		{
		}
		public new AlfaDPoint this [int index]
		{
			get { return (AlfaDPoint)base [index]; }
			set { base [index] = value;	}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// A copy of the array that is an AlfaDPointArray again, so callers can cast the result.
		/// </summary>
		public override object Clone ()
		{
			return new AlfaDPointArray (this);
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Replaces the contents with the points of the given array.
		/// </summary>
		public void Set (AlfaDPointArray anArray)
		{
			if (ReferenceEquals (anArray, this))
			{
				return;
			}
			Clear ();
			if (anArray != null)
			{
				AddRange (anArray);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// The smallest rectangle that holds all points; Empty when there are none.
		/// </summary>
		public AlfaDRect OccupiedRectangle ()
		{
			if (Count == 0)
			{
				return AlfaDRect.Empty;
			}
			AlfaDPoint first = this [0];
			AlfaDRect result = new AlfaDRect (first, first);
			for (int i = 1; i < Count; i++)
			{
				AlfaDPoint point = this [i];
				if (result.Left > point.X)
					result.Left = point.X;
				if (result.Right < point.X)
					result.Right = point.X;
				if (result.Top > point.Y)
					result.Top = point.Y;
				if (result.Bottom < point.Y)
					result.Bottom = point.Y;
			}
			return result;
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Writes the number of points, then each point.
		/// </summary>
		public void PutIntoBuffer (AlfaBuffer buffer)
		{
			buffer.Put (Count);
			for (int i = 0; i < Count; i++)
			{
				this [i].PutIntoBuffer (buffer);
			}
		}
		//--------------------------------------------------------------------
		/// <summary>
		/// Replaces the contents with the points written by PutIntoBuffer.
		/// </summary>
		public void GetFromBuffer (AlfaBuffer buffer)
		{
			Clear ();
			int count = buffer.GetInt ();
			for (int i = 0; i < count; i++)
			{
				AlfaDPoint point = AlfaDPoint.Empty;
				point.GetFromBuffer (buffer);
				Add (point);
			}
		}
		//--------------------------------------------------------------------
	}
}

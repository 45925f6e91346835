namespace AlfaCore
{
	/// <summary>
	/// A block of consecutive data set rows, from Start on and Count rows long, that is sorted on
	/// its own; rows outside the ranges keep their place.
	/// </summary>
	public class SortRange
	{
		private int start;
		private int count;

		public SortRange(int iStart, int iCount)
		{
			start = iStart;
			count = iCount;
		}

		/// <summary>Index of the first row of the range.</summary>
		public int Start
		{
			get { return start; }
		}

		/// <summary>Number of rows in the range.</summary>
		public int Count
		{
			get { return count; }
		}
	}
}

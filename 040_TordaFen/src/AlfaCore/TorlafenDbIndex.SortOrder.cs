namespace AlfaCore
{
	/// <summary>Sort order of an index column.</summary>
	public enum AlfaDbSortOrder
	{
		Asc,
		Desc,
	}

	public partial class AlfaDbIndex
	{
		/// <summary>
		/// Adds the column as the next key column of the index (its number is its position, from 1).
		/// The database drivers create an index in one direction, the one of <see cref="Desc"/>;
		/// a descending column therefore makes the index descending.
		/// </summary>
		/// <param name="aClnName">Column name.</param>
		/// <param name="anOrder">Sort order of the column.</param>
		public void AddColumn(string aClnName, AlfaDbSortOrder anOrder)
		{
			AddColumn(aClnName, columnNames.Count + 1);
			if (anOrder == AlfaDbSortOrder.Desc)
				bDesc = true;
		}
	}
}

using System;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaDataSet : IDisposable
	{
		/// <summary>
		/// Appends a column of strings that is not a sort column; every row gets an empty string
		/// value in it.
		/// </summary>
		public void AddColumn(string aColName)
		{
			AddColumn(aColName, AlfaValueType.String, false);
		}

		/// <summary>
		/// Inserts a column of strings at index, not as a sort column; every row gets an empty
		/// string value in it.
		/// </summary>
		public void InsertColumn(int index, string aColName)
		{
			InsertColumn(index, aColName, AlfaValueType.String, false);
		}
	}
}

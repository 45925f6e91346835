/*
 * Orders map state rows by where their references sit in the map's Objects, XObjects or YObjects
 * sets, taking the sort columns in the given order. Column indexes are resolved once against
 * map.States, so only rows of that data set compare correctly.
 */
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ITMapStateComparer : IComparer<AlfaDataSetRow>
	{
		private ITMap map;
		private AlfaStrArray sortColumns;
		private AlfaIntArray sortIndexes = new AlfaIntArray();

		public ITMapStateComparer( ITMap aMap, AlfaStrArray aSortCols )
		{
			this.map = aMap;
			this.sortColumns = aSortCols;
			for ( int i = 0; i < sortColumns.Count; i++ )
			{
				int index = map.States.Columns.IndexOf( sortColumns[i] );
				sortIndexes.Add( index );
			}
		}

		/// <summary>
		/// The first column with differing positions decides. For example, positions 2 and 5 return
		/// -1. A reference missing from its lookup set sorts before one that is present. When both
		/// are missing, or a column name is not Object, XObject or YObject, the next column is
		/// tried.
		/// </summary>
		public int Compare( AlfaDataSetRow aRow1, AlfaDataSetRow aRow2 )
		{
			if ( aRow1 == aRow2 )
				return 0;
			if ( aRow1 == null )
				return -1;
			if ( aRow2 == null )
				return 1;
			int res = 0;
			for ( int i = 0; i < sortIndexes.Count; i++ )
			{
				AlfaDataSet refDs = null;
				switch ( sortColumns[i] )
				{
					case "Object":
						refDs = this.map.Objects;
						break;
					case "XObject":
						refDs = this.map.XObjects;
						break;
					case "YObject":
						refDs = this.map.YObjects;
						break;
				}
				if ( refDs == null )
				{
					res = 0;
					continue;
				}
				AlfaReference r1 = aRow1.GetReference( sortIndexes[i] );
				AlfaReference r2 = aRow2.GetReference( sortIndexes[i] );
				int index1 = refDs.Rows.IndexOf( r1 );
				int index2 = refDs.Rows.IndexOf( r2 );
				if ( ( index1 == -1 ) && ( index2 == -1 ) )
				{
					res = 0;
					continue;
				}
				if ( index1 == -1 )
					return -1;
				if ( index2 == -1 )
					return 1;
				if ( index1 < index2 )
					return -1;
				if ( index1 > index2 )
					return 1;
				if ( res != 0 )
					return res;
			}
			return res;
		}
	}
}

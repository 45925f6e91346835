/*
 * Provides two comparers for sorting: DTRowsComparer orders data set rows by a list of sort
 * fields, and DTHeaderComparer orders headers by their value. Both compare text by its translated
 * string and other types by their native datum. Both place undefined values first when ascending
 * and last when descending, and both switch on the first value's type and cast the second value to
 * the same class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	public partial class DTRowsComparer : IComparer<AlfaDataSetRow>
	{
		/// <summary>
		/// Sort fields in priority order. DSColIndex selects the value within a row and SortOrder
		/// sets the direction for that key.
		/// </summary>
		List<DTField> sortIndexes = new List<DTField>();

		public DTRowsComparer(List<DTField> anIndexArray)
		{
			sortIndexes = anIndexArray;
		}

		/// <summary>
		/// Two references to the same row compare equal, and a null row sorts before any other
		/// whatever the order. Each sort field is tried in turn and the first non-zero result
		/// decides. For example, two rows that tie on field 0 but differ on field 1 are ordered by
		/// field 1.
		/// </summary>
		public int Compare(AlfaDataSetRow inst1, AlfaDataSetRow inst2)
		{
			if (inst1 == inst2)
				return 0;
			if (inst1 == null)
				return -1;
			if (inst2 == null)
				return 1;

			int retval = 0;

			for (int i = 0; i < sortIndexes.Count; i++)
			{
				DTField index = (DTField)sortIndexes[i];
				AlfaValue v1 = inst1.Values[index.DSColIndex];
				AlfaValue v2 = inst2.Values[index.DSColIndex];

				// A null value on both sides ties this key, so the next sort field is tried.
				if (v1 is null && v2 is null)
				{
					retval = 0;
				}
				else if (v1 is null)
				{
					if (index.SortOrder == SqlSortOrder.Ascending)
						retval = -1;
					else
						retval = 1;

					return retval;
				}
				else if (v2 is null)
				{
					if (index.SortOrder == SqlSortOrder.Ascending)
						retval = 1;
					else
						retval = -1;

					return retval;
				}
				else
				{
					// Only v1's type is checked. Text is compared before the Defined checks, using
					// the culture-sensitive string.CompareTo, and a tie falls through to the next
					// sort field.
					if (v1.Type == AlfaValueType.Text) 
					{
						string s1 = v1.ToTranslatedString();
						string s2 = v2.ToTranslatedString();
						retval = s1.CompareTo(s2);
						
						if (retval != 0)
						{
							if (index.SortOrder == SqlSortOrder.Ascending)
								return retval;
							else
								return -retval;
						}
					}
					else if (!v1.Defined() && !v2.Defined())
					{
						retval = 0;
					}
					else if (!v1.Defined())
					{
						if (index.SortOrder == SqlSortOrder.Ascending)
							retval = -1;
						else
							retval = 1;

						return retval;
					}
					else if (!v2.Defined())
					{
						if (index.SortOrder == SqlSortOrder.Ascending)
							retval = 1;
						else
							retval = -1;

						return retval;
					}
					else
					{
						// Both values in one column must share a type, because v2 is cast to v1's
						// class. Mixed types would throw InvalidCastException.
						AlfaValueType vt = v1.Type;

						switch (vt)
						{
							case AlfaValueType.Reference:
								retval = ((AlfaRefValue)v1).Datum.CompareTo(((AlfaRefValue)v2).Datum);
								break;
							case AlfaValueType.RefImage:
								retval = ((AlfaRefImageValue)v1).Datum.Image.CompareTo(((AlfaRefImageValue)v2).Datum.Image);
								break; 
							case AlfaValueType.Boolean:
								retval = ((AlfaBoolValue)v1).Datum.CompareTo(((AlfaBoolValue)v2).Datum);
								break;
							case AlfaValueType.Integer:
								retval = ((AlfaIntValue)v1).Datum.CompareTo(((AlfaIntValue)v2).Datum);
								break;
							case AlfaValueType.Real:
								retval = ((AlfaRealValue)v1).Datum.CompareTo(((AlfaRealValue)v2).Datum);
								break;
							case AlfaValueType.Date:
							case AlfaValueType.Time:
							case AlfaValueType.DateTime:
								DateTime dt1 = ((AlfaDateTimeValue)v1).Datum;
								DateTime dt2 = ((AlfaDateTimeValue)v2).Datum;
								retval = dt1.CompareTo(dt2);
								break;
							default:
								// Unlisted types compare on their displayed text.
								retval = string.Compare(v1.ToTranslatedString(), v2.ToTranslatedString());
								break;
						}

						if (retval != 0)
						{
							if (index.SortOrder == SqlSortOrder.Descending)
								retval = -retval;
							return retval;
						}
					}
				}
			}

			// Reached when every sort field ties, or when there are no sort fields, so the result
			// is 0.
			return retval;
		}
	}

	/// <summary>
	/// Uses a single sort direction for every comparison. The headers and their values must be
	/// non-null, since they are dereferenced without checks.
	/// </summary>
	public class DTHeaderComparer : IComparer<DTHeader>
	{
		// sorteervolgorde bepalen als er gesorteerd moet worden.
		private SqlSortOrder sortOrder = SqlSortOrder.Ascending;


		public DTHeaderComparer(SqlSortOrder aSortOrder)
		{
			sortOrder = aSortOrder;
		}

		public int Compare(DTHeader header1, DTHeader header2)
		{
			int retval = 0;
			AlfaValue v1 = header1.Value;
			AlfaValue v2 = header2.Value;

			// For text values, equal strings return 0. Otherwise the string comparison is negated
			// only when the order is descending.
			if (v1.Type == AlfaValueType.Text)
			{
				string s1 = v1.ToTranslatedString();
				string s2 = v2.ToTranslatedString();
                retval = s1.CompareTo(s2);
				
				if (retval == 0)
					return 0;
				else
				{
					if (sortOrder == SqlSortOrder.Ascending)
						return retval;
					else
						return -retval;
				}
			}
			else if (!v1.Defined() && !v2.Defined())
			{
				return 0;
			}
			else if (!v1.Defined())
			{
				if (sortOrder == SqlSortOrder.Ascending)
					retval = -1;
				else
					retval = 1;

				return retval;
			}
			else if (!v2.Defined())
			{
				if (sortOrder == SqlSortOrder.Ascending)
					retval = 1;
				else
					retval = -1;

				return retval;
			}
			else
			{
				AlfaValueType vt = v1.Type;

				switch (vt)
				{
					case AlfaValueType.Reference:
						retval = ((AlfaRefValue)v1).Datum.CompareTo(((AlfaRefValue)v2).Datum);
						break;
					case AlfaValueType.RefImage:
						retval = ((AlfaRefImageValue)v1).Datum.Image.CompareTo(((AlfaRefImageValue)v2).Datum.Image);
						break; 
					case AlfaValueType.Boolean:
						retval = ((AlfaBoolValue)v1).Datum.CompareTo(((AlfaBoolValue)v2).Datum);
						break;
					case AlfaValueType.Integer:
						retval = ((AlfaIntValue)v1).Datum.CompareTo(((AlfaIntValue)v2).Datum);
						break;
					case AlfaValueType.Real:
						retval = ((AlfaRealValue)v1).Datum.CompareTo(((AlfaRealValue)v2).Datum);
						break;
					case AlfaValueType.Date:
					case AlfaValueType.Time:
					case AlfaValueType.DateTime:
						DateTime dt1 = ((AlfaDateTimeValue)v1).Datum;
						DateTime dt2 = ((AlfaDateTimeValue)v2).Datum;
						retval = dt1.CompareTo(dt2);
						break;
					default:
						retval = string.Compare(v1.ToTranslatedString(), v2.ToTranslatedString());
						break;
				}
				// Descending order flips the sign, so 1 becomes -1 and vice versa.
				if (retval != 0)
				{
					if (sortOrder == SqlSortOrder.Descending)
						retval = -retval;
				}
				return retval;
			}
		}
	}
}

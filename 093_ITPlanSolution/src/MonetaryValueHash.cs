/*
 * Indexes the rows of a monetary data set by a key built from owner, monetary code id, year and
 * monetary type, so a value can be found without scanning the rows. The constructor caches the
 * index of the Value column and Fill builds the table. The GetValue and GetRow methods build their
 * keys with the same key builder.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class MonetaryValueHash : Hashtable
	{
		private AlfaDataSet ds;
		private int valueIndex = -1;
		public MonetaryValueHash(AlfaDataSet aDS)
			: base()
		{
			ds = aDS;
			if(ds == null)
				return;
			// Stays -1 when the data set is null or has no Value column.
			valueIndex = ds.Columns.IndexOf("Value");
		}
		public AlfaDataSet DS
		{
			get { return ds; }
		}
		public void Fill()
		{
			for(int i=0; i<ds.Count; i++)
			{
				AlfaReference owner = ds.GetReference(i, "Owner");
				AlfaReference type  = ds.GetReference(i, "MonetaryType");
				string key		    = ds.GetString(i, "MonetaryCodeId");
				int year			  = ds.GetInt(i, "Year");
				string hashKey = MonetaryObjectManager.CreateSemObjectCostHashKey(owner, key, year, type);
				// When two rows share a key, the first row keeps the entry.
				if(this[hashKey] == null)
					Add(hashKey, ds[i]);			
			}
		}
		public double GetValue(string aKey)
		{	
			AlfaDataSetRow row = (AlfaDataSetRow)this[aKey];
			return GetRowValue(row);
		}
		public double GetValue(AlfaReference anOwner, string aMonetaryCodeId
			, int anYear, AlfaReference aMonetaryType)
		{
			AlfaDataSetRow row = GetRow(anOwner, aMonetaryCodeId
				, anYear, aMonetaryType);
			return GetRowValue(row);
		}
		public AlfaDataSetRow GetRow(AlfaReference anOwner, string aMonetaryCodeId
			, int anYear, AlfaReference aMonetaryType)
		{
			string hashKey = MonetaryObjectManager.CreateSemObjectCostHashKey(anOwner, aMonetaryCodeId, anYear, aMonetaryType);
			return (AlfaDataSetRow)this[hashKey];
		}
		/// <summary>
		/// double.MinValue marks a missing row, so callers can tell it apart from a stored zero.
		/// </summary>
		public double GetRowValue(AlfaDataSetRow aRow)
		{	
			if(aRow == null)
				return double.MinValue;
			return aRow.GetReal(valueIndex);
		}
	} // MonetaryValueHash
}

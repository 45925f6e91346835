/*
 * Holds one project's totals per year for the comparison dashboard, with the year as the key of a
 * Hashtable. Either business case values filtered by a monetary type configuration or a resource
 * cost dataset fill the table, and GetAllYearsSum adds all years together.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections;

namespace ITPlanSolution
{
	/// <summary>
	/// helper class
	/// used for ComparisonDashboard in PRJ ViewHandler
	/// </summary>
	class PrjComparison
	{
		AlfaDataSet		dataSet;
		Hashtable		yearsHash;

		string			name = "";
		AlfaReference	reference = AlfaReference.Empty;
		
		int				startYear = Int32.MinValue;
		int				endYear = Int32.MinValue;		

		internal PrjComparison(AlfaReference aRef)
		{
			reference = aRef;
		}
		
		internal PrjComparison(AlfaReference aRef, int aStart, int anEnd)
		{
			reference = aRef;
			startYear = aStart;
			endYear = anEnd;
		}
		
		internal AlfaReference Reference
		{
			get { return reference; }
			set { reference = value;}
		}
		
		internal string Name
		{
			get { return name; }
			set { name = value; }
		}
		
		internal int StartYear
		{
			get { return startYear; }
			set { startYear = value; }
		}
		
		internal int EndYear
		{
			get { return endYear; }
			set { endYear = value; }
		}

		internal Hashtable YearsHash
		{
			get { return yearsHash; }
			set { yearsHash = value;}
		}
		
		internal AlfaDataSet DataSet
		{
			get { return dataSet; }
			set { dataSet = value; }
		}
		
		/// <summary>
		/// no division in between
		/// </summary>
		internal void CreateBusinessCaseHash(BusinessCaseManager aMngr, AlfaReference aCurrency, MonetaryTypeConfig aConfig)
		{
			// dataSet is the manager's Values, and the conversion below changes that same dataset
			// before the loop reads it.
			dataSet = aMngr.Values;
			
			// filter
			MonetaryTypeConfig mtConfig = aConfig;
			Hashtable mtHash = mtConfig.CreateHash();
			
			// trerated by manager, in local currency
			Hashtable yearHash = new Hashtable();
			
			aMngr.MonetaryManager.ConvertValuesToCurrency(aMngr.Values, aCurrency);
			
			for (int i=0; i<dataSet.Count; ++i)
			{
				// cache
				int year = dataSet.GetInt(i, "Year");
				
				AlfaReference mTypeRef = aMngr.Values.GetReference(i, "MonetaryType");
				double val = aMngr.Values.GetReal(i, "Value");

				// Rows with Double.MinValue or a type outside the filter add 0 but still create
				// their year key. For example, in 2020 a cost of 100 and a filtered-out 50 give
				// 100.
				if (val == Double.MinValue || !mtHash.ContainsKey(mTypeRef))
					val = 0d;
				
				object objVal = yearHash[year];
				
				if (objVal != null)
					val += (double)objVal;
				
				yearHash[year] = val;
			}
			
			yearsHash = yearHash;
		}
		
		internal double GetAllYearsSum()
		{
			if (yearsHash == null)
				return 0d;
			
			double result = 0d;
			
			IDictionaryEnumerator ie = yearsHash.GetEnumerator();
			while (ie.MoveNext())
			{
				double val = (double)ie.Value;
				// Double.MinValue entries are skipped; with no year hash the sum is 0.
				if (val != Double.MinValue)
					result += val;
			}
			
			return result;
		}
		
		internal void CreateResourceCostsHash(AlfaDataSet ds)
		{
			dataSet = ds;
			
			// trerated by manager, in local currency
			Hashtable yearHash = new Hashtable();
			
			for (int i=0; i<dataSet.Count; ++i)
			{
				// cache
				int year = dataSet.GetInt(i, "Year");
				
				AlfaReference mTypeRef = dataSet.GetReference(i, "MonetaryType");
				double val = dataSet.GetReal(i, "Value");

				// Resource costs have no type filter; only Double.MinValue values count as 0.
				if (val == Double.MinValue)
					val = 0d;
				
				object objVal = yearHash[year];
				
				if (objVal != null)
					val += (double)objVal;
				
				yearHash[year] = val;
			}
			
			yearsHash = yearHash;
		}

		
	}
}

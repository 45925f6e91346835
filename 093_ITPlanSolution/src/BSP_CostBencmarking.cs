/*
 * Computes, for each year in a range, the support cost of an object divided by each indicator
 * value of the base reference. OnGetData reads the currency, year range, cost column and cost
 * types from the context reference. It builds a grid with one row per indicator and one column per
 * year, then loads monetary values, support rows and, optionally, business services.
 * BusinessSupportCosts holds this shared state: the caller sets its fields, then calls
 * ReadColumnIndexes and GetAppServices, then GetSupportRows(year) for each year before either cost
 * method, both of which read the supRows it leaves behind.
 */
using System;
using AlfaCore;  
using QuanoLix;  
using PrideRen;
using FlexCel.Core;
using ZendeLin;
using System.Globalization;
using System.Linq;


namespace ITPlanSolution
{
	[AlfaClass ("PresentationObjectHandler")]
	 public class BSP_CostBencmarking : AlfaExecutable
	{
		[AlfaMethod ("PresentationObjectHandler", "OnGetData")]
		public void OnGetData (AlfaPresentationDataSet anObject)	
		{
			try {
				anObject.DataSet = null;

				MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition( Cntx );
				MonetaryManager mm = new MonetaryManager(Cntx);
				AlfaReference curRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
				mm.SetDefaultCurrency( curRef );
				Currency cur = mm.DefaultCurrency;

				int startYear = Cntx.GetIntValue( anObject.ContextReference, "StartYear");
				int endYear = Cntx.GetIntValue( anObject.ContextReference, "EndYear");
				// int.MinValue marks an unset value. An unset start falls back to the current
				// year, an unset end to one year later, and an end before the start collapses the
				// range to a single year.
				if( startYear == int.MinValue) 
					startYear = DateTime.Today.Year;
				if( endYear == int.MinValue) 
					endYear = startYear + 1;
				if( endYear < startYear)
					endYear = startYear;

				string monetaryCodeId = Cntx.GetStrValue( anObject.ContextReference, "CostColumn");
				AlfaRefArray costTypeRefs = Cntx.GetRefArrayValue( anObject.ContextReference, "CostTypes");
				AlfaStrArray costTypeNames = Cntx.GetDataSet( costTypeRefs, "Name", "").GetColumnStrArray("Name", false);

				AlfaDataSet ds = Cntx.CreateDataSet("", "");
				ds.AddColumn("Evaluation", AlfaValueType.String, false);			
				ds.AddColumn("Indicator", AlfaValueType.String, false);			
				ds.AddColumn("Value", AlfaValueType.Real, false);			
				// Year columns are named by the invariant year text, the same text used as
				// yearText when writing costs below.
				for( int iAdd = startYear; iAdd <= endYear; iAdd ++)
					ds.AddColumn( iAdd.ToString(CultureInfo.InvariantCulture), AlfaValueType.Real, false);			

				ds.Info = new AlfaDataSetInfo();
				int iCol = 0;
				ds.Info.CreateColInfo(SolTr.Translate("Evaluation"), iCol++, 20, true);
				ds.Info.CreateColInfo(SolTr.Translate("Indicator"), iCol++, 40, true);
				ds.Info.CreateColInfo(SolTr.Translate("Value"), iCol++, 10, true);
				string curText = " (" + cur.Symbol + ")";
				for( int iCaption = startYear; iCaption <= endYear; iCaption ++)
					ds.Info.CreateColInfo(iCaption.ToString(CultureInfo.InvariantCulture) + curText , iCol++, 20);			
				// The grid is assigned before the early returns, so the headers still show when no
				// costs can be computed.
				anObject.DataSet = ds;

				/** There was an error in the configuration */
				if( costTypeRefs.Count == 0)
					return;

				// Find out the support relations within the time range of the indicators.
				DateTime startDate = Cntx.GetDateTimeValue( anObject.BaseReference, "StartDate");
				DateTime endDate = Cntx.GetDateTimeValue( anObject.BaseReference, "EndDate");
				AlfaReference seRef =Cntx.GetRefValue( anObject.BaseReference, "Object");
				AlfaRefArray refs = new AlfaRefArray(seRef);
				// We have to have a service!
				if( refs.Count == 0)
					return;
				mm.Objects.Set( refs);
				mm.StartYear =  startYear;
				mm.EndYear =  endYear;
				// Values for the object are converted to the display currency and indexed by
				// object, code, year and cost type for the lookups in BusinessSupportCosts.
				AlfaDataSet dsValues = mm.ReadValues();
				mm.ConvertValuesToCurrency( dsValues, cur.Reference);
				MonetaryValueHash hash = new MonetaryValueHash(dsValues);
				hash.Fill();

				string sqlFields = "Object,StartDate,EndDate";
				if( mmDef.BusinessSupportServiceCosts)
					sqlFields += ",BusinessServices";
				AlfaSql sqlSupport = new AlfaSql ( "BusinessSupport", sqlFields, "");
				// Keeps support rows for the object whose StartDate to EndDate period overlaps the
				// base reference's date range.
				string supportWhere = "(AND Object ContainsOR " + refs.ToSqlString() 
					+ " StartDate <= '" + Cntx.GetDateSqlString(endDate) 
					+ "' EndDate >= '" + Cntx.GetDateSqlString(startDate) + "')";
				sqlSupport.Where = supportWhere;
				AlfaDataSet dsAppSupport = Cntx.GetDataSet(sqlSupport);
				AlfaDataSet dsAppService = null;
				if( mmDef.BusinessSupportServiceCosts) {
					sqlSupport = new AlfaSql ( "BusinessService", "Name,Object,CostCoverage", "");
					sqlSupport.Where = "Object ContainsOR " + refs.ToSqlString();
					dsAppService = Cntx.GetDataSet(sqlSupport);
				}

				EvaluationManager eManager = new EvaluationManager (Cntx);
				eManager.ComputeIndicators = false;
				AlfaDataSet dsInd = eManager.CreateIndicatorDataSet(anObject.BaseReference, false);
				// Add indicator values that should not be included in the support computations.
				for( int i = 0; i < dsInd.Count; i ++)
				{
					AlfaDataSetRow row = ds.AddEmptyRow();
					ds.SetValue( row, "Evaluation", dsInd.GetString(i, "Evaluation"));
					ds.SetValue( row, "Indicator", dsInd.GetString(i, "Indicator"));
					// RealValue becomes the divisor for every year column of this row.
					ds.SetValue( row, "Value", dsInd.GetReal(i, "RealValue"));
				}

				// Now compute the business costs for each time range: year
				AlfaRealArray supportCosts = new AlfaRealArray();
				AlfaReference appRef = anObject.BaseReference;
				seRef = refs[0];
				BusinessSupportCosts bsCosts = new BusinessSupportCosts();
				bsCosts.mmDef = mmDef;
				bsCosts.costTypeRefs = costTypeRefs;
				bsCosts.monetaryCodeId = monetaryCodeId;
				bsCosts.dsAppSupport = dsAppSupport;
				bsCosts.dsAppServices = dsAppService;
				bsCosts.costsHash = hash;
				// The base reference goes to supportRef and the Object to appRef: support rows are
				// filtered by appRef, and the base reference's own row is found among them through
				// supportRef.
				bsCosts.supportRef = appRef;
				bsCosts.appRef = seRef;
				bsCosts.ReadColumnIndexes();
				bsCosts.GetAppServices();
				// In service mode an object with no business services leaves every year column
				// empty.
				if( mmDef.BusinessSupportServiceCosts && bsCosts.appServices.Count == 0)
					return;
				for( int year = startYear; year <= endYear; year ++)
				{
					bsCosts.GetSupportRows( year);
					if( bsCosts.supRows.Count == 0)
						continue;
					// Years in which the base reference's own support row is not active are
					// skipped.
					if( bsCosts.supRows.IndexOf( appRef) == -1)
						continue;
					int nSupportRows = bsCosts.supRows.Count;
					if( mmDef.BusinessSupportServiceCosts)
						supportCosts = bsCosts.GetSupportCostsThroughServices( year);
					else
						supportCosts = bsCosts.GetSupportCostsThroughCount( year);

					double sum = supportCosts.Sum();
					if( sum == 0 || sum == double.MinValue)
						continue;
					string yearText = year.ToString(CultureInfo.InvariantCulture);
					for( int i = 0; i < ds.Count; i ++)
					{
						double value = ds.GetReal( i, "Value");
						if( value == double.MinValue || value == 0)
							continue;
						// For example, a yearly sum of 1200 and an indicator value of 4 write 300
						// into that year's column.
						double costPerValue = sum / value;
						ds.SetValue( i, yearText, costPerValue);
					}
				}
			}
			catch(Exception ex)  {	
				anObject.ErrorState.Set (ex);
			}
		}
	}

	/// <summary>
	/// Holds one object's inputs and working arrays for splitting its yearly costs between the
	/// support rows that use it.
	/// </summary>
	public class BusinessSupportCosts
	{
		internal MonetaryManagerDef mmDef;
		internal AlfaReference supportRef;
		internal AlfaReference appRef;
		internal AlfaDataSet dsAppSupport;
		internal AlfaDataSet dsAppServices;
		internal MonetaryValueHash costsHash;
		internal string monetaryCodeId = "";
		internal AlfaRefArray costTypeRefs;
		internal AlfaDataSetRowArray supRows;
		/// <summary>
		/// Both indexes stay -1 until ReadColumnIndexes runs.
		/// </summary>
		internal int iBServicesCol = -1;
		internal int iCostCoverageCol = -1;
		internal AlfaDataSetRowArray appServiceRows;
		internal AlfaRefArray appServices;

		/// <summary>
		/// Collects the service rows whose Object equals appRef and keeps them in appServiceRows
		/// for later lookups. With no services data set, appServices is left empty and 0 is
		/// returned.
		/// </summary>
		internal int GetAppServices()
		{
			appServices = new AlfaRefArray();
			if( dsAppServices == null)
				return 0;
			appServiceRows = dsAppServices.FindRowsByValue("Object", appRef);
			for( int i = 0; i < appServiceRows.Count; i++)
			{
				appServices.Add( appServiceRows[i].Reference);
			}
			return appServices.Count;
		}

		/// <summary>
		/// Read column indexes as we will not be using AlfaDataSetRow.GetString( string) as it is very slow.
		/// </summary>
		internal void ReadColumnIndexes()
		{
			if( dsAppSupport != null)
				iBServicesCol = dsAppSupport.Columns.IndexOf("BusinessServices");
			if( dsAppServices != null)
				iCostCoverageCol = dsAppServices.Columns.IndexOf("CostCoverage");
		}

		/// <summary>
		/// Year bounds come from mmDef, which can differ from calendar years. The loop runs
		/// backwards so that RemoveAt does not skip the row after each one removed. For example, a
		/// row running from mid-year to the next year stays in both years.
		/// </summary>
		internal int GetSupportRows( int iYear)
		{
			DateTime startYear = mmDef.GetYearStart(iYear);
			DateTime endYear = mmDef.GetYearEnd(iYear);
			int icStartDate = dsAppSupport.Columns.IndexOf("StartDate");
			int icEndDate = dsAppSupport.Columns.IndexOf("EndDate");
			supRows = dsAppSupport.FindRowsByValue("Object", appRef);
			// Remove rows outside the year.
			for( int i = supRows.Count - 1; i >= 0 ; i--)
			{
				AlfaDataSetRow supRow = supRows[i];
				DateTime startDate = supRow.GetDate( icStartDate) ;
				DateTime endDate = supRow.GetDate( icEndDate);
				if( !((startDate <= endYear) && (endDate >= startYear)))
					supRows.RemoveAt(i);
			}
			return supRows.Count;
		}

		/// <summary>
		/// Same as the overload above, but without the year filter.
		/// </summary>
		internal int GetSupportRows()
		{
			supRows = dsAppSupport.FindRowsByValue("Object", appRef);
			return supRows.Count;
		}

		// Returns the support cost per row in the cost types refArray
		internal AlfaRealArray GetSupportCostsThroughServices( int iYear)
		{
			AlfaRealArray costs = new AlfaRealArray();
			for( int i = 0; i < costTypeRefs.Count; i ++)
				costs.Add(0);
			int supRow = supRows.IndexOf(supportRef);
			if( supRow == -1)
				return costs;
			// An empty BusinessServices list means the support row covers all of the object's
			// services.
			AlfaRefArray refs = supRows[supRow].GetRefArray( iBServicesCol);
			if( refs.Count == 0)
				refs.Set( appServices);
			for( int i = 0; i < refs.Count; i ++)
			{
				AlfaReference serviceRef = refs[i];
				AlfaDataSetRow serviceRow = appServiceRows.FindRowByReference( serviceRef);
				if( serviceRow == null)
					continue;
				// nSups counts this year's support rows that cover this service, using the same
				// empty-means-all rule.
				int nSups = 0;
				for( int iTemp = 0; iTemp < supRows.Count; iTemp ++)
				{
					AlfaRefArray refsTemp = supRows[iTemp].GetRefArray( iBServicesCol);
					if( refsTemp.Count == 0)
						refsTemp = appServices;
					if( refsTemp.IndexOf(serviceRef) != -1)
						nSups ++;
				}
				double costCoverage = serviceRow.GetReal( iCostCoverageCol);
				if( costCoverage == double.MinValue)
					costCoverage = 0;
				// An unset or zero CostCoverage adds nothing for that service.
				if( ( nSups > 0) && ( costCoverage > 0))
				{
					double sum = 0;
					for( int i1 = 0; i1 < costTypeRefs.Count; i1 ++)
					{
						double value = costsHash.GetValue( appRef, monetaryCodeId, iYear, costTypeRefs[i1]);
						if( value == double.MinValue || value == 0)
							continue;
						// For example, a cost of 1000 at 50 percent coverage shared by 2 support
						// rows adds 250 for that cost type.
						value = value * (costCoverage / 100) / nSups;
						sum += value;
						costs[ i1] = costs[ i1] + value;
					}
				}
			}
			return costs;
		}

		/// <summary>
		/// Splits each cost type's yearly value equally over the support rows left by
		/// GetSupportRows, for example 900 over 3 rows gives 300. A count of 0 is treated as 1 to
		/// avoid dividing by zero.
		/// </summary>
		internal AlfaRealArray GetSupportCostsThroughCount( int iYear)
		{
			int count = supRows.Count;
			if( count == 0)
				count = 1;
			AlfaRealArray supportCosts = new AlfaRealArray();
			for( int i = 0; i < costTypeRefs.Count; i ++)
				supportCosts.Add(0);
			for( int i = 0; i < costTypeRefs.Count; i ++)
			{
				double value = costsHash.GetValue( appRef, monetaryCodeId, iYear, costTypeRefs[i]);
				if( value == double.MinValue || value == 0)
					continue;
				value /= count;
				supportCosts[ i] = value;
			}
			return supportCosts;    		
		}    
	}
}

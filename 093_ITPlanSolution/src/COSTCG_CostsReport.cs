/*
 * Builds a cost data set for a cost-centre group hierarchy and hands it to the presentation
 * object. OnGetData reads an optional cost centre, a start and end year and a currency from the
 * context object. It fills in missing or unparsable years with defaults and configures a
 * CostCentreCostManager with the visible monetary codes. The result of
 * CreateGroupHierarchyCostDataSet is assigned to anObject.DataSet, and any exception is stored in
 * anObject.ErrorState instead of being thrown. The two protected helpers create rows that have the
 * data set's column layout but are not left in it.
 */
using System;
using System.Data;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	////////////////////////////////////////////////////
	// COSTCG_CostsReport
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class COSTCG_CostsReport : AlfaExecutable
	{
		public COSTCG_CostsReport()
		{
		}

		////////////////////////////////////////////////////////////////////////////////////////
		// OnGetData
		//
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				CostCentreCostManager xManager = null;
				// int.MinValue marks a year that was not supplied or could not be parsed; the
				// defaulting steps below test for it.
				int nStartYear = int.MinValue;
				int nEndYear = int.MinValue;
				AlfaReference costCentreRef = AlfaReference.Empty;

				MonetaryManagerDef monetaryDef = MonetaryManagerDef.GetDefinition(Cntx);
				xManager = new CostCentreCostManager(Cntx);

				// A failed cost centre lookup is swallowed, so costCentreRef stays
				// AlfaReference.Empty.
				try
				{
					costCentreRef = Cntx.GetRefValue(anObject.ContextReference, "CostCentre");
				}
				catch
				{
				}

				string sStartYear = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
				if (sStartYear != "")
				{
					try
					{
						nStartYear = int.Parse(sStartYear);
					}
					catch
					{
					}
				}
				string sEndYear = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
				if (sEndYear != "")
				{
					try
					{
						nEndYear = int.Parse(sEndYear);
					}
					catch
					{
					}
				}

				// Defaults: with no years, the range is the current year to three years later.
				// With only EndPoint parsed as N, the start becomes N-1. With only StartPoint
				// parsed as N, the end becomes N+3.
				if (nStartYear == int.MinValue)
				{
					if (nEndYear == int.MinValue)
					{
						nStartYear = DateTime.Today.Year;
					}
					else
					{
						nStartYear = nEndYear - 1;
					}
				}
				if (nEndYear == int.MinValue)
				{
					nEndYear = nStartYear + 3;
				}
				// Clamps an inverted range to a single year; for example, start 10 and end 8
				// becomes 10..10.
				if (nEndYear < nStartYear)
				{
					nEndYear = nStartYear;
				}

				xManager.StartYear = nStartYear;
				xManager.EndYear = nEndYear;

				xManager.MonetaryCode = monetaryDef.CostCentreCosts.GetVisibleMonetaryCodes();
				xManager.NameColumnInfo = true;
				AlfaReference currencyRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
				AlfaDataSet ds = xManager.CreateGroupHierarchyCostDataSet
					(anObject.BaseReference, costCentreRef, currencyRef) as AlfaDataSet;
					
				anObject.DataSet = ds;
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

		////////////////////////////////////////////////////////////////
		// CreateCategoryRow
		////////////////////////////////////////////////////////////////
		protected AlfaDataSetRow CreateCategoryRow(AlfaDataSet ds, string aName)
		{
			// AddEmptyRow appends a row shaped to the data set's columns. The last row, which is
			// the one just appended, is then removed, so the caller gets a detached row that it
			// must add itself.
			AlfaDataSetRow newRow = ds.AddEmptyRow() as AlfaDataSetRow;
			ds.Rows.RemoveAt(ds.Count - 1);

			// The row is styled as a category row, and its first value holds the caption aName.
			newRow.RowInfo = DSStyle.GetCategoryInfo(ds);
			newRow.Values[0].Set(aName);

			return newRow;
		}


		////////////////////////////////////////////////////////////////
		// CreateEmptyRow
		////////////////////////////////////////////////////////////////
		protected AlfaDataSetRow CreateEmptyRow(AlfaDataSet ds)
		{
			AlfaDataSetRow newRow = ds.AddEmptyRow() as AlfaDataSetRow;
			ds.Rows.RemoveAt(ds.Count - 1);

			return newRow;
		}

	}
}

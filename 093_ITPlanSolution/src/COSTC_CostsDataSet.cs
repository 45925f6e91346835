/*
 * Builds the cost data set for one object over a range of years and publishes that range for other
 * handlers. It reads StartPoint, EndPoint and Currency from the context object. The years get
 * defaults, and the currency falls back to the base object's own Currency. The manager's
 * CreateCostDataSet result is captioned and assigned to anObject.DataSet; errors go to ErrorState.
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
	// COSTC_CostsDataSet
	////////////////////////////////////////////////////
	[AlfaClass("PresentationObjectHandler")]
	public class COSTC_CostsDataSet : AlfaExecutable
	{
		public COSTC_CostsDataSet()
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
				int nStartYear = int.MinValue;
				int nEndYear = int.MinValue;
				// Both parses share one try block. If StartPoint fails, EndPoint is never parsed
				// and defaults to start+3 even when it is valid.
				try
				{
					nStartYear = int.Parse(Cntx.GetStrValue(anObject.ContextReference, "StartPoint"));
					nEndYear = int.Parse(Cntx.GetStrValue(anObject.ContextReference, "EndPoint"));
				}
				catch
				{
				}

				if (nStartYear == int.MinValue)
				{
					nStartYear = DateTime.Today.Year;
				}
				if (nEndYear == int.MinValue)
				{
					nEndYear = nStartYear + 3;
				}
				if (nEndYear < nStartYear)
				{
					nEndYear = nStartYear;
				}

				AlfaReference currencyRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
				MonetaryManagerDef monetaryDef = MonetaryManagerDef.GetDefinition(Cntx);
				CostCentreCostManager xManager = new CostCentreCostManager(Cntx);
				xManager.MonetaryCode = monetaryDef.CostCentreCosts.GetVisibleMonetaryCodes();
				xManager.StartYear = nStartYear;
				xManager.EndYear = nEndYear;
				xManager.NameColumnInfo = false;
				// With no currency chosen in the context, the base object's Currency is used.
				if (currencyRef.IsEmpty)
				{
					currencyRef = Cntx.GetRefValue(anObject.BaseReference, "Currency");
				}
				AlfaDataSet ds = xManager.CreateCostDataSet
					(anObject.BaseReference,	// aRef
					true,	// bAllObject
					true,	// bAllocatedObject
					currencyRef
					) as AlfaDataSet;

				// The globals are set before the null check, so later handlers see the range even
				// when no data set was produced.
				anObject.Globals["CostStartYear"] = nStartYear;
				anObject.Globals["CostEndYear"] = nEndYear;

				if (ds == null)
					return;

				// The caption is the translated "Costs for" followed by the display image of the
				// base object.
				ds.Caption = SolTr.Translate("Costs for") + " " + Cntx.GetInstanceImage(anObject.BaseReference);
				anObject.DataSet = ds;
			}
			catch (Exception x)
			{
				anObject.ErrorState.Set(x, AppError.Error);
			}
		}

	}
}

/*
 * Builds the lifecycle-cost table for a data-set view. It reads the cost types from the context
 * and turns the base object's StartDate and EndDate into a fiscal-year range, using today when a
 * date is unset. It then asks the monetary object manager for that object's costs over those
 * years, in the context currency when one is given. The data set is cleared first, so an early
 * return leaves the view empty.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_LifecycleCostsDataSet : AlfaExecutable
	{
		public ICTO_LifecycleCostsDataSet ()
		{
		}

		#region Executable Methods


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				
				MonetaryManagerDef monetaryDef = MonetaryManagerDef.GetDefinition(Cntx);
				
				AlfaRefArray costTypes = Cntx.GetRefArrayValue(anObject.ContextReference, "CostTypes");
				if (costTypes.Count == 0)
					return;
					
				DateTime dt = Cntx.GetDateTimeValue(anObject.BaseReference, "StartDate");
				if (dt == DateTime.MinValue)
					dt = DateTime.Today;

				DateTime dt2 = Cntx.GetDateTimeValue(anObject.BaseReference, "EndDate");
				if (dt2 == DateTime.MinValue)
					dt2 = DateTime.Today;
					
				// The dates are swapped so fromYear never exceeds toYear, even when EndDate lies
				// before StartDate.
				if (dt > dt2)
				{
					DateTime dtTmp = dt;
					dt = dt2;
					dt2 = dtTmp;
				}
					
					
				int fromYear = monetaryDef.GetFiscalYear(dt);
				int toYear = monetaryDef.GetFiscalYear(dt2);
                				
				MonetaryObjectManager monetaryManager = new MonetaryObjectManager(Cntx);
				
				AlfaReference objCurrency = Cntx.GetRefValue(anObject.ContextInstance, "Currency");  
				if (!objCurrency.IsEmpty)
					monetaryManager.SetDefaultCurrency(objCurrency);
							
				AlfaDataSet dsResult = (AlfaDataSet)monetaryManager.GetICTObjectLifecycleCosts(anObject.BaseReference, costTypes, fromYear, toYear);
								
				anObject.DataSet = dsResult;
				
				
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		#endregion
	}
}

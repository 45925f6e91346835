/*
 * Edits a project's business case through a BusinessCaseManager. OnEnterView initialises the
 * manager, stores its tax rate and cost of capital on the base object, builds the presentation
 * data set, calculates it and writes the results back. Both data handlers share dsBusinessCase and
 * create it if entry did not. The Calculate button re-reads the rates from the object and
 * recalculates, and a confirmed exit recalculates before saving costs, comments and values.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRJ_BusinessCaseEditorHandler : AlfaExecutable
	{
		private BusinessCaseManager manager = null;
		private AlfaDataSet dsBusinessCase = null;

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try 
			{
				manager = new BusinessCaseManager(Cntx);
				// The "Simple" view parameter turns off calculated values in the manager.
				if(aView.Parameters == "Simple")
				{
					manager.UseCalculatedValues = false;
				}
				manager.Init(aView.BaseReference);
				manager.InitContextCommentManager();

				// The rates are put on the base object so the view can show and edit them;
				// OnCalculate reads them back from there.
				Cntx.PutValue(aView.BaseReference, "TaxRate", manager.TaxRate);
				Cntx.PutValue(aView.BaseReference, "CostOfCapital", manager.CostOfCapital);
				dsBusinessCase = manager.CreatePresentationDataSet(false, true);
				// Fill the row values
				manager.Calculate(dsBusinessCase);
				// Fill the calculated column values
				manager.PutValues(aView.BaseReference);

				// The currency symbol is shown in controls cur1 and cur2; a missing control is
				// skipped.
				AlfaStrArray strues = new AlfaStrArray("cur1,cur2", ',');
				for(int i = 0; i < strues.Count; i++)
				{
					IAlfaControl ctrl = aView.FindControl(strues[i]);
					if(ctrl != null)
						ctrl.Data = manager.DefaultCurrency.Symbol;
				}
			}
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCostTableOld(IAlfaView aView, IAlfaControl aCtrl) 
		{
			try 
			{ 
				((AlfaControl)aCtrl).ClearData();
				// If entry failed before building the data set, it is built here; if the manager
				// itself is null, the exception is reported.
				if(dsBusinessCase == null)
					dsBusinessCase = manager.CreatePresentationDataSet(false, true);

				aCtrl.DataSet = dsBusinessCase;
			}
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetCostTable(AlfaPresentationDataSet anObject) 
		{
			try 
			{
				anObject.HasToolBar = false;
				if(dsBusinessCase == null)
					dsBusinessCase = manager.CreatePresentationDataSet(false, true);

				anObject.DataSet = dsBusinessCase;
			}
			catch(Exception e) 
			{
				anObject.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			try 
			{
				if(!bRes)
					return;
				if(dsBusinessCase == null)
					return;

				// Calculation runs first so the costs, comments and values saved from the data set
				// are current.
				manager.Calculate(dsBusinessCase);
				manager.SetCostsFromDataSet(aView.BaseReference, dsBusinessCase);
				manager.SetCommentsFromDataSet(dsBusinessCase);
				manager.PutValues(aView.BaseReference);
			}
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnCalculate(IAlfaView aView, IAlfaControl aCtrl)
		{
			try 
			{
				if(dsBusinessCase == null)
					return;
				// Rates are read from the object, not from the manager, so edits the user made in
				// the view take effect.
				manager.TaxRate = Cntx.GetRealValue(aView.BaseReference, "TaxRate");
				manager.CostOfCapital = Cntx.GetRealValue(aView.BaseReference, "CostOfCapital");
				manager.Calculate(dsBusinessCase);
				manager.PutValues(aView.BaseReference);
			}
			catch(Exception e) 
			{
				aView.ErrorState.Set(e, AppError.None);
			}
		}
	}
}

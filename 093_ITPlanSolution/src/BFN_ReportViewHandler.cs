/*
 * Fills a control's list with the prioritization schemes configured for the class named in the
 * control's parameter, and keeps the view's chosen scheme in its context. The stored choice is
 * restored, or the first row is used, and it is written back so later reads find a defined scheme.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for BFN_ReportViewHandler.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class BFN_ReportViewHandler : ObjectGroupPortfolioViewHandler
	{
		public BFN_ReportViewHandler()
		{
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetPrioritizationSchemas(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Some kind of organization class must be defined...
				string className = aCtrl.Parameters;
				// An empty parameter raises an error that the catch block reports on the view's
				// error state, and no list is built.
				if (className == "")
					throw new AlfaSolutionException(SolTr.Translate("The parameter of the control must define a class name for the prioritization scheme."));

				ClassConfigurationManager confMgr = new ClassConfigurationManager(Cntx);
				AlfaRefArray confRefs = confMgr.GetConfRefArray(className, "PrioritizationSchemes");
				
				if (confRefs.Count == 0)
					return;

                aCtrl.DataSet = Cntx.GetDataSet(confRefs, "Name", "Name");
				if (aCtrl.DataSet.Count == 0)
					return;

				// Get the current view...
				AlfaReference aRef = Cntx.GetRefValue(aView.ContextReference, "PrioritizationScheme");
				// When no scheme is stored yet, the first row becomes the selection. For example,
				// a fresh view with schemes A and B selects A and stores A's reference.
				if (aRef.IsEmpty)
				{
					aCtrl.DataSet.Select(0, true);
					aRef = aCtrl.DataSet[0].Reference;
				}
				else
					aCtrl.DataSet.Select(aRef, true);
				Cntx.PutValue(aView.ContextReference, "PrioritizationScheme", aRef);
			}
			catch (Exception e)	
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}

/*
 * Shows the documents of the control being evaluated, whose reference comes from the
 * CMPL_EvalControl global variable rather than the view's base reference. While the reference is
 * unchanged, the cached mainDataSet is reused.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPL_EvalControlDocuments : ObjectDocumentsDataSet
	{
		private AlfaReference baseRef = AlfaReference.Empty;

		public CMPL_EvalControlDocuments() : base()
		{
		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			AlfaReference bRef = anObject.BaseReference;

			try
			{
				anObject.DataSet = null;

				AlfaReference evalRef = (AlfaReference)ComplianceManager.GetGlobalVar(Cntx, "CMPL_EvalControl");
				if (evalRef == null)
					return;

				if (evalRef.Equals(baseRef))
				{
					anObject.DataSet = mainDataSet;
					ReadDefinition(anObject);
					CheckPOButtons(anObject);
					CreateDataSetInfo();
					return;
				}

				// A new reference drops the cache, so the base class reloads for it.
				baseRef = evalRef;
				mainDataSet = null;

				anObject.SetBaseReference(evalRef);
				base.OnGetData(anObject);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				// Restores the caller's base reference on every path, including early returns.
				anObject.SetBaseReference(bRef);
			}
		}
	}
}

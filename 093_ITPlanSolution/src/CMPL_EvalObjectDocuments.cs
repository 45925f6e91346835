/*
 * Shows the documents of the object under evaluation, taken from the CMPL_EvalObject global
 * variable rather than the view's base reference.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPL_EvalObjectDocuments : ObjectDocumentsDataSet
	{
		private AlfaReference baseRef = AlfaReference.Empty;

		public CMPL_EvalObjectDocuments() : base()
		{
		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			AlfaReference bRef = anObject.BaseReference;

			try
			{
				// Cleared first so that a missing global variable or an exception leaves the view
				// empty.
				anObject.DataSet = null;

				AlfaReference objRef = (AlfaReference)ComplianceManager.GetGlobalVar(Cntx, "CMPL_EvalObject");
				if (objRef == null)
					return;

				// Same reference as the last load: reuse the cached data set and only rebuild the
				// definition, buttons and column info.
				if (objRef.Equals(baseRef))
				{
					anObject.DataSet = mainDataSet;
					ReadDefinition(anObject);
					CheckPOButtons(anObject);
					CreateDataSetInfo();
					return;
				}

				baseRef = objRef;
				mainDataSet = null;

				anObject.SetBaseReference(objRef);
				base.OnGetData(anObject);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
			finally
			{
				anObject.SetBaseReference(bRef);
			}
		}
	}
}

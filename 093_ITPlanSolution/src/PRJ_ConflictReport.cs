/*
 * Shows the check-in report of the base solution against the one project chosen in the context's
 * CompareProject field; with no project chosen, the view stays empty.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_ConflictReport : AlfaExecutable
	{
		public PRJ_ConflictReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				AlfaReference solReference = anObject.BaseReference;
				AlfaReference prjReference = Cntx.GetRefValue(anObject.ContextReference, "CompareProject");
				if (prjReference.IsEmpty)
				{
					return;
				}
				// The report takes a list of projects; here it holds only the compared one.
				AlfaRefArray alRefs = new AlfaRefArray(prjReference);
				anObject.DataSet = ArchitecturePlanManager.SolutionCheckInReport(Cntx, solReference, alRefs);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}

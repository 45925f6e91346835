/*
 * Manages the objects contributing to a service contract template: ServiceContractManager builds
 * the grid, creates a contribution object for an added reference and deletes it when its row is
 * detached.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SCONT_ContributingObjectsDataSet : AlfaExecutable
	{
		public SCONT_ContributingObjectsDataSet()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = ServiceContractManager.CreateSCTContributionDataSet(Cntx, anObject.BaseReference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Grid rows are keyed by contributing object, so an object already shown is not
				// added twice.
				if(((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference) != -1)
					return;
				
				ServiceContractManager.CreateSCTContributionObject(Cntx, anObject.BaseReference, anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The lookup uses the currently loaded grid; an unlisted reference is ignored.
				int index = ((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference);
				if(index != -1)
				{
					// The SCO column holds the contribution object itself, which is deleted; the
					// contributing object is left untouched.
					AlfaReference cont = ((PageableDataSetBasedPO)anObject).DataSet.GetReference(index, "SCO");
					ServiceContractManager.DeleteSCTContributionObject(Cntx, cont);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
	}
}

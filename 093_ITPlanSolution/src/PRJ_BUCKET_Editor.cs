/*
 * Offers all BUCKET rows (ID and Name) for selection and, on confirmed exit, creates one
 * ProjectBucketAllocation with Allocation 0 for each selected bucket, linked to the activator's
 * base project.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRJ_BUCKET_Editor: AlfaExecutable
	{
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetSourceObjects(AlfaPresentationDataSet anObject)
		{
			AlfaSql sql = new AlfaSql("BUCKET", "ID,Name", "");
			AlfaDataSet rateDS = Cntx.GetDataSet(sql);
			anObject.DataSet = rateDS;
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if(!bRes)
				return;
			// These handlers have no try/catch, so a failed lookup or creation propagates to the
			// caller.
			AlfaRefArray refArray = aView.GetControlDataSet("Presentation1").GetSelection();
			AlfaReference projectRef = aView.Activator.BaseReference;
			foreach(object rateRef in refArray)
			{
				AlfaInstance allocation = Cntx.CreateInstance("ProjectBucketAllocation");
				if(allocation == null)
					throw new AlfaSolutionException(SolTr.Translate("Cannot create an object of the class ProjectBucketAllocation."));

				allocation.PutValue("Bucket", rateRef);
				allocation.PutValue("Project", projectRef);
				allocation.PutValue("Allocation", 0);
				// The project's bucket allocation is updated after every new allocation, once per
				// selected bucket; with no selection nothing is created or updated.
				ProjectManager.UpdateBucketAllocation(Cntx, projectRef);
			}
		}
	}
}

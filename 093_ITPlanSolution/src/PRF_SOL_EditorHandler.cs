/*
 * Edits a peripheral within a project. It fills the ICT object list with the project's as-is ICT
 * objects, and on a confirmed exit it fills a newly created peripheral from its base peripheral.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Linq;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class PRF_SOL_EditorHandler : ArtifactEditorHandler
	{
		public PRF_SOL_EditorHandler()
		{
		}
		[AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
		public virtual void OnGetICTObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The current ICTObject is added even if it is not among the project's as-is
				// objects, so the selection below can still find it.
				AlfaReference basePeriph = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
				AlfaReference aProj = Cntx.GetRefValue(aView.BaseReference, "Project");
				AlfaRefArray ictObjs = ArchitecturePlanManager.GetAsIsICTObjects(Cntx, aProj);
				if (!basePeriph.IsEmpty)
				{
					ictObjs.Adjoin(basePeriph);
				}
				AlfaDataSet ds = Cntx.GetDataSet(ictObjs, "Name", "Name");
				// Adds an empty first row to the list before selecting the current reference,
				// which may be empty.
				ds.InsertRow(0);
				ds.Select(basePeriph, true);
				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
		[AlfaMethodAttribute("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;
			base.OnExitView(aView, bRes);
			if (aView.ErrorState.IsError)
			{
				return;
			}
			try
			{
				// Copying happens only for new instances that have a non-empty Base and are not
				// flagged Deleted. The Updating flag chooses between CopyUpdatingPeripheral and
				// CopyPeripheral.
				if (Cntx.IsInstanceNew(aView.BaseReference))
				{ // update peripheral
					AlfaReference baseRef = Cntx.GetRefValue(aView.BaseReference, "Base");
					bool bDeleted = Cntx.GetBoolValue(aView.BaseReference, "Deleted");
					if (!baseRef.IsEmpty && bDeleted == false)
					{
						if (Cntx.GetBoolValue(aView.BaseReference, "Updating") == true)
						{
							ArchitecturePlanManager.CopyUpdatingPeripheral(Cntx, baseRef, aView.BaseReference);
						}
						else
						{
							ArchitecturePlanManager.CopyPeripheral(Cntx, baseRef, aView.BaseReference);
						}
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
	}
}

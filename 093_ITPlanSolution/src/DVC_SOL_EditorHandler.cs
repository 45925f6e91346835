/*
 * Handles the editor of a device in a solution. OnGetICTObjects fills a picker with the project's
 * as-is ICT objects plus the currently assigned one. On a confirmed exit, after the base handler
 * succeeds, a newly created device that names a Base device and is not marked Deleted receives
 * that device's data. Depending on the Updating flag, either an updating copy or a plain copy is
 * made.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Cryptography;
namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class DVC_SOL_EditorHandler : ArtifactEditorHandler
	{

		public DVC_SOL_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetICTObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
				AlfaReference project = Cntx.GetRefValue(aView.BaseReference, "Project");
				AlfaRefArray objectList = ArchitecturePlanManager.GetAsIsICTObjects(Cntx, project);
				if (!objectRef.IsEmpty)
				{
					// The currently assigned object is added so it can still be selected even when
					// the project's as-is list lacks it.
					objectList.Adjoin(objectRef);
				}

				AlfaDataSet ds = Cntx.GetDataSet(objectList, "Name", "Name");
				// Inserts a row at position 0 ahead of the objects before the current reference is
				// selected.
				ds.InsertRow(0);
				ds.Select(objectRef, true);

				aCtrl.DataSet = ds;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
			{
				return;
			}
			base.OnExitView(aView, bRes);
			// Stops if the base exit logic reported an error, so no copy is made on top of a
			// failed save.
			if (aView.ErrorState.IsError)
			{
				return;
			}

			try
			{
				// Copying happens only for instances that are still new, so reopening an existing
				// device never copies again.
				if (Cntx.IsInstanceNew(aView.BaseReference))
				{
					AlfaReference baseDevice = (Cntx.GetRefValue(aView.BaseReference,
															"Base"));
					bool deleted = Cntx.GetBoolValue(aView.BaseReference,
															"Deleted");

					if (!baseDevice.IsEmpty && !deleted)
					{
						if (Cntx.GetBoolValue(aView.BaseReference, "Updating"))
						{
							ArchitecturePlanManager.CopyUpdatingDevice(Cntx, baseDevice, aView.BaseReference);
						}
						else
						{
							ArchitecturePlanManager.CopyDevice(Cntx, baseDevice, aView.BaseReference);
						}
					}
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error | AppError.Error);
			}
		}
	}
}

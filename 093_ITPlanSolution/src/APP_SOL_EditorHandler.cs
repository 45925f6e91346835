using System;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;


namespace ITPlanSolution
{
/// <summary>
/// Summary description for APP_SOL_EditorHandler.
/// </summary>
[AlfaClass("EditorHandler")]
public class APP_SOL_EditorHandler : ArtifactEditorHandler
{
	/// <summary>
	/// Snapshot of the name taken on entering the view; compared on exit to decide whether
	/// dependents need the rename update.
	/// </summary>
	private AlfaValue oldName;
	private string oldVersion = "";

	public APP_SOL_EditorHandler()
	{
	}

	[AlfaMethod("EditorHandler", "OnEnterView")]
	public override void OnEnterView(IAlfaView aView)
	{
		base.OnEnterView(aView);

		try
		{
			// The name is copied so later edits to the instance during the view cannot change the
			// snapshot that OnExitView compares against.
			oldName = Cntx.GetValue(aView.BaseReference, "Name").GetCopy();
			oldVersion = Cntx.GetStrValue(aView.BaseReference, "Version");
		}
		catch (Exception ex)
		{
			aView.ErrorState.Set(ex, AppError.None);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetControlData")]
	public virtual void OnGetICTObjects(IAlfaView aView, IAlfaControl aCtrl)
	{
		try
		{
			AlfaReference appRef = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
			AlfaReference projRef = Cntx.GetRefValue(aView.BaseReference, "Project");
			AlfaRefArray ictRefs = ArchitecturePlanManager.GetAsIsICTObjects(Cntx, projRef);
			if (!appRef.IsEmpty)
			{
				ictRefs.Adjoin(appRef);
			}
			AlfaDataSet ds = Cntx.GetDataSet(ictRefs, "Name", "Name");
			// An empty first row lets the user pick no ICT object; the current one is added to the
			// as-is list above so it stays selectable.
			ds.InsertRow(0);
			ds.Select(appRef, true);
			aCtrl.DataSet = ds;
		}
		catch (Exception ex)
		{
			aView.ErrorState.Set(ex, AppError.None);
		}
	}

	[AlfaMethod("EditorHandler", "OnExitView")]
	public override void OnExitView(IAlfaView aView, bool bRes)
	{
		// A cancelled dialog skips the base handling and all copying or renaming.
		if (!bRes)
		{
			return;
		}

		base.OnExitView(aView, bRes);

		// Dependencies are only created or renamed when the base save reported no error.
		if (aView.ErrorState.IsError)
		{
			return;
		}

		try
		{
			// New instances get dependencies copied or a default platform, while existing ones are
			// only checked for a rename.
			if (Cntx.IsInstanceNew(aView.BaseReference))
			{
				AlfaReference baseAppRef = Cntx.GetRefValue(aView.BaseReference, "Base");
				bool bDeleted = Cntx.GetBoolValue(aView.BaseReference, "Deleted");
				// this application is migrated copy or platform
				if (!baseAppRef.IsEmpty)
				{
					// if application is deleted, there is nothing to copy
					if (!bDeleted)
					{
						// this application will be updated
						// all dependencies are created for the migrated application
						// except for modifications created within the current version
						// they are transfered to the new updated version
						if (Cntx.GetBoolValue(aView.BaseReference, "Updating"))
						{
							ArchitecturePlanManager.CopyUpdatingApplication(Cntx, baseAppRef, aView.BaseReference, null);
						}
						else
						{
							// normal migration
							ArchitecturePlanManager.CopyApplication(Cntx, baseAppRef, aView.BaseReference);
						}
					}
				}
				else
				{
					// this application is new
					// environment and infrastructure platform should be created
					PlatformManager.CreateDefaultPlatform(Cntx, aView.BaseReference);
				}
			}
			else
			{
				AlfaValue newName = Cntx.GetValue(aView.BaseReference, "Name");
				string newVersion = Cntx.GetStrValue(aView.BaseReference, "Version");
				// application name or version has changed
				// all dependencies should be updatet with the new parent name
				if (!AlfaTrValue.CompareValues(newName, oldName, null, null, false) || 
					newVersion != oldVersion)
				{
					ApplicationManager.ChangeApplicationName(Cntx, aView.BaseReference);
				}
			}
		}
		catch (Exception ex)
		{
			aView.ErrorState.Set(ex, AppError.None);
		}
	}
}
}

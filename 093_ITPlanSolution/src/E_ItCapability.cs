/*
 * Editor handlers for IT capability records. The capability handler gives a record a level ID when
 * it opens without one and updates the level number after a confirmed save. The usage handler
 * works in three steps. On entry it builds display strings and a candidate list of details. It
 * hands these to controls on request. On a confirmed exit it brings the Details relation in line
 * with the user's selection. Its fields are filled only in OnEnterView and read by OnGetData and
 * OnExitView, so entry must run first. The IT map handler locks two combo boxes once a map already
 * exists.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ITCAP_EditorHandler : ArtifactEditorHandler
	{
		public ITCAP_EditorHandler()
			: base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			// The base entry logic runs first. A level ID is then created only when the stored
			// LevelID is an empty string, so records that already have one keep it.
			base.OnEnterView(aView);

			try
			{
				if (Cntx.GetStrValue(aView.BaseReference, "LevelID") == "")
				{
					ITCapabilityManager.CreateLevelID(Cntx, aView.BaseReference);
				}
			}
			catch (Exception anException)
			{
				// Errors are recorded on the view's error state instead of being thrown, so the
				// editor can report them without the exception leaving the handler.
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			base.OnExitView(aView, bRes);

			// If an error is already recorded on the view, the level number is not updated.
			if (aView.ErrorState.IsError)
			{
				return;
			}

			// Ако не е натиснат бутона Запиши просто връщаме контрол
			if (!bRes)
			{
				return;
			}

			try
			{
				CommonUtil.UpdateLevelIDNum(Cntx, aView.BaseReference);
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}
	}

	[AlfaClass("EditorHandler")]
	public class ITCAP_Usage_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Holds the Component, StandardPlatform and VendorProduct rows linked to this usage's
		/// technology. It stays null when none match, and both OnGetData and OnExitView test for
		/// that.
		/// </summary>
		AlfaDataSet dsDetails = null;
		/// <summary>
		/// These display strings are built once on entry and passed unchanged to the matching
		/// controls by OnGetData.
		/// </summary>
		string capability = "";
		string technology = "";
		string location = "";
		string type = "";

		public ITCAP_Usage_EditorHandler()
			: base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// One query reads the usage record with its related capability, technology and
				// location fields. An empty result leaves every field at its default.
				AlfaDataSet ds = Cntx.GetDataSet(aView.BaseReference, "Capability.LevelID,Capability.Name,Technology,Technology.Name,Technology.Version,Location.Name,Type,Details", "");
				if (ds.Count == 0)
				{
					return;
				}

				capability = ds.GetCombinedString(0, "Capability.LevelID,Capability.Name", " ", true);
				// The technology name and version are joined by " v.", so a name DB with version 5
				// reads "DB v.5".
				technology = ds.GetCombinedString(0, "Technology.Name,Technology.Version", " v.", true);
				location = ds.GetString(0, "Location.Name");

				// Stored Type codes 0, 1 and 2 map to the translated labels Current, Plan and
				// Strategy. Any other code shows Unknown.
				int uType = ds.GetInt(0, "Type");
				if (uType == 0)
				{
					type = SolTr.Translate("Current");
				}
				else if(uType == 1)
				{
					type = SolTr.Translate("Plan");
				}
				else if (uType == 2)
				{
					type = SolTr.Translate("Strategy");
				}
				else
				{
					type = SolTr.Translate("Unknown");
				}

				AlfaReference techRef = ds.GetReference(0, "Technology");
				// Each of the three classes is searched for items whose Technologies set contains
				// this technology. Every non-empty result is added to dsDetails, so the list spans
				// all three classes.
				AlfaStrArray classes = new AlfaStrArray("Component,StandardPlatform,VendorProduct", ',');
				for (int i = 0; i < classes.Count; i++)
				{
					AlfaSql sql = new AlfaSql(classes[i], "Name,Version", "Name,Version");
					sql.Where = "Technologies CONTAINSOR '" + techRef + "'";
					AlfaDataSet dsTmp = Cntx.GetDataSet(sql);
					if (!AlfaDataSet.IsNullOrEmpty(dsTmp))
					{
						if (dsDetails == null)
						{
							dsDetails = dsTmp;
						}
						else
						{
							dsDetails.AddDataSet(dsTmp, false);
						}
					}
				}

				if (dsDetails != null)
				{
					AlfaRefArray detailsRefs = ds.GetRefArray(0, "Details");
					// Rows already linked through Details are marked selected, so the control
					// opens showing the saved choice.
					dsDetails.Select(detailsRefs, true);
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				switch (aCtrl.Name)
				{
					case "Capability":
						aCtrl.Data = capability;
						break;
					case "Technology":
						aCtrl.Data = technology;
						break;
					case "Location":
						aCtrl.Data = location;
						break;
					case "Type":
						aCtrl.Data = type;
						break;
					case "Details":
						// When no candidate rows were found, the Details control receives no
						// dataset.
						if (dsDetails != null)
						{
							aCtrl.DataSet = dsDetails;
						}
						break;
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes) // reject
			{
				return;
			}

			try
			{
				if (dsDetails != null)
				{
					AlfaRefArray selRefs = dsDetails.Selection;
					AlfaRefArray dbRefs = Cntx.GetRefArrayValue(aView.BaseReference, "Details");

					// Only the differences are written. Example: saved {A,B} and selected {B,C}
					// add C, remove A and leave B untouched.
					AlfaRefArray forAdd = selRefs.Difference(dbRefs);
					for (int i = 0; i < forAdd.Count; i++)
					{
						Cntx.AddRelation(aView.BaseReference, "Details", forAdd[i]);
					}

					AlfaRefArray forRemove = dbRefs.Difference(selRefs);
					for (int i = 0; i < forRemove.Count; i++)
					{
						Cntx.RemoveRelation(aView.BaseReference, "Details", forRemove[i]);
					}
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}
	}

	[AlfaClass("EditorHandler")]
	public class ITMapEditorHandler : AlfaExecutable
	{
		public ITMapEditorHandler()
			: base()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				// Type and master view can be edited only while the map is new. Opening an
				// existing map disables both controls if they are present.
				if (!(Cntx.IsInstanceNew(aView.BaseReference)))
				{
					IAlfaControl ctrl = aView.FindControl("cmbType");
					if (ctrl != null)
					{
						ctrl.Enabled = false;
					}

					ctrl = aView.FindControl("cmbMasterView");
					if (ctrl != null)
					{
						ctrl.Enabled = false;
					}
				}
			}
			catch (Exception anException)
			{
				aView.ErrorState.Set(anException, AppError.Error);
			}
		}
	}
}

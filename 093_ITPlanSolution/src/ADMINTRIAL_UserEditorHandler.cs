/*
 * Two editor handlers for user records. The first extends the user editor for trial use: it fills
 * the profile list with every user profile, ticking those already linked to the edited user, and
 * on confirm brings the PROFILES relation in line with the ticked rows before passing control to
 * the base exit logic; Anonymous users may hold no profiles. The second changes a password,
 * disabling the old-password field when none is set and staying silent when the current account
 * has reached its failed-login limit.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	//************************************
	// Trial User EditorHandler
	// ************************************
	[AlfaClass("EditorHandler")]
	public class ADMINTRIAL_UserEditorHandler:ADMIN_UserEditorHandler
	{
		public ADMINTRIAL_UserEditorHandler()
		{
		}

		#region Event Handlers
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetProfiles(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// Set first, so the flag is raised even when loading the profiles fails below.
				bTrial = true;

				AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME", "NAME");
				AlfaDataSet ds = Cntx.GetDataSet(sql);

				// Profiles already related to the edited object; each row whose reference appears
				// here is marked selected, so the control opens showing the current assignment.
				AlfaRefArray selected = Cntx.GetRefArrayValue(aView.BaseReference, "PROFILES");
				for (int i = 0; i < ds.Count; i++)
				{
					if (selected.Contains(ds[i].Reference))
						ds.Select(i, true);
				}

				aCtrl.DataSet = ds;
			}
			catch(Exception e)
			{
				// A failure is reported on the view instead of propagating, and the control then
				// gets no data.
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			try
			{
				// A cancelled dialog returns here, so neither the relation changes nor
				// base.OnExitView run.
				if (!bRes)
					return;
				
				string userType = aView.GetControlValue("cmbType", true);
				
				bool bAnon = false;
				// The type is compared by the enum member's name as text, so the combo value must
				// be exactly that name.
				if(userType == AlfaCore.UserType.Anonymous.ToString())
				  bAnon = true;
				
				AlfaDataSet dsProfiles = aView.GetControlDataSet("cmbProfiles");
				// With rows present the relation is synced by difference: links not selected are
				// removed, selected ones not yet linked are added, and the rest stay. E.g. linked
				// {A,B} with selection {B,C} removes A and adds C.
				if(!AlfaDataSet.IsNullOrEmpty(dsProfiles))
				{
					AlfaRefArray prof = Cntx.GetRefArrayValue(aView.BaseReference, "PROFILES");
					AlfaRefArray selected = dsProfiles.Selection;
					// Checked before any relation is touched, so an Anonymous user with ticked
					// profiles keeps the stored links unchanged.
					if(bAnon && selected.Count > 0)
						throw new Exception(Tr.Translate("No user profiles can be assigned to Anonymous users."));
					
					for(int i = 0; i < prof.Count; i++)
					{
						if(!selected.Contains(prof[i]))
							Cntx.RemoveRelation(aView.BaseReference, "PROFILES", prof[i]);
					}

					for(int i = 0; i < selected.Count; i++)
					{
						if(!prof.Contains(selected[i]))
							Cntx.AddRelation(aView.BaseReference, "PROFILES", selected[i]);
					}
				}
				else if(bAnon)
				{
					// Without list rows the stored user is checked instead; an Anonymous user who
					// already has executable profiles is rejected, and a user that cannot be read
					// passes.
					AlfaUser user = Cntx.ModelSource.UserManager.ReadUser(aView.BaseReference);
					if((user != null) && user.ExecutableProfiles.Count > 0)
						throw new Exception(Tr.Translate("No user profiles can be assigned to Anonymous users."));
				}

				// Reached only after the profile checks pass; an exception above skips the base
				// exit logic.
				base.OnExitView(aView, bRes);
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}

	//-------------------------------------------------------------------------------------
	// EditorHandler for changing the own password
	//-------------------------------------------------------------------------------------
	[AlfaClass("EditorHandler")]
	public class ADMIN_ChangePasswordEditorHandler : ArtifactEditorHandler
	{
		public ADMIN_ChangePasswordEditorHandler()
		{
		}

		#region Event Handlers
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			try
			{
				// The user is read through a new manager, while the empty-password test uses the
				// model source's manager; with no password set, the old-password field is
				// disabled.
				AlfaUserManager uManager = new AlfaUserManager(Cntx.ModelSource);
				AlfaUser user = uManager.ReadUser(aView.BaseReference);
				if (user != null && Cntx.ModelSource.UserManager.IsUserPasswordEmpty(user.Reference))
				{
					IAlfaControl ctrl = aView.FindControl("OldPwd");
					if (ctrl != null)
						ctrl.Enabled = false;
				}
			}
			catch(Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			AlfaUser user = null;

			try
			{
				if (bRes)
				{
					string oldPassword = aView.GetControlValue("OldPwd", true);
					string newPassword = aView.GetControlValue("NewPwd1", true);
					string checkPassword = aView.GetControlValue("NewPwd2", true);

					AlfaUserManager uManager = new AlfaUserManager(Cntx.ModelSource);
					user = uManager.ReadUser(aView.BaseReference);
					if (user == null)
						throw new AlfaSolutionException(SolTr.Translate("The attempt to change the password has failed.") 
							+ " " + SolTr.Translate("The user cannot be found."));

					// access is granted when the editor was opened from a presentation data set
					bool asccessOK = false;
					// Exact type match, so an activator of a derived type does not grant the flag.
					if (aView.Activator != null && aView.Activator.GetType() == typeof(AlfaPresentationDataSet))
					{
            asccessOK = true;
          }
					// Any failure of this call surfaces as an exception and is handled in the
					// catch below.
					uManager.ChangePassword(user, newPassword, checkPassword, oldPassword, DateTime.Now, true, asccessOK);
				}
			}
			catch(Exception e)
			{
				try
				{
					// Reference strings tell whether the edited user is the one logged in; the
					// limit counts only when MaxFailedLogins is positive, e.g. a limit of 3 and a
					// FailedLoginCount of 3 suppresses the error.
					if (user != null && user.Reference.ToString() == Cntx.ModelSource.User.Reference.ToString()
						&& Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins > 0
						&& user.FailedLoginCount >= Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins)
					{
						// do not show an error if the current user's account is blocked by failed logins
						return;
					}
				}
				catch (Exception checkError)
				{
					// If this check itself fails, its error replaces the original one on the view.
					e = checkError;
				}

				aView.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion
	}
}

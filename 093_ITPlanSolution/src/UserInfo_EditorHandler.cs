/*
 * Handles the user-info editor. On entry it hides the Teams id controls when Teams is disabled,
 * otherwise remembers the current Teams user id, and sets the picture control's visibility from a
 * solution option. On confirmation it validates a non-blank email and clears the stored Teams
 * token data when the Teams id changed. It also reloads the session user when the user edited
 * their own record. Errors in either handler are recorded on the view and not rethrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class UserInfo_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Teams id at entry. It is only set when Teams is enabled and otherwise stays empty.
        /// </summary>
        string oldTeamsId = "";

        #region View Handling

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (bRes == false)
                    return;


                string eMail = Cntx.GetStrValue(aView.BaseReference, "EMail");
                // A null or whitespace-only email skips validation. Otherwise ValidateEMail is
                // called, and if it throws, the error lands in the view's error state.
                if (eMail != null && eMail.Trim() != "")
                {
                    SecurityUtils.ValidateEMail(eMail);
                }
                
                IAlfaControl ctrl = aView.FindControl("txtTeamsId");
                if (ctrl != null)
                {
                    // The id is only compared when its control is shown and editable, so hidden
                    // Teams fields never clear tokens.
                    if (ctrl.Enabled && ctrl.Visible)
                    {
                        string teamsId = Cntx.GetStrValue(aView.BaseReference, "TeamsUserId");
                        if (teamsId == null)
                        {
                            teamsId = "";
                        }
                        // The comparison ignores case, so changing only the letter case keeps the
                        // stored token.
                        if (oldTeamsId.ToLower() != teamsId.ToLower())
                        {
                            // Only if userTeamsId changed Clear stored token;
                            AlfaInstance aInst = Cntx.ModelSource.UserManager.GetUserLoginDetailInstanceForUpdate(aView.BaseReference);
                            Cntx.ClearValue(aInst, "TEAMS_REFRESH_TOKEN");
                            Cntx.ClearValue(aInst, "TEAMS_TOKEN_DATE");
                        }
                    }
                }
                ctrl = aView.FindControl("txtTeamsInternalId");
                if (ctrl != null)
                {
                    if (ctrl.Enabled)
                    {
                        string teamsInternalId = Cntx.GetStrValue(aView.BaseReference, "TeamsUserInternalId");
                    }
                }

                // References are compared as strings. The refresh lets the current session see the
                // edited values.
                if (Cntx.ModelSource.User.Reference.ToString() == aView.BaseReference.ToString())
                {
                    Cntx.ModelSource.User = Cntx.ModelSource.UserManager.RefreshUser(Cntx.ModelSource.User);
                }
            }
			catch (Exception e)
            {
				aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                if (!AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource).TeamsEnabled)
                {
                    IAlfaControl ctrl = aView.FindControl("txtTeamsId");
                    if (ctrl != null)
                    {
                        ctrl.Visible = false;
                    }
                    ctrl = aView.FindControl("txtTeamsInternalId");
                    if (ctrl != null)
                    {
                        ctrl.Visible = false;
                    }
                }
                else
                {
                    oldTeamsId = Cntx.GetStrValue(aView.BaseReference, "TeamsUserId");
                    if (oldTeamsId == null)
                    {
                        oldTeamsId = "";
                    }
                }

                try
                {
                    IAlfaControl ctrl = aView.FindControlByProperty("Picture");
                    if (ctrl is not null)
                    {
                        SolutionOptions _options = SolutionOptionsManager.GetOptions(Cntx);
                        // The picture is shown only when the control is enabled and the solution
                        // option allows it. The empty catch keeps errors here out of the view's
                        // error state.
                        ctrl.Visible = ctrl.Enabled && _options.EnableUserPersonalInfoPictureControl;
                    }
                }
                catch
                {
                }
            }
			catch (Exception e)
            {
				aView.ErrorState.Set(e, AppError.Error);
            }
        }

		#endregion
	}
}

/*
 * Runs the personal-info subview, where a user edits the password, e-mail address and picture.
 * OnEnterView caches the current user, fills the password-change and e-mail controls and keeps a
 * copy of the Picture value. OnClickSubmit runs for each submit button, compares that button's
 * controls with the cached state and saves only what differs. After a picture write it sets a flag
 * in the view globals, which OnExitView reads when the view closes. OnEnterView must run before
 * OnClickSubmit, since the submit path reads both the cached user and the picture copy.
 */
using AlfaCore;
using AlfaCore.UserNotifications;
using AlfaCore.UIThemes.Models;
using QuanoLix;
using MibeNor;
using DevExpress.Utils;
using System;

namespace PrideRen
{
    [AlfaClass("ViewHandler")]
    public class UserPersonalInfoSubViewHandler : AlfaExecutable
    {

        /// <summary>
        /// Set by OnEnterView; OnClickSubmit writes edits onto this same object before passing it
        /// to the user manager.
        /// </summary>
        private AlfaUser user;
        /// <summary>
        /// Picture as it was on entry, refreshed after each picture write; OnClickSubmit compares
        /// against it to decide whether the picture needs writing.
        /// </summary>
        private AlfaValue initialPictureVal;
        

        public UserPersonalInfoSubViewHandler()
        {
        }
        

        #region Systemfunktionen
        #region OnExitView
        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false result closes the view without rebuilding anything.
            if (!bRes)
                return;
            {
                // Only OnClickSubmit sets this key, after a picture write. Any bool stored there,
                // true or false, triggers the rebuild of the user button picture.
                object pic = aView.Globals[UserInfoSubviewsDefinitions.UserPictureChanged];
                if (pic != null && pic is bool)
                {
                    ((AlfaView)aView).Application.CreateUserButtonPicture();
                }
            }
            return;
        }
        #endregion OnExitView

        #region OnEnterView
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                user = Cntx.ModelSource.User;

                AlfaControl lControlChangePassword = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.ChangePassword);
                if (lControlChangePassword != null)
                {
                    // The control holds the strings "True" or "False"; OnClickSubmit reads it back
                    // with a case-insensitive comparison against "true".
                    lControlChangePassword.Data = user.ChangePassword ? "True" : "False";
                }

                AlfaControl lControlEmail = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.Email);
                if (lControlEmail != null)
                {
                    lControlEmail.Data = user.EMail;
                }

                // A copy is kept so that later edits to the view's Picture value cannot alter this
                // baseline.
                initialPictureVal = ((AlfaView)aView).BaseInstance.GetValue("Picture").GetCopy();

            }
            catch (Exception e)
            {
                // A failure here, including a missing Picture value, is recorded on the view
                // instead of being thrown.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        #endregion OnEnterView
        #endregion Systemfunktionen
        #region ControlHandlers

        #region OnClickSubmit
        
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnClickSubmit(IAlfaView aView, IAlfaControl aCtrl)
        {
            bool bProfilesChanged = false;
            bool bPasswordChangeSelected = false;
            bool bEmailChanged = false;
            bool bUserImageChanged = false;
            string oldPasswd = "";
            string newPasswd1 = "";
            string newPasswd2 = "";
            string newEmail = "";
            bool errOnPictureSaveInMemory = false;
            AlfaValue currentPicture = null;

            try
            {
                // Each of the three submit buttons handles only its own section. Any other control
                // name returns below, before anything is saved.
                if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitPicturePersonalSettingsButtonControlName)
                {
                    AlfaControl userPictureControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.UserPicture);
                    if (userPictureControl != null)
                    {
                        currentPicture = ((AlfaView)aView).BaseInstance.GetValue("Picture");
                        if (currentPicture != null)
                            currentPicture = currentPicture.GetCopy();
                        else
                            currentPicture = null;
                        // The picture counts as changed when there was none and now there is one,
                        // or when the stored copy does not Equal the current copy. For example, a
                        // null baseline and a new image marks a change, while two equal values do
                        // not.
                        if ((initialPictureVal == null && currentPicture != null) || 
                            (initialPictureVal != null && !initialPictureVal.Equals(currentPicture)))
                            bUserImageChanged = true;
                    }
                }
                else if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitPassPersonalSettingsButtonControlName)
                {
                    AlfaControl cc = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.ChangePassword);
                    if (cc != null)
                    {
                        // Setting the flag on the user object is enough to schedule a SaveUser
                        // call below, even when the value is unchanged.
                        user.ChangePassword = cc.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                        bProfilesChanged = true;
                    }

                    AlfaControl oldPasswdControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.OldPassword);
                    AlfaControl newPasswd1Control = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.NewPassword1);
                    AlfaControl newPasswd2Control = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.NewPassword2);

                    if (oldPasswdControl != null && newPasswd1Control != null && newPasswd2Control != null)
                    {
                        oldPasswd = oldPasswdControl.Data;
                        newPasswd1 = newPasswd1Control.Data;
                        newPasswd2 = newPasswd2Control.Data;

                        // A change is requested when either new field differs from the old one.
                        // For example, old "x", new1 "x" and new2 "y" still counts, and the three
                        // values go to ChangePassword as entered.
                        if (oldPasswd != newPasswd1 || oldPasswd != newPasswd2)
                            bPasswordChangeSelected = true;
                    }
                }
                else if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitEmailPersonalSettingsButtonControlName)
                {
                    AlfaControl emailControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.Email);

                    if (emailControl != null)
                    {
                        newEmail = emailControl.Data;
                        if (user.EMail != newEmail)
                        {
                            // An empty address skips validation, so clearing the e-mail address
                            // still counts as a change. If validation throws, the catch records it
                            // and nothing is saved.
                            if (!string.IsNullOrEmpty(newEmail))
                                SecurityUtils.ValidateEMail(newEmail);
                            bEmailChanged = true;
                        }
                    }
                }
                else
                    return;

                // Without a stored user reference nothing is persisted, though values already set
                // on the user object stay changed in memory.
                if (user.Reference.IsEmpty)
                    return;

                if (bPasswordChangeSelected)
                {
                    Cntx.ModelSource.UserManager.ChangePassword(user, newPasswd1, newPasswd2, oldPasswd,
                        DateTime.Now, false, true);
                    {
                        // The confirmation text is shown only after ChangePassword has returned
                        // without throwing.
                        AlfaControl staticPwdMessageControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.StaticPwdMessage);
                        if (staticPwdMessageControl != null)
                            staticPwdMessageControl.Data = Tr.Translate(AlfaInfo.PasswordModified.GetDescription());
                    }
                }

                if (bEmailChanged || bProfilesChanged)
                {
                    if(bEmailChanged)
                    {
                        user.EMail = newEmail;
                    }
                    // The last argument passes whether the password-change flag was edited in this
                    // submit.
                    Cntx.ModelSource.UserManager.SaveUser(user, null, false, bProfilesChanged);
                }

                /* changeUserImage */
                if (bUserImageChanged)
                {
                    var modelSource = this.Cntx.ModelSource;
                    // An in-memory transaction is opened only when none is active, and the finally
                    // block closes only a transaction opened here, so an outer transaction is left
                    // to its owner.
                    var startTransaction = modelSource.GetActiveTransaction() == null;
                    if (startTransaction)
                    {
                        modelSource.StartInMemoryTransaction();
                    }
                    errOnPictureSaveInMemory = false;

                    try
                    {
                        var instance = modelSource.Context.GetInstanceForUpdate(user.Reference);
                        if (currentPicture == null || !currentPicture.Defined())
                        {
                            // An undefined or missing picture removes the stored value instead of
                            // writing an empty one.
                            instance.ClearValue("Picture");
                        }
                        else
                        {
                            instance.PutValue("Picture", currentPicture);
                        }
                        // This flag becomes true only after the value has been written. It is
                        // passed to EndInMemoryTransaction and also gates the Tag below.
                        errOnPictureSaveInMemory = true;

                        // Refreshing the baseline means a second submit with no new edit finds no
                        // change and does not write again.
                        initialPictureVal = currentPicture?.GetCopy();
                        // OnExitView reads this entry to rebuild the user button picture.
                        aView.Globals[UserInfoSubviewsDefinitions.UserPictureChanged] = true;
                    }
                    finally
                    {
                        if (startTransaction)
                            modelSource.EndInMemoryTransaction(errOnPictureSaveInMemory);
                    }
                }

                // The view is tagged only when the picture write completed.
                if (bUserImageChanged && errOnPictureSaveInMemory)
                {
                    ((AlfaView)aView).Tag = true;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        #endregion OnClickSubmit

        #endregion ControlHandlers

    }
}

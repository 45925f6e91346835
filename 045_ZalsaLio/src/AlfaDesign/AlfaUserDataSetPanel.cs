/*
 * Shows the model source's users in a grid and runs admin actions on the selected rows. The grid
 * lists either all users or only the members of one user profile. The constructor loads the first
 * list through GetDataSet and adds a search panel whose UpdatePressed event calls OnUpdate.
 * OnUpdate turns the search criteria into a prefix-form where clause and reloads the grid. The
 * action handlers read the grid's selected rows, call the user manager once per user, and often
 * reload and report the result. State shared between calls includes the maxUsers cap, which
 * OnUpdate changes for a while, the customProps list built once in the constructor, and the
 * settings of the previous data set, which are reapplied after each reload.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace AlfaDesign
{
    /// <summary>
    /// Builds on AlfaDataSetPanel and uses the grid, ms, ds, DataSet and actionBar members that it
    /// inherits.
    /// </summary>
    public class AlfaUserDataSetPanel : AlfaDataSetPanel
    {
        /// <summary>
        /// Search kinds that GetWhereStatement switches on. AllStandardAttrs ORs the user name,
        /// tech name, name, email and deletion flag. AllCustomAttrs ORs every searchable custom
        /// property held in customProps.
        /// </summary>
        public enum SearchTypes { AllStandardAttrs, AllCustomAttrs, DeletionRequest,
                                  EMail, Name, TechName, UserName }

        public enum Operations {  RescannAll, New, Delete, Edit }

        /// <summary>
        /// Created from the model source in the constructor. Handlers use it for reads, password
        /// work and removal, while some calls go through ms.UserManager instead.
        /// </summary>
        AlfaUserManager userManager;
        AlfaMSAlias alias;
        /// <summary>
        /// Holds the criteria OnUpdate reads: the profile name, the property, the pattern and the
        /// no-password option.
        /// </summary>
        AlfaAdminUserSearchPanel aSearchPan;
        /// <summary>
        /// True when the panel was built for one profile. It switches New and Delete to attach and
        /// detach, and it adds the profile clause to every query.
        /// </summary>
        bool bProfileView = false;
        /// <summary>
        /// The profile whose members are listed, or null outside profile view. PerformAttachDetach
        /// and the queries in profile view use it.
        /// </summary>
        AlfaReference profileRef;
        /// <summary>
        /// Searchable custom property names. CheckForCustomProperties fills them in the constructor
        /// and the AllCustomAttrs search reads them.
        /// </summary>
        AlfaStrArray customProps;
        private IContainer components;
        Form mainForm;
        public UserOperationHook UserOperationDone;
        /// <summary>
        /// Settings taken from the previous data set at the start of OnUpdate and applied to the
        /// reloaded set, so they carry across refreshes.
        /// </summary>
        private AlfaDataSetSettings dsSettings;

        /// <summary>
        /// Lists all users with the action bar shown. It chains to the main constructor with no
        /// profile.
        /// </summary>
        public AlfaUserDataSetPanel( AlfaModelSource ms, AlfaMSAlias alias, int maxUsers, Form mainForm)
            : this(ms, alias, null, maxUsers, true, mainForm)
        {
        }

        /// <summary>
        /// Same as the previous constructor, but lets the caller hide the action bar.
        /// </summary>
        public AlfaUserDataSetPanel(AlfaModelSource ms, AlfaMSAlias alias, int maxUsers, bool bShowActionBar, Form mainForm) :
            this(ms, alias, null, maxUsers, bShowActionBar, mainForm)
        {
        }

        /// <summary>
        /// Row cap for the user query, where 0 means no cap in GetDataSet. Every constructor chains
        /// to the main one, which overwrites the initial 300. OnUpdate sets it to 0 for a while and
        /// restores it afterwards.
        /// </summary>
        private int maxUsers = 300;
        public AlfaUserDataSetPanel( AlfaModelSource ms, AlfaMSAlias alias, AlfaReference userProfileRef, int maxUsers, bool bShowActionBar, Form mainForm)
            : base(bShowActionBar, false)
        {
            // Profile view depends only on whether a profile reference was passed. This flag and
            // ms are assigned before AddActionBarButtons runs, because that method reads both.
            bProfileView = userProfileRef != null;
            profileRef = userProfileRef;
            this.ms = ms;
            this.alias = alias;
            userManager = new AlfaUserManager(ms);
            this.maxUsers = maxUsers;
            this.mainForm = mainForm;
            if (bShowActionBar)
            {
                AddActionBarButtons();
            }
            // The first filter holds only the profile clause. GetDataSet places it as the last
            // operand of its own AND, next to the type and stereotype conditions.
            string where = "";
            if (bProfileView)
            {
                where = "Person.PROFILES ContainsOR '" + userProfileRef.ToRefString() + "'";
            }

            // The data is loaded before the search panel exists, so this first load uses no search
            // criteria.
            DataSet = GetDataSet(where);

            AlfaStrArray  profiles = GetProfileNames();

            // Also fills customProps. The search panel is told only whether any custom properties
            // exist.
            bool bCustomAttrsExist = CheckForCustomProperties();
            aSearchPan = new AlfaAdminUserSearchPanel(profiles, !bProfileView, bCustomAttrsExist, mainForm, maxUsers);
            aSearchPan.Dock = DockStyle.Top;
            // Pressing update in the search panel reloads the grid through OnUpdate.
            aSearchPan.UpdatePressed += OnUpdate;
            Controls.Add(aSearchPan);

            FormsTr.TranslateControl(this);
        }

        /// <summary>
        /// Adds the New, Edit, Action, Delete or Detach, and User Profiles entries. The two
        /// clear-password items appear only when the server does not enforce password criteria.
        /// Both failed-login items appear only when MaxFailedLogins is above 0. In profile view the
        /// New item reads Attach and the delete button becomes Detach.
        /// </summary>
        protected override void AddActionBarButtons()
        {
            ToolStripDropDownButton newButton = AddDropDownButton(ButtonOperation.Create, Tr.Translate("New"), true, true);
            string newName = Tr.Translate("Create User...");
            if (bProfileView)
            {
                newName = Tr.Translate("Attach User...");
            }
            AddDropDownItem(newButton, newName, newName, true, true).Click += OnCreateBtnClicked;
            AddButton(ButtonOperation.Edit, (string)null, Tr.Translate("Edit"), false, false).Click += OnEditBtnClicked;

            ToolStripDropDownButton actionButton = AddDropDownButton(ButtonOperation.Setting, Tr.Translate("Action"), true, true);
            if (!ms.Alias.ServerOptions.EnforcePasswordCriteria)
            {
                AddDropDownItem(actionButton, Tr.Translate("Clear Password"), false, true).Click += OnActionResetPasswordClicked;
                AddDropDownItem(actionButton, Tr.Translate("Clear All Passwords"), true, true).Click += OnActionResetAllPasswordsClicked;
            }
            AddDropDownItem(actionButton, Tr.Translate("Clear Recent Passwords"), false, true).Click += OnActionClearRecentPasswordsClicked;
            AddDropDownItem(actionButton, Tr.Translate("Change Password"), false, false).Click += OnActionChangePasswordClicked;
            AddDropDownItem(actionButton, Tr.Translate("Change Personal Access Token (TFS)"), false, false).Click += OnActionChangePatClicked;
            if (ms.Alias.ServerOptions.MaxFailedLogins > 0)
            {
                AddDropDownItem(actionButton, Tr.Translate("Reset Failed Login Count"), false, true).Click += OnActionResetFailedLoginCountClicked;
            }
            AddDropDownItem(actionButton, Tr.Translate("Reset Regenerated Passwords Counter"), false, true).Click += OnActionResetPasswordRegenerationCountClicked;
            AddDropDownItem(actionButton, Tr.Translate("Clear User Context Settings"), false, true).Click += OnActionClearUserCntxSettingsClicked;
            AddDropDownItem(actionButton, Tr.Translate("Regenerate Password"), false, true).Click += OnActionRegeneratePasswordClicked;
            AddDropDownItem(actionButton, Tr.Translate("Regenerate Empty Passwords"), true, false).Click += OnActionRegenerateEmptyPasswordsClicked;
            AddDropDownItem(actionButton, Tr.Translate("Regenerate All Passwords"), true, false).Click += OnActionRegenerateAllPasswordsClicked;
            if (ms.Alias.ServerOptions.MaxFailedLogins > 0)
            {
                AddDropDownItem(actionButton, Tr.Translate("Reset Failed Login Count and Regenerate Password"), false, false).Click += OnActionRegenerateAndResetPasswordClicked;
            }
            // Both set-as items share one handler, and each lambda supplies true or false for the
            // managed flag.
            AddDropDownItem(actionButton, Tr.Translate("Set as Briritor-Managed User"), false, true).Click += (object sender, EventArgs EventArgs) =>
            {
                OnActionanActionSetAsInternalUserClickedClicked(sender, EventArgs, true);
            };
            AddDropDownItem(actionButton, Tr.Translate("Set as non-Briritor-Managed User"), false, true).Click += (object sender, EventArgs EventArgs) =>
            {
                OnActionanActionSetAsInternalUserClickedClicked(sender, EventArgs, false);
            };
            AddDropDownItem(actionButton, Tr.Translate("Set as User Allowed to Execute Self-Reflective Events"), false, false).Click += OnActionSetAsExecutesSelfReflectiveClicked;

            // The same button runs OnDeleteBtnClicked in both views, and that handler picks detach
            // or delete from bProfileView.
            ButtonOperation delText =
                bProfileView ? ButtonOperation.Detach : ButtonOperation.Delete;
            AddButton(delText, (string)null,
                bProfileView ? Tr.Translate("Detach User") : Tr.Translate("Delete"), false, true).Click += OnDeleteBtnClicked;
            AddButton(ButtonOperation.None, Tr.Translate("User Profiles..."), false, false).Click += OnEditUserProfileBtnClicked;
        }

        /// <summary>
        /// In profile view New attaches existing users to the profile; otherwise it creates a new
        /// user.
        /// </summary>
        private void OnCreateBtnClicked(object sender, EventArgs e)
        {
            if (bProfileView)
            {
                AttachUser();
            }
            else
            {
                CreateUser();
            }
        }

        /// <summary>
        /// Opens the user dialog on a fresh AlfaUser and offers all mandates. After OK the grid is
        /// reloaded and the row whose reference matches that user object is selected. If the
        /// reloaded list does not contain that row, nothing is selected.
        /// </summary>
        private void CreateUser()
        {
            try
            {
                AlfaRefArray mandates = GetAllMandates();
                AlfaUser user = new AlfaUser();
                AlfaUserDialog userDlg = new AlfaUserDialog(user, mandates, this.userManager, ms);
                DialogResult result = userDlg.ShowDialog(this);
                userDlg.Dispose();
                if (result == DialogResult.OK)
                {
                    OnUpdate();
                    AlfaDataSetRow row = grid.DataSet.Rows.FindRowByReference(user.Reference);
                    if (row != null)
                    {
                        int index = grid.DataSet.Rows.IndexOf(row);
                        SelectRow(index, true);
                    }
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Lets the admin pick users for the current profile; the dialog gets the profile's name
        /// and the maxUsers cap. It links the picked users through PerformAttachDetach, reloads,
        /// and selects the attached rows by reference.
        /// </summary>
        private void AttachUser()
        {
            try
            {
                AlfaUserProfileAttachDialog userProfDlg =
                    new AlfaUserProfileAttachDialog(GetCurrentProfileName(), userManager, maxUsers);
                DialogResult result = userProfDlg.ShowDialog(this);
                userProfDlg.Dispose();
                if (result == DialogResult.OK)
                {
                    AlfaRefArray userRefs = userProfDlg.UsersToAttach;
                    PerformAttachDetach(userRefs, true);
                    OnUpdate();
                    SelectRows(userRefs, true);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Adds or removes the PROFILES relation between each user and profileRef inside one
        /// in-memory transaction. bDone becomes true only after every user has been processed, and
        /// finally ends the transaction with that flag, so a failure partway through ends it with
        /// false. Errors are shown here and not rethrown, so callers go on to reload.
        /// </summary>
        private void PerformAttachDetach(AlfaRefArray userRefs, bool bAttach)
        {
            ms.StartInMemoryTransaction(true);
            bool bDone = false;
            try
            {
                for (int i = 0; i < userRefs.Count; i++)
                {
                    AlfaReference userRef = userRefs[i];
                    if (bAttach)
                    {
                        ms.AddRelation(userRef, "PROFILES", profileRef);
                    }
                    else
                    {
                        ms.RemoveRelation(userRef, "PROFILES", profileRef);
                    }
                }
                bDone = true;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
            finally
            {
                ms.EndInMemoryTransaction(bDone, false);
            }

        }

        /// <summary>
        /// After the delete or detach, the toggle buttons are reset from the current selection
        /// count. The count is 0 when there is no grid or data set.
        /// </summary>
        private void OnDeleteBtnClicked(object sender, EventArgs e)
        {
            if (bProfileView)
            {
                DetachUser();
            }
            else
            {
                DeleteUser();
            }

            int iSelRows = 0;
            if (grid != null && grid.DataSet != null)
            {
                iSelRows = grid.DataSet.Selection.Count;
            }
            actionBar.SetToggleButtonsStatus(iSelRows);
        }

        /// <summary>
        /// Asks once, then removes each selected user. Each removal has its own try, so a failed
        /// user is reported and the loop moves on. A row leaves the data set only when RemoveUser
        /// succeeded. Reassigning DataSet shows the changed set without a new query.
        /// </summary>
        private void DeleteUser()
        {
            try
            {
                AlfaDataSet ds = grid.DataSet;
                if (AlfaGui.ShowWarningYesNo(Tr.Translate(
                    "Are you sure that you want to delete the selected user(s) permanently?")))
                {
                    this.Refresh();
                    Cursor currCursor = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                    AlfaRefArray selectedUserRefs = ds.Selection;
                    for (int i = 0; i < selectedUserRefs.Count; i++)
                    {
                        AlfaReference userRef = selectedUserRefs[i];
                        // Null entries in the selection are skipped.
                        if (userRef != null)
                        {
                            try
                            {
                                userManager.RemoveUser(userRef);
                                ds.RemoveRow(userRef);
                            }
                            catch (Exception ex)
                            {
                                AlfaGui.ShowError(this, ex);
                                
                            }
                        }
                    }
                    DataSet = ds;
                    this.Cursor = currCursor;
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Unlinks the selected users from profileRef and reloads with the same profile-only filter
        /// the constructor uses, so search panel criteria are not reapplied on this path.
        /// </summary>
        private void DetachUser()
        {
            try
            {
                AlfaRefArray userRefs = grid.DataSet.Selection;
                if (AlfaGui.ShowWarningYesNo(Tr.Translate(
                    "Are you sure that you want to detach the selected user(s)?")))
                {
                    PerformAttachDetach(userRefs, false);
                    DataSet = GetDataSet("Person.PROFILES ContainsOR '" +
                      profileRef.ToRefString() + "'");
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Edits only the first selected row. After OK the grid is reloaded, and when ds is set the
        /// same user is selected again by reference.
        /// </summary>
        private void OnEditBtnClicked(object sender, EventArgs e)
        {
            int selRow = grid.DataSet.SelectedIndexes[0];
            AlfaReference userRef = grid.DataSet[selRow].Reference;
            AlfaUser user = userManager.ReadUser(userRef);
            AlfaRefArray mandates = GetAllMandates();
            AlfaUserDialog userDlg = new AlfaUserDialog(user, mandates, this.userManager, ms);
            DialogResult result = userDlg.ShowDialog(this);
            userDlg.Dispose();
            if (result == DialogResult.OK)
            {
                OnUpdate();
                if (ds != null)
                    this.SelectRow(userRef, true);
            }
        }

        /// <summary>
        /// Edits the profile links of the first selected user and refuses users of type NoAccess.
        /// The dialog starts from all profile names, with the user's current profiles checked.
        /// </summary>
        private void OnEditUserProfileBtnClicked(object sender, EventArgs e)
        {
            int selRow = grid.DataSet.SelectedIndexes[0];
            try
            {
                AlfaReference userRef = grid.DataSet[selRow].Reference;
                AlfaUser user = userManager.ReadUser(userRef);
                if (user.Type == UserType.NoAccess)
                {
                    AlfaGui.ShowWarning(
                        Tr.Translate("User profiles can only be attached to named users."));
                    return;
                }

                AlfaSql sql = new AlfaSql(AlfaUserProfile.AlfaClass, "NAME",
                    "NAME");
                AlfaDataSet dsProfiles = ms.GetDataSet(sql);
                AlfaStrArray allProfiles = dsProfiles.GetColumnStrArray("NAME", false);
                AlfaRefArray selProfileRefs = ms.UserManager.GetUserProfileReferences(userRef);
                AlfaStrArray selProfiles = new AlfaStrArray();
                // A profile counts as current when its row reference is among the user's profile
                // references.
                for (int i = 0; i < dsProfiles.Count; i++)
                {
                    if (selProfileRefs.Contains(dsProfiles[i].Reference))
                    {
                        selProfiles.Add(dsProfiles.GetString(i, "NAME"));
                    }
                }

                AlfaSelectObjectsDlg selDlg = new AlfaSelectObjectsDlg(allProfiles, selProfiles);
                selDlg.Text = Tr.Translate("User Profiles");
                DialogResult result = selDlg.ShowDialog(this);
                selDlg.Dispose();
                if (result == DialogResult.OK)
                {
                    ArrayList selection = selDlg.Selection;
                    // Only changes are written. A name that was checked before and is not now is
                    // detached, and a newly checked name is attached. For example, before {A, B}
                    // and after {B, C} detaches A, attaches C and leaves B alone.
                    for (int i = 0; i < dsProfiles.Count; i++)
                    {
                        string stProfileName = dsProfiles.GetString(i, "NAME");
                        if ((selProfiles.Contains(stProfileName)) && (!selection.Contains(stProfileName)))
                        {
                            ms.UserManager.DetachProfile(userRef, dsProfiles[i].Reference);
                        }
                        else if ((!selProfiles.Contains(stProfileName)) && (selection.Contains(stProfileName)))
                        {
                            ms.UserManager.AttachProfile(userRef, dsProfiles[i].Reference);
                        }
                    }

                    OnUpdate();
                    // Selects the old row index again after the reload, not the same reference.
                    SelectRow(selRow, true);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Clears the password of each selected user in its own in-memory transaction, so one
        /// failure does not undo the others. A failure sets bDone to false for that user's
        /// transaction only. errMsg keeps only the last failure, and bErrorFound records whether
        /// any failure happened.
        /// </summary>
        private void OnActionResetPasswordClicked(object sender, EventArgs e)
        {
            bool confirmResetPwd = AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to clear password for the selected user(s)?"));

            bool bErrorFound = false;
            string errMsg = "";
            if (confirmResetPwd)
            {
                try
                {
                    // Start and finish markers frame the per-user log entries. finally writes the
                    // finish marker even when the loop throws.
                    LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Clear Passwords Action Started."));

                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;

                        ms.StartInMemoryTransaction(true);
                        bool bDone = true;
                        try
                        {
                            userManager.ResetPassword(userRef);
                        }
                        catch (Exception ex)
                        {
                            bDone = false;
                            userManager.ReadUser(userRef);
                            LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
                            errMsg = ex.Message;
                            bErrorFound = true;
                        }
                        finally
                        {
                            ms.EndInMemoryTransaction(bDone, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    return;
                }
                finally
                {
                    LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Clear Passwords Action Finished."));
                }
                // The message depends on the selection count read after OnUpdate. One row shows
                // the error text or a success note, several rows show a summary, and with no
                // selection nothing is shown.
                OnUpdate();
                if (grid.DataSet.SelectedIndexes.Count == 1)
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        AlfaGui.ShowError(errMsg);
                    } else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The password has been successfully reset."));
                    }
                }
                else if (grid.DataSet.SelectedIndexes.Count > 1)
                {
                    if (bErrorFound)
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The passwords have been cleared with errors. See log for details."));
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The passwords have been cleared."));
                    }
                }
            }
        }

        /// <summary>
        /// Only registers a bulk ClearAllPasswords event covering all users, and the message says
        /// the work runs asynchronously. On failure the error is shown and logged and the grid is
        /// not reloaded.
        /// </summary>
        private void OnActionResetAllPasswordsClicked(object sender, EventArgs e)
        {
            bool confirmResetAllPwd = AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to clear the passwords for all users?"));
            if (confirmResetAllPwd)
            {
                try
                {
                    userManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.ClearAllPasswords, null, "AdminUserPasswords");
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    LogHelper.WriteError(LogSubjects.Security, ex.Message);
                    return;
                }
                OnUpdate();
                AlfaGui.ShowInfo(Tr.Translate("The passwords will be cleared asynchronously."));
            }
        }

        /// <summary>
        /// One try covers the whole loop, so the first failure stops the remaining users and hides
        /// the success message. No reload follows.
        /// </summary>
        private void OnActionClearRecentPasswordsClicked(object sender, EventArgs e)
        {
            bool confirmClearRecentPwd = AlfaGui.ShowWarningYesNo(Tr.Translate("Do you really want to clear recent passwords for the selected user(s)?"));
            bool bDone = false;
            if (confirmClearRecentPwd)
            {
                try
                {
                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;
                        userManager.ClearUserRecentPasswords(userRef);
                    }
                    bDone = true;
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    
                }
                if (bDone)
                {
                    AlfaGui.ShowInfo(Tr.Translate("Recent passwords have been cleared."));
                }
            }
        }

        /// <summary>
        /// Opens the password dialog for the first selected user only.
        /// </summary>
        private void OnActionChangePasswordClicked(object sender, EventArgs e)
        {
            try
            {
                int selRow = grid.DataSet.SelectedIndexes[0];
                AlfaReference userRef = grid.DataSet[selRow].Reference;
                AlfaUser user = userManager.ReadUser(userRef);
                AlfaPasswordDlg pwdDlg = new AlfaPasswordDlg(userManager, user, true);
                pwdDlg.ShowDialog();
                pwdDlg.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Opens the personal access token dialog for the first selected user only.
        /// </summary>
        private void OnActionChangePatClicked(object sender, EventArgs e)
        {
            try
            {
                int selRow = grid.DataSet.SelectedIndexes[0];
                AlfaReference userRef = grid.DataSet[selRow].Reference;
                AlfaUser user = userManager.ReadUser(userRef);
                AlfaPatDlg pwdDlg = new AlfaPatDlg(userManager, user);
                pwdDlg.ShowDialog();
                pwdDlg.Dispose();
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
        }

        /// <summary>
        /// Asks for no confirmation. It writes login details only for users whose regeneration
        /// counter is above 0 and leaves the others untouched. The first exception ends the loop
        /// and hides the success message.
        /// </summary>
        private void OnActionResetPasswordRegenerationCountClicked(object sender, EventArgs e)
        {
            bool bDone = false;
            try
            {
                for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                {
                    int selRow = grid.DataSet.SelectedIndexes[i];
                    AlfaReference userRef = grid.DataSet[selRow].Reference;
                    AlfaUser user = userManager.ReadUser(userRef);
                    if (user != null && user.PwdRegenerationCount > 0)
                    {
                        user.PwdRegenerationCount = 0;

                        ms.UserManager.UpdateUserLoginDetail(user, false, false);
                    }
                }
                bDone = true;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
            if (bDone)
            {
                AlfaGui.ShowInfo(Tr.Translate("The Number of Regenerated Passwords attribute has been reset to 0."));
            }
        }

        /// <summary>
        /// Same pattern as the regeneration counter reset, applied to FailedLoginCount, and it also
        /// skips confirmation.
        /// </summary>
        private void OnActionResetFailedLoginCountClicked(object sender, EventArgs e)
        {
            bool bDone = false;
            try
            {
                for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                {
                    int selRow = grid.DataSet.SelectedIndexes[i];
                    AlfaReference userRef = grid.DataSet[selRow].Reference;
                    AlfaUser user = userManager.ReadUser(userRef);
                    if (user != null && user.FailedLoginCount > 0)
                    {
                        user.FailedLoginCount = 0;
                        ms.UserManager.UpdateUserLoginDetail(user, false, false);
                    }
                }
                bDone = true;
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
                
            }
            if (bDone)
            {
                AlfaGui.ShowInfo(Tr.Translate("The Maximum Number of Failed Logins attribute has been reset to 0."));
            }
        }

        /// <summary>
        /// Registers the RegenerateEmptyPasswords bulk event instead of changing users here. It
        /// shares the error path of the clear-all-passwords handler.
        /// </summary>
        private void OnActionRegenerateEmptyPasswordsClicked(object sender, EventArgs e)
        {
            bool confirm = AlfaGui.ShowWarningYesNo(Tr.Translate("A new random password will be generated for all users that have no password defined. Do you want to proceed?"));
            if (confirm)
            {
                try
                {
                    userManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateEmptyPasswords, null, "AdminUserPasswords");
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    LogHelper.WriteError(LogSubjects.Security, ex.Message);
                    return;
                }
                OnUpdate();
                AlfaGui.ShowInfo(Tr.Translate("The passwords will be regenerated asynchronously."));
            }
        }

        /// <summary>
        /// Same as the empty-password variant, but registers RegenerateAllPasswords.
        /// </summary>
        private void OnActionRegenerateAllPasswordsClicked(object sender, EventArgs e)
        {
            bool confirm = AlfaGui.ShowWarningYesNo(Tr.Translate("A new random password will be generated for all users. Do you want to proceed?"));
            if (confirm)
            {
                try
                {
                    userManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateAllPasswords, null, "AdminUserPasswords");
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    LogHelper.WriteError(LogSubjects.Security, ex.Message);
                    return;
                }
                OnUpdate();
                AlfaGui.ShowInfo(Tr.Translate("The passwords will be regenerated asynchronously."));
            }
        }

        /// <summary>
        /// Calls SetAsSelfReflectiveUser for each selected user in turn, and the prompt states that
        /// only one user can hold this role. Per-user failures are logged at debug level and
        /// summarized after the reload by selection count.
        /// </summary>
        private void OnActionSetAsExecutesSelfReflectiveClicked(object sender, EventArgs e)
        {
            bool confirm = AlfaGui.ShowWarningYesNo(Tr.Translate(
                "This action will specify the selected user as the Executes Self-Reflective Events user. Only one user can  " +
                "be assigned as a self-reflective user. Would you like to proceed?"));

            bool bErrorFound = false;
            string errMsg = "";
            if (confirm)
            {
                try
                {
                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;
                        AlfaUser user = userManager.ReadUser(userRef);
                        try
                        {
                            ms.UserManager.SetAsSelfReflectiveUser(user.Reference);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
                            errMsg = ex.Message;
                            bErrorFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    return;
                }
                OnUpdate();
                if (grid.DataSet.SelectedIndexes.Count == 1)
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        AlfaGui.ShowError(errMsg);
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));
                    }
                }
                else if (grid.DataSet.SelectedIndexes.Count > 1)
                {
                    if (bErrorFound)
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The operation has been completed but errors have occurred."));
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));
                    }
                }
            }

        }


        /// <summary>
        /// Shared by both set-as-managed items. bBriritorInternalUser goes to SetAsInternalUser and
        /// also picks the prompt text: false puts "non-" into {0} and true puts nothing.
        /// </summary>
        private void OnActionanActionSetAsInternalUserClickedClicked(object sender, EventArgs e, bool bBriritorInternalUser)
        {
            bool confirm = AlfaGui.ShowWarningYesNo(
                 string.Format(Tr.Translate("This action will change the selected user(s) to {0}Briritor Managed user(s). Would you like to proceed?"),
                         !bBriritorInternalUser ? "non-" : ""));

            bool bErrorFound = false;
            string errMsg = "";
            if (confirm)
            {
                try
                {
                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;
                        AlfaUser user = userManager.ReadUser(userRef);
                        try
                        {
                            ms.UserManager.SetAsInternalUser(user.Reference, bBriritorInternalUser);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
                            errMsg = ex.Message;
                            bErrorFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    return;
                }
                OnUpdate();
                if (grid.DataSet.SelectedIndexes.Count == 1)
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        AlfaGui.ShowError(errMsg);
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));
                    }
                }
                else if (grid.DataSet.SelectedIndexes.Count > 1)
                {
                    if (bErrorFound)
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The operation has been completed but errors have occurred."));
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The users have been successfully changed."));
                    }
                }
            }
        }

        /// <summary>
        /// Differs from OnActionRegeneratePasswordClicked only in passing true as the second
        /// CreateActivationMail argument and in its prompt and log texts.
        /// </summary>
        private void OnActionRegenerateAndResetPasswordClicked(object sender, EventArgs e)
        {
            bool confirm = AlfaGui.ShowWarningYesNo(Tr.Translate(
                "This operation will reset the failed login count and generate a new password for the user. " +
                "Would you like to proceed?"));
            bool bErrorFound = false;
            string errMsg = "";
            if (confirm)
            {
                try
                {
                    LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Started."));

                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;
                        AlfaUser user = userManager.ReadUser(userRef);
                        try
                        {
                            ms.UserManager.CreateActivationMail(user.Reference, true);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
                            errMsg = ex.Message;
                            bErrorFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    return;
                }
                finally
                {
                    LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Reset Failed Login Count and Regenerate Password Finished."));
                }
                OnUpdate();
                if (grid.DataSet.SelectedIndexes.Count == 1)
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        AlfaGui.ShowError(errMsg);
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The password has been successfully regenerated."));
                    }
                }
                else if (grid.DataSet.SelectedIndexes.Count > 1)
                {
                    if (bErrorFound)
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated with errors. See log for details."));
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated."));
                    }
                }
            }
        }

        /// <summary>
        /// Calls CreateActivationMail with false for each selected user. Per-user failures are
        /// collected and reported by selection count after the reload.
        /// </summary>
        private void OnActionRegeneratePasswordClicked(object sender, EventArgs e)
        {
            bool confirm = AlfaGui.ShowWarningYesNo(Tr.Translate(
                "Do you really want to regenerate the password for the selected user(s)?"));

            bool bErrorFound = false;
            string errMsg = "";
            if (confirm)
            {
                try
                {
                    LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("---------------  Regenerate Passwords Action Started."));

                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;
                        AlfaUser user = userManager.ReadUser(userRef);
                        try
                        {
                            ms.UserManager.CreateActivationMail(user.Reference, false);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
                            errMsg = ex.Message;
                            bErrorFound = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                    return;
                }
                finally
                {
                    LogHelper.WriteInfo(LogSubjects.Security, Tr.Translate("Regenerate Passwords Finished."));
                }
                OnUpdate();
                if (grid.DataSet.SelectedIndexes.Count == 1)
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        AlfaGui.ShowError(errMsg);
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The password has been successfully regenerated."));
                    }
                }
                else if (grid.DataSet.SelectedIndexes.Count > 1)
                {
                    if (bErrorFound)
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated with errors. See log for details."));
                    }
                    else
                    {
                        AlfaGui.ShowInfo(Tr.Translate("The passwords have been regenerated."));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the context instance data of each selected user through ContextInstanceManager.
        /// The first failure ends the loop and hides the success message, and no reload follows.
        /// </summary>
        private void OnActionClearUserCntxSettingsClicked(object sender, EventArgs e)
        {
            bool confirmClearUserCntxSettings = AlfaGui.ShowWarningYesNo(
                Tr.Translate("Do you really want to clear context settings for the selected user(s)?"));
            bool bDone = false;

            if (confirmClearUserCntxSettings)
            {
                try
                {
                    for (int i = 0; i < grid.DataSet.SelectedIndexes.Count; i++)
                    {
                        int selRow = grid.DataSet.SelectedIndexes[i];
                        AlfaReference userRef = grid.DataSet[selRow].Reference;
                        AlfaUser user = userManager.ReadUser(userRef);

                        ms.ContextInstanceManager.Remove(user.Reference);
                    }
                    bDone = true;
                }
                catch (Exception ex)
                {
                    AlfaGui.ShowError(this, ex);
                }
                if (bDone)
                {
                    AlfaGui.ShowInfo(Tr.Translate("The user context settings have been successfully cleared."));
                }
            }
        }

        /// <summary>
        /// Loads with no extra filter clause.
        /// </summary>
        private AlfaDataSet GetDataSet()
        {
            return GetDataSet("");
        }

        /// <summary>
        /// Runs the user query, sets the column captions and widths, and fills the computed
        /// ProfileName column. On any exception the error is shown and null or a partly built set
        /// is returned. The ds member is set to that result either way.
        /// </summary>
        private AlfaDataSet GetDataSet(string sqlWhere)
        {
            AlfaDataSet dataSet = null;
            try
            {
                AlfaSql sql = new AlfaSql(AlfaUser.AlfaClass,
                    "Person.FirstName," +
                    "Person.Name," +
                    "Person.TECH_NAME," +
                    "Person.USER_NAME," +
                    "Person.EMail," +
                    "Person.DeletionRequested," +
                    "Person.SUPERUSER," +
                    "Person.IS_BRIRITOR," +
                    "Person.PROFILES," +
                    AlfaUserManager.CLASS_USERLOGIN_DETAIL + ".LASTLOGIN," +
                    "Person.EXEC_SELFREFLECTIVE_EVENTS",

                    "Person.Name," +
                    "Person.TECH_NAME," +
                    "Person.USER_NAME," +
                    "Person.EMail," +
                    "Person.DeletionRequested," +
                    "Person.IS_BRIRITOR," +
                    "Person.TeamsUserId," +
                    AlfaUserManager.CLASS_USERLOGIN_DETAIL + ".LASTLOGIN");
                // The left join keeps users that have no login detail record; their Last Login
                // value stays empty.
                sql.Join = $"LEFTJOIN {AlfaUserManager.CLASS_USERLOGIN_DETAIL} ON {AlfaUserManager.CLASS_USERLOGIN_DETAIL}.USER = Person.RefStr";
                // The condition uses prefix form, (AND a b c). It drops users whose TYPE equals
                // the System value but keeps a null TYPE; GetHashCode on an enum gives its
                // underlying value. It keeps the user stereotype or a null stereotype, and the
                // caller's clause is added as the last operand.
                sql.Where = $"(AND " +
                            $"(OR Person.TYPE IS NULL Person.TYPE <> {UserType.System.GetHashCode()} ) " +
                            $"(OR Person.Stereotype = '{AlfaUserManager.STEREORYPE_USER}' Person.Stereotype IS NULL) " +
                            $"{sqlWhere})";

                // A cap of 0 leaves MaxRecCount unset. OnUpdate relies on this when it needs every
                // row before filtering.
                if (maxUsers != 0)
                {
                    sql.MaxRecCount = maxUsers;
                }
                dataSet = ms.Context.GetDataSet(sql);
                // ProfileName is not part of the query; the loop at the end fills it from
                // PROFILES.
                dataSet.AddColumn("ProfileName", AlfaValueType.Text, false);

                dataSet.Info = new AlfaDataSetInfo();
                dataSet.Info.CreateColInfo(Tr.Translate("First Name"), dataSet.GetColIndex("Person.FirstName"), 15, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Name"), dataSet.GetColIndex("Person.Name"), 15, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Tech Name"), dataSet.GetColIndex("Person.TECH_NAME"), 20, true);
                dataSet.Info.CreateColInfo(Tr.Translate("User Name"), dataSet.GetColIndex("Person.USER_NAME"), 15, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Email"), dataSet.GetColIndex("Person.EMail"), 20, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Deletion Requested"), dataSet.GetColIndex("Person.DeletionRequested"), 10, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Is User Assistant"), dataSet.GetColIndex("Person.SUPERUSER"), 10, true);
                dataSet.Info.CreateColInfo(Tr.Translate("User Profiles"), dataSet.GetColIndex("ProfileName"), 40, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Last Login"), dataSet.GetColIndex(AlfaUserManager.CLASS_USERLOGIN_DETAIL + ".LASTLOGIN"), 20, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Briritor-Managed User"), dataSet.GetColIndex("Person.IS_BRIRITOR"), 10, true);
                dataSet.Info.CreateColInfo(Tr.Translate("Executes Self-Reflective Events"), dataSet.GetColIndex("Person.EXEC_SELFREFLECTIVE_EVENTS"), 10, true);
                // The Teams ID column is added only when the Teams configuration of this model
                // source is enabled.
                if (AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(ms).TeamsEnabled)
                {
                    dataSet.Info.CreateColInfo(Tr.Translate("Teams ID"), dataSet.GetColIndex("Person.TeamsUserId"), 10, true);
                }

                // The profile list is loaded once here and reused for every row.
                AlfaDataSet ds = GetProfilesDataSet();
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaRefArray rowProfileRefs = dataSet.GetRefArray(i, "Person.PROFILES");
                    string stProfiles = GetProfileNamesByRefs(rowProfileRefs, ds);
                    dataSet[i].Values[dataSet.GetColIndex("ProfileName")].Set(stProfiles);
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
            // Records the result in the ds member that OnUpdate and OnEditBtnClicked check; the
            // local profile set inside the try is a separate variable.
            ds = dataSet;
            return dataSet;
        }

        /// <summary>
        /// Starts from the user class's public scalar properties, drops those the solution
        /// excludes, then drops any that are not found or not searchable. It stores the result in
        /// customProps and returns whether any remain.
        /// </summary>
        private bool CheckForCustomProperties()
        {
            AlfaClass cl = ms.FindClassByName(AlfaUser.AlfaClass);
            customProps = cl.PublicScalarPropertyNames;
            AlfaStrArray excludedProps = ms.Solution.GetClassExcludedProperties(cl.Name);
            customProps = customProps.Difference(excludedProps);
            // Walking backwards keeps RemoveAt from shifting unvisited items. For [A, B, C] with B
            // not searchable, i=2 keeps C, i=1 removes B and i=0 keeps A, leaving [A, C].
            for (int i = customProps.Count - 1; i >= 0; i--)
            {
                AlfaProperty prop = cl.GetProperty(customProps[i]);
                if (prop == null || !prop.Searchable)
                {
                    customProps.RemoveAt(i);
                }
            }
            return customProps.Count > 0;
        }

        /// <summary>
        /// Queries the profile class again on every call, so the callers see current names.
        /// </summary>
        private AlfaDataSet GetProfilesDataSet()
        {
            AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME",
                "NAME");
            return ms.GetDataSet(sql);
        }

        /// <summary>
        /// The first exact, case-sensitive name match wins. It returns null when no name matches,
        /// and OnUpdate then adds no profile clause.
        /// </summary>
        private AlfaReference GetProfileRefByName(string profileName)
        {
            AlfaDataSet dsProfiles = GetProfilesDataSet();
            int nameCol = dsProfiles.GetColIndex("NAME");
            for (int i = 0; i < dsProfiles.Count; i++)
            {
                AlfaDataSetRow row = dsProfiles[i];
                if (row.Values[nameCol].ToString() == profileName)
                {
                    return row.Reference;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a user's profile references into names through the given profile set and joins
        /// them with ToCommaString. References that have no row in the set are skipped: refs [P1,
        /// P3] with only P1 present give just P1's name.
        /// </summary>
        private string GetProfileNamesByRefs(AlfaRefArray profileRefs, AlfaDataSet dsProfiles)
        {
            AlfaStrArray refItems = new AlfaStrArray();
            for (int i = 0; i < profileRefs.Count; i++)
            {
                AlfaReference profileRef = profileRefs[i];
                int index = dsProfiles.Rows.IndexOf(profileRef);
                if (index != -1)
                {
                    string profileName = dsProfiles.GetString(index, "NAME");
                    refItems.Add(profileName);
                }
            }
            return refItems.ToCommaString();
        }

        /// <summary>
        /// Names of all profiles in query order, passed to the search panel.
        /// </summary>
        private AlfaStrArray GetProfileNames()
        {
            AlfaStrArray profileNames = new AlfaStrArray();
            AlfaDataSet ds = GetProfilesDataSet();
            for (int i = 0; i < ds.Count; i++)
            {
                string profileName = ds[i].Values[ds.GetColIndex("NAME")].ToString();
                profileNames.Add(profileName);
            }
            return profileNames;
        }

        private void GetMandates(string userName)
        {
            AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME, ID");
            AlfaDataSet ds = ms.GetDataSet(sql);
        }

        /// <summary>
        /// References of all mandate rows, offered in the user dialog.
        /// </summary>
        private AlfaRefArray GetAllMandates()
        {
            AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME, ID");
            AlfaDataSet ds = ms.GetDataSet(sql);
            return ds.GetRowsReferences();
        }

        /// <summary>
        /// Returns an empty string when there is no model source or no profile.
        /// </summary>
        private string GetCurrentProfileName()
        {
            string profileName = "";
            if (ms != null && profileRef != null)
            {
                profileName = ms.GetValue(profileRef, "NAME").ToString();
            }
            return profileName;
        }

        /// <summary>
        /// Public accessor for the references of the grid's current selection.
        /// </summary>
        public AlfaRefArray GetSelectedUserRefs()
        {
            return grid.DataSet.Selection;
        }


        /// <summary>
        /// Checks the pattern only when the chosen property is in the search panel's boolean list.
        /// "1", "0" and an empty pattern pass at once. Any other pattern passes only if
        /// GetDeletionRequestedPattern can read it as a boolean, so "true" passes and "yes" fails.
        /// </summary>
        private bool IsPatternValid()
        {
            bool bPatternValid = true;
            if (aSearchPan.BoolProperties.Contains(aSearchPan.Property.ToString()))
            {
                if (aSearchPan.Pattern == "1" || aSearchPan.Pattern == "0" || string.IsNullOrEmpty(aSearchPan.Pattern))
                {
                    return true;
                }
                string sqlWhere = GetDeletionRequestedPattern(aSearchPan.Pattern, out bPatternValid);
            }
            return bPatternValid;
        }

        /// <summary>
        /// Reloads the grid from the search panel. A profile clause opens "(AND". The no-password
        /// option adds IS_BRIRITOR = 1 and opens "(AND" itself if nothing came before. The pattern
        /// clause follows. A closing parenthesis is added only when "(AND" was opened. Example in
        /// profile view with a Name pattern of jo%: (AND Person.PROFILES ContainsOR &lt;ref&gt;
        /// Person.Name Like 'jo%').
        /// </summary>
        private void OnUpdate()
        {
            // Captured before the reload so these settings can be reapplied at the end.
            if (ds != null)
            {
                dsSettings = ds.GetSettings();
            }

            if (!IsPatternValid())
            {
                AlfaGui.ShowWarning(string.Format(
                    Tr.Translate("The property '{0}' is a property of the type Boolean.\r\nPlease select True or False for the criteria."),
                    aSearchPan.Property));
                aSearchPan.HighlightPattern();
                return;
            }
            string where = "";
            if (bProfileView) // user profiles
            {
                where += "(AND Person.PROFILES ContainsOR " + profileRef.ToSqlString();
            }
            else
            {
                // Outside profile view, the profile chosen in the search panel filters the list
                // only when a profile with that exact name exists.
                AlfaReference r = GetProfileRefByName(aSearchPan.Profile);
                if (r != null)
                {
                    where += "(AND Person.PROFILES ContainsOR " + r.ToSqlString();
                }
            }

            if (aSearchPan.UsersNoPassword)
            {                 
                if (string.IsNullOrEmpty(where))
                {
                    where += "(AND ";
                }
                where += " Person.IS_BRIRITOR = 1 ";
            }

            // A pattern clause with no profile or no-password clause before it stays bare, and
            // GetDataSet's own AND then holds it directly.
            if (aSearchPan.Pattern != "")
            {
                where += " " + GetWhereStatement(aSearchPan.Property, aSearchPan.Pattern);
            }
            if (where.StartsWith("(AND"))
            {
                where += ")";
            }

            // GetDataSet reads the maxUsers field, so it is zeroed to fetch every row when
            // filtering by empty password. Both exit paths below restore it.
            int iFinalMaxUsers = this.maxUsers;
            if (aSearchPan.UsersNoPassword)
            {
                maxUsers = 0; // replace the users DS max rec count because we need to filter if there's no password
            }
            AlfaDataSet usersDs = GetDataSet(where);

            // An empty or null result is shown as it is, after the real maxUsers is restored.
            if (AlfaDataSet.IsNullOrEmpty(usersDs))
            {
                maxUsers = iFinalMaxUsers;
                DataSet = usersDs;
                return;
            }

            // at this point we filter for "No Passwords" credentials
            if (aSearchPan.UsersNoPassword)
            {
                // Rows to drop are collected first and removed after the loop, so the indexes stay
                // valid while scanning. A user is dropped if its password is not empty or if its
                // type is System.
                AlfaRefArray userRemoveList = new AlfaRefArray();
                for (int i = 0; i < usersDs.Count; i++)
                {
                    AlfaUser user = ms.UserManager.ReadUser(usersDs.Rows[i].Reference);
                    if (!ms.UserManager.IsUserPasswordEmpty(usersDs.Rows[i].Reference))
                    {
                        userRemoveList.Add(usersDs.Rows[i].Reference);
                    }
                    else if (user.Type == UserType.System)
                    {
                        userRemoveList.Add(usersDs.Rows[i].Reference);
                    }
                }
                usersDs.RemoveRows(userRemoveList);
            }

            // add back the real max users and cut off excess rows
            if (aSearchPan.UsersNoPassword)
            {
                maxUsers = iFinalMaxUsers;
                // Trims the list to the real cap after filtering. With a cap of 300 and 450 users
                // left, rows 300 to 449 are removed, leaving 300. With 120 left nothing is
                // removed, and a cap of 0 never trims.
                if (iFinalMaxUsers > 0 && usersDs.Count > iFinalMaxUsers)
                {
                    AlfaRefArray userRemoveList = new AlfaRefArray();
                    for (int i = iFinalMaxUsers; i < usersDs.Count; i++)
                    {
                        userRemoveList.Add(usersDs.Rows[i].Reference);
                    }
                    usersDs.RemoveRows(userRemoveList);
                }
            }

            // Reapplies the previous data set's settings when there are any.
            if (dsSettings != null)
            {
                usersDs.ApplySettings(dsSettings);
            }

            // this means the SelectedIndexChanged will not be triggered ... so we need to make sure the button toggles get updated!
            if (usersDs.Selection.Count == 0 && actionBar != null)
            {
                actionBar.SetToggleButtonsStatus(0);
            }

            this.DataSet = usersDs;
            // Forces a resize so the layout follows the new grid content.
            AlfaResizeableForm.ForceResize(this);
        }

        /// <summary>
        /// Maps the selected search type to a Like clause. The pattern is escaped here, since
        /// OnUpdate passes the raw value. A type with no case returns an empty
        /// string.
        /// </summary>
        private string GetWhereStatement(AlfaUserDataSetPanel.SearchTypes srchType, string pattern)
        {
            // The raw value is kept for the deletion-flag branches, which pass it through
            // GetSqlString themselves. The other branches use the converted pattern.
            string rawPattern = pattern;
            pattern = AlfaSql.GetSqlString(pattern);
            string where = "";

            switch (srchType)
            {
                case AlfaUserDataSetPanel.SearchTypes.UserName:
                    where = "Person.USER_NAME Like '" + pattern + "'";
                    break;
                case AlfaUserDataSetPanel.SearchTypes.TechName:
                    where = "Person.TECH_NAME Like '" + pattern + "'";
                    break;
                case AlfaUserDataSetPanel.SearchTypes.DeletionRequest:
                    bool bIsBoolPattern = false;
                    where = GetDeletionRequestedPattern(rawPattern, out bIsBoolPattern);
                    break;
                case AlfaUserDataSetPanel.SearchTypes.Name:
                    where = "Person.Name Like '" + pattern + "'";
                    break;
                case AlfaUserDataSetPanel.SearchTypes.EMail:
                    where = "Person.EMail Like '" + pattern + "'";
                    break;
                case AlfaUserDataSetPanel.SearchTypes.AllCustomAttrs:
                    // The names come from joining customProps and splitting the result. Each name
                    // becomes an OR operand Person.<name> Like pattern, except DeletionRequested,
                    // which gets the boolean-aware clause. With [Dept, DeletionRequested] and
                    // pattern x this gives (OR Person.Dept Like 'x' <deletion clause>).
                    string[] attrs = customProps.ToCommaString().Split(',');
                    where = "(OR ";
                    for (int i = 0; i < attrs.Length; i++)
                    {
                        if (attrs[i] == "DeletionRequested")
                        {
                            bool bIsBoolPatternY = false;
                            where += GetDeletionRequestedPattern(rawPattern, out bIsBoolPatternY);
                        }
                        else
                        {
                            where += "Person." + attrs[i] + " Like '" + pattern + "' ";
                        }
                    }
                    where += ")";
                    break;
                // ORs the four text columns with the deletion clause. For a text pattern such as
                // %smith%, neither truth value matches, so the deletion clause stays a plain Like
                // on DeletionRequested.
                case AlfaUserDataSetPanel.SearchTypes.AllStandardAttrs:
                    where = "(OR " +
                        "Person.USER_NAME Like '" + pattern + "' " +
                        "Person.TECH_NAME Like '" + pattern + "' " +
                        "Person.Name Like '" + pattern + "' " +
                        "Person.EMail Like '" + pattern + "' ";
                    bool bIsBoolPatternX = false;
                    where += GetDeletionRequestedPattern(rawPattern, out bIsBoolPatternX);

                    where += " ) ";
                    break;
            }
            return where;
        }

        /// <summary>
        /// Builds a clause on DeletionRequested that reads the pattern as a boolean where it can,
        /// and reports through isBoolPattern whether it did. "true" or "1" becomes = 1. "false" or
        /// "0" becomes IS NULL or = 0, because a null flag counts as false. A pattern containing %
        /// is tested by the database against 'true', '1', 'false' and '0'. Anything else keeps the
        /// plain Like clause built first.
        /// </summary>
        private string GetDeletionRequestedPattern(string pattern, out bool isBoolPattern)
        {
            string where = "";
            isBoolPattern = false;
            string modifiedPattern = AlfaSql.GetSqlString(pattern);
            where = " Person.DeletionRequested Like '" + modifiedPattern + "' ";
            // The empty check runs after the Like clause is built. An empty pattern becomes %
            // here, matches both truth values in the % branch, and gets the clause covering NULL,
            // 0 and 1.
            if (string.IsNullOrEmpty(modifiedPattern))
            {
                modifiedPattern = "%";
            }

            if (modifiedPattern.ToLowerInvariant() == "true" || modifiedPattern == "1")
            {
                where = " Person.DeletionRequested = 1 ";
                isBoolPattern = true;
            }
            else if (modifiedPattern.ToLowerInvariant() == "false" || modifiedPattern == "0")
            {
                // Person.DeletionRequested can be NULL or FALSE
                where = " (OR Person.DeletionRequested IS NULL Person.DeletionRequested = 0) ";
                isBoolPattern = true;
            }
            else if (modifiedPattern.Contains("%"))
            {
                // Lowercased so that a pattern such as T% matches the lowercase literal 'true'.
                string pat = modifiedPattern.ToLowerInvariant();

                // check if pattern can have TRUE value
                bool bTrueExists = false;
                string stQuery = "SELECT 1 ";
                // A SELECT without a table needs FROM DUAL on Oracle; other drivers accept the
                // bare SELECT.
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    stQuery += " FROM DUAL ";
                }
                stQuery += " WHERE 'true' LIKE '" + pat + "'";
                stQuery += " OR '1' LIKE '" + pat + "'";
                AlfaDataSet ds = ms.GetDataSetSql(stQuery);
                // Any returned row means the pattern matches 'true' or '1'.
                if (ds != null && ds.Count > 0)
                {
                    bTrueExists = true;
                }

                // check if pattern can have FALSE value
                bool bFalseExists = false;
                stQuery = "SELECT 1 ";
                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle)
                {
                    stQuery += " FROM DUAL ";
                }
                stQuery += " WHERE 'false' LIKE '" + pat + "'";
                stQuery += " OR '0' LIKE '" + pat + "'";
                ds = ms.GetDataSetSql(stQuery);
                if (ds != null && ds.Count > 0)
                {
                    bFalseExists = true;
                }

                // When only one side matches, the clause covers just that value: f% matches
                // 'false' only and gives IS NULL or = 0. When neither side matches, isBoolPattern
                // stays false and the Like clause remains.
                isBoolPattern = bTrueExists || bFalseExists;
                if (bTrueExists && bFalseExists)
                {
                    where = " (OR Person.DeletionRequested IS NULL Person.DeletionRequested = 0 Person.DeletionRequested = 1 ) ";
                }
                else if (bTrueExists)
                {
                    where = " (OR Person.DeletionRequested = 1 ) ";
                }
                else if (bFalseExists)
                {
                    where = " (OR Person.DeletionRequested IS NULL Person.DeletionRequested = 0 ) ";
                }
            }
            where = " " + where + " ";
            return where;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Name = "AlfaAdminUserDataSetPanel";
            ResumeLayout(false);
        }
    }
}

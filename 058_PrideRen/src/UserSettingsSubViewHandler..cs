/*
 * Runs the user-settings subview, which covers language, system preferences (animations, default
 * profile and theme), personal settings (password-change flag, picture, password) and event
 * notifications. OnEnterView loads the user and settings into fields, builds cached data sets for
 * profiles, themes and cultures, and fills checkbox and list controls through SetupListDef and
 * GetDataSet. The OnGet handlers give controls copies of the cached sets. OnClickSubmit reads back
 * the section whose button was pressed and saves only what was flagged. When the language changes,
 * OnExitView applies the new culture to the model source. OnEnterView must run first, because
 * every other handler depends on the fields it fills.
 */
using AlfaCore;
using AlfaCore.UIThemes.Models;
using AlfaCore.UserNotifications;
using MibeNor;
using DevExpress.Utils;
using System;
using System.Linq;
using System.Text;
using QuanoLix;

namespace PrideRen
{
    [AlfaClass("ViewHandler")]
    public class UserSettingsSubViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Column names shared by SetupListDef, GetDataSet and OnClickSubmit; the three must agree
        /// for submitted values to be found.
        /// </summary>
        internal static class ColNames
        {
            internal const string Caption = "Caption";
            internal const string PropertyName = "PropertyName";
            internal const string Hint = "Hint";
            internal const string Selected = "Selected";
        }

        private AlfaPresentationApp presentationApp;
        private AlfaUser user;
        /// <summary>
        /// Settings object of the cached user. Submit edits it in place and then hands it to
        /// ChangeUserSettings.
        /// </summary>
        private AlfaUserSettings us;

        /// <summary>
        /// Cached at entry; OnGetProfiles hands out copies rather than this instance.
        /// </summary>
        private AlfaDataSet dsProfiles;
        private AlfaDataSet dsThemes;
        /// <summary>
        /// One row per usable culture, with a single "Name" column whose Datum holds the culture id
        /// as text.
        /// </summary>
        private AlfaDataSet dsCultures;
        private AlfaValue initialPictureVal;
        

        public UserSettingsSubViewHandler()
        {
        }
        

        #region Systemfunktionen
        #region OnExitView
        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false result leaves the current culture as it is.
            if (!bRes)
                return;
            {
                // Set by the language submit. Any bool stored here, true or false, causes the
                // user's default culture to be applied.
                object lChanged = aView.Globals[UserInfoSubviewsDefinitions.LanguageChanged];
                if (lChanged!=null && lChanged is bool)
                {
                    // The same id drives both the MM culture and the data culture. The login
                    // locale is then taken from the resulting MM culture name, so that setter must
                    // come first.
                    int cult = Cntx.ModelSource.User.UserSettings.DefaultCulture;
                    Cntx.ModelSource.SetMMCulture(cult);
                    Cntx.ModelSource.SetDataCulture(cult);
                    Cntx.ModelSource.LoginInfo.Locale = Cntx.ModelSource.GetMMCultureInfo()?.Name;
                    Cntx.ModelSource.UserManager.UpdateUserLoginDetail_LassAccess(Cntx.ModelSource.User);
                    Cntx.ModelSource.RecreateVoiceSupportManager();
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
                us = user.UserSettings;

                // The current profile is adjoined to the executable profiles so it can appear in
                // the list next to them.
                AlfaStrArray array = new AlfaStrArray(user.ExecutableProfiles);
                array.Adjoin(user.CurrentProfile.Name);

                dsProfiles = Cntx.CreateStringDataSet(array, true, true, false);
                // The row matching the saved default profile is preselected.
                dsProfiles.Select(us.DefaultProfile, true);

                array = new AlfaStrArray();
                AlfaStrArray captions = new AlfaStrArray();

                // Only visible and active themes are offered. Names and captions are added in
                // step, so row N of both arrays describes the same theme.
                foreach (UITheme ui in Cntx.ModelSource.ThemeManager.Themes)
                {
                    if (ui.Visibility == Visibility.Visible && ui.IsActive)
                    {
                        array.Add(ui.Name);
                        captions.Add(ui.Caption);
                    }
                }

                dsThemes = Cntx.CreateStringDataSet(array, captions, true, true);

                UITheme dtu = Cntx.ModelSource.User.GetCurrentUITheme(Cntx.ModelSource);
                if (dtu != null)
                {
                    // With no current theme nothing is preselected.
                    dsThemes.Select(dtu.Name, true);
                }

                AlfaMMCultureArray cultures = Cntx.ModelSource.MultiCultureManager.MMCultures;

                dsCultures = Cntx.CreateDataSet();
                dsCultures.AddColumn("Name", AlfaValueType.String);

                for (int i = 0; i < cultures.Count; i++)
                {
                    // CultureInfo.GetCultureInfo throws for an unknown culture id; the catch below
                    // would record that failure and end the rest of the setup.
                    System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(cultures[i].BaseCulture);
                    if (ci != null)
                    {
                        // ToTitleCase capitalises the native name; for example "español (españa)"
                        // becomes "Español (España)". This is display text only, while Datum keeps
                        // the numeric id used on submit.
                        string name = ci.TextInfo.ToTitleCase(ci.NativeName);
                        dsCultures.AddEmptyRow();
                        dsCultures.PutValue(dsCultures.Count - 1, "Name", new AlfaStrValue() { Datum = cultures[i].BaseCulture.ToString(), TranslatedDatum = name });
                        if (cultures[i].BaseCulture == us.DefaultCulture)
                        {
                            // The culture that matches the saved default is preselected.
                            dsCultures.Select(i, true);
                        }
                    }
                }

                AlfaControl lControlVisualizations = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.EnableAnimations);
                if (lControlVisualizations != null)
                {
                    // Checkbox controls use the strings "True" and "False".
                    lControlVisualizations.Data = us.AnimatedVisualizations ? "True" : "False";
                }

                AlfaControl lControlChangePassword = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.ChangePassword);
                if (lControlChangePassword != null)
                {
                    lControlChangePassword.Data = user.ChangePassword ? "True" : "False";
                }

                // A copy is taken so later edits to the view's Picture value cannot change the
                // baseline used by the personal-settings submit.
                initialPictureVal = ((AlfaView)aView).BaseInstance.GetValue("Picture").GetCopy();

                // notifications
                bool allNotifications = false;
                // With no Notifications object on the user, every checkbox below starts unchecked.
                if (user.Notifications != null)
                {
                    allNotifications = user.UserPermissions.HasNotificationAccess(UserNotificationsManager.EventNotificationTypes.ALL);
                }

                foreach (UserNotificationsManager.EventNotificationTypes evNotificationType in Enum.GetValues(typeof(UserNotificationsManager.EventNotificationTypes)))
                {
                    // Controls are looked up by "chk_" plus the enum member name, so a control is
                    // filled only when a member with that name exists.
                    AlfaControl lEventNotificationControl = (AlfaControl)aView.FindControl("chk_" + evNotificationType.ToString());
                    if (lEventNotificationControl != null)
                    {
                        // Access to ALL checks every box; otherwise each type is checked by its
                        // own permission.
                        var selected = allNotifications;
                        if (!selected && user.Notifications != null)
                        {
                            selected = user.UserPermissions.HasNotificationAccess(evNotificationType);
                        }
                        lEventNotificationControl.Data = selected ? "True" : "False";
                    }
                }

                AlfaControl lcontrolSystemPreferences = aView.FindControl(UserInfoSubviewsDefinitions.ListSystemPreferencesControlName) as AlfaControl;
                if (lcontrolSystemPreferences != null)
                {
                    GenericListDef listDef = lcontrolSystemPreferences.ControlDef as GenericListDef;
                    // The list is configured before its data set is attached, so the column
                    // definitions match the columns GetDataSet creates.
                    this.SetupListDef(listDef);
                    lcontrolSystemPreferences.DataSet = GetDataSet(listDef);
                }

                AlfaControl lcontrolNotifications = aView.FindControl(UserInfoSubviewsDefinitions.ListNotificationsControlName) as AlfaControl;
                if (lcontrolNotifications != null)
                {
                    GenericListDef listDef = lcontrolNotifications.ControlDef as GenericListDef;
                    this.SetupListDef(listDef);
                    lcontrolNotifications.DataSet = GetDataSet(listDef);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Makes the list fixed and plain: no select-all, search, headers or reordering, with a
        /// text column showing PropertyName and Hint and a Boolean column bound to Selected.
        /// </summary>
        private void SetupListDef(GenericListDef listDef)
        {
            listDef.ListOptions.CanToggleAllSelection = false;
            listDef.ListOptions.CanSearch = false;
            listDef.ListOptions.ShowColHeaders = false;
            listDef.ListOptions.CanReorder = false;
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Text, ColNames.PropertyName, "", ColNames.Hint, "", false);
            listDef.ListOptions.AddColumnDefinition(GenericListDef.ListOptionsDef.ColumnType.Boolean, ColNames.Selected, "", "", "", true);
        }
        #endregion OnEnterView
        #endregion Systemfunktionen

        /// <summary>
        /// Builds the rows for one of the two list controls, chosen by the control's name; any
        /// other name gets the columns but no rows. OnClickSubmit relies on this layout: row 0 of
        /// the preferences list is the animations row, and each notification row's PropertyName
        /// Datum is an enum member name.
        /// </summary>
        public AlfaDataSet GetDataSet(QuanoLix.GenericListDef control)
        {
            AlfaDataSet ds = new AlfaDataSet();

            ds.AddColumn(ColNames.PropertyName, AlfaValueType.String);
            ds.AddColumn(ColNames.Selected, AlfaValueType.Boolean);
            ds.AddColumn(ColNames.Hint, AlfaValueType.String);

            var lPropertyNameCol = ds.GetColIndex(ColNames.PropertyName);
            var lSelectedCol = ds.GetColIndex(ColNames.Selected);
            var lHintCol = ds.GetColIndex(ColNames.Hint);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.ShowRowNumbers = false;
            ds.Info.ShowSelectRowColumn = false;
            ds.Info.PersistClientSideState = false;
            // Column captions go through the MM translation, while row texts below use Translate.
            ds.Info.CreateColInfo(Tr.TranslateMM("Caption"), lPropertyNameCol);
            ds.Info.CreateColInfo(Tr.TranslateMM("Hint"), lHintCol);
            ds.Info.CreateColInfo(Tr.TranslateMM("Enabled"), lSelectedCol).BooleanStyle = CheckBoxStyle.CheckBox;

            if (control.Name == UserInfoSubviewsDefinitions.ListSystemPreferencesControlName)
            {
                ds.AddEmptyRow();
                // The single preferences row. OnClickSubmit reads its Selected cell back by index
                // 0.
                ds[ds.Count - 1].Values[lPropertyNameCol] = new AlfaStrValue(Tr.Translate(AlfaUIControlTexts.Animations.GetDescription()));
                ds[ds.Count - 1].Values[lSelectedCol] = new AlfaBoolValue(us.AnimatedVisualizations);
                ds[ds.Count - 1].Values[lHintCol] = new AlfaStrValue(Tr.Translate(AlfaUIControlTexts.AnimationsInfo.GetDescription()));
                // Editing the checkbox raises a property-changed event instead of waiting for the
                // list to submit.
                ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex(ColNames.Selected)).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.FirePropertyChanged;
            }
            else if (control.Name == UserInfoSubviewsDefinitions.ListNotificationsControlName)
            {
                // Access to ALL checks every row, but ALL itself gets no row of its own.
                bool allNotifications = Cntx.ModelSource.User.UserPermissions.HasNotificationAccess(UserNotificationsManager.EventNotificationTypes.ALL);
                foreach (UserNotificationsManager.EventNotificationTypes evNotificationType in Enum.GetValues(typeof(UserNotificationsManager.EventNotificationTypes)))
                {
                    if (evNotificationType == UserNotificationsManager.EventNotificationTypes.ALL)
                        continue;
                    ds.AddEmptyRow();
                    // Datum keeps the enum member name so submit can parse it back; the translated
                    // description is only for display.
                    ds[ds.Count - 1].Values[lPropertyNameCol] = new AlfaStrValue(evNotificationType.ToString(), Tr.Translate(evNotificationType.GetDescription()));
                    bool selected = allNotifications || Cntx.ModelSource.User.UserPermissions.HasNotificationAccess(evNotificationType);
                    ds[ds.Count - 1].Values[lSelectedCol] = new AlfaBoolValue(selected);
                    // The row tag repeats the enum name.
                    ds[ds.Count - 1].Tag = evNotificationType.ToString();
                    ds.CreateCellInfo(ds.Count - 1, ds.GetColIndex(ColNames.Selected)).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.FirePropertyChanged;
                }
            }
            // Row ids are generated after all rows are added, so every row gets one.
            ds.GenerateRowID();
            return ds;
        }

        #region ControlHandlers
        #region onGetProfiles
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetProfiles(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // A fresh copy is given to the control so its selection changes do not touch the
                // cached set; dsProfiles must already have been built by OnEnterView.
                aCtrl.DataSet = Cntx.CreateDataSet();
                aCtrl.DataSet.CopyFrom(dsProfiles);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
            return;
        }
        #endregion onGetProfiles


        #region onGetThemes
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetThemes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Same copy pattern as OnGetProfiles, using the themes cached by OnEnterView.
                aCtrl.DataSet = Cntx.CreateDataSet();
                aCtrl.DataSet.CopyFrom(dsThemes);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
            return;
        }
        #endregion onGetThemes

        #region onGetLanguages
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLanguages(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The control receives its copy before the cached selection is reset below, so the
                // copy keeps the selection the cache had at that moment.
                aCtrl.DataSet = Cntx.CreateDataSet();
                aCtrl.DataSet.CopyFrom(dsCultures);

                // All rows are cleared, then the row whose Datum equals the current default
                // culture id is selected again in the cached set.
                dsCultures.SelectAll(false);

                for (int i = 0; i < dsCultures.Count; i++)
                {
                    // Column 0 is the "Name" column built in OnEnterView.
                    AlfaStrValue obj = dsCultures[i].Values[0] as AlfaStrValue;
                    if (obj != null)
                    {
                        AlfaStrValue v = obj as AlfaStrValue;
                        if (v != null)
                        {
                            if (v.Datum == us.DefaultCulture.ToString())
                            {
                                (dsCultures[i]).IsSelected = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
            return;
        }
        #endregion onGetLanguages

        #region OnClickSubmit
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnClickSubmit(IAlfaView aView, IAlfaControl aCtrl)
        {
            bool bProfilesChanged = false;
            bool bUsPropValueChanged = false;
            bool bNotificationsValueChanged = false;
            bool bPasswordChangeSelected = false;
            bool bUserImageChanged = false;
            string oldPasswd = "";
            string newPasswd1 = "";
            string newPasswd2 = "";
            bool errOnPictureSaveInMemory = false;
            AlfaValue currentPicture = null;

            try
            {
                // Each submit button handles only its own section. Any other control name returns
                // below without saving anything.
                if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitLanguageButtonControlName)
                {
                    IAlfaControl cc = aView.FindControl(UserInfoSubviewsDefinitions.RadioButtonLanguages);
                    if (cc != null)
                    {
                        var iSelection = cc.DataSet.SelectedIndexes;
                        if (iSelection.Count > 0)
                        {
                            bUsPropValueChanged = true;
                            // The globals flag is set before parsing, so it stays set even if the
                            // parse fails. In that case the method returns before saving, and
                            // OnExitView still applies the user's unchanged default culture.
                            aView.Globals[UserInfoSubviewsDefinitions.LanguageChanged] = true;
                            int val;
                            // Datum holds the culture id written as text in OnEnterView, for
                            // example "1031" parses to 1031.
                            if (!int.TryParse(((AlfaStrValue)(cc.DataSet[iSelection[0]].Values[0])).Datum, out val))
                                return;
                            us.DefaultCulture = val;
                        }
                    }
                }
                else
                if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitSystemPreferencesButtonControlName)
                {
                    AlfaControl cc = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.ListSystemPreferencesControlName);
                    if (cc != null && cc.DataSet != null && cc.DataSet.Count > 0)
                    {
                        bUsPropValueChanged = true;
                        // Row 0 is the animations row that GetDataSet creates for this list.
                        us.AnimatedVisualizations = cc.DataSet.GetBool(0, ColNames.Selected);
                    }
                    // Profile and theme are read from the first selected row's first column; when
                    // nothing is selected the setting is left unchanged.
                    cc = (AlfaControl)aView.FindControl("cmbProfile");
                    if (cc != null)
                    {
                        var iSelection = cc.DataSet.SelectedIndexes;
                        if (iSelection.Count > 0)
                        {
                            bUsPropValueChanged = true;
                            string lActivity = cc.DataSet[iSelection[0]].GetString(0);
                            us.DefaultProfile = lActivity;
                        }
                    }
                    cc = (AlfaControl)aView.FindControl("cmbTheme");
                    if (cc != null)
                    {
                        var iSelection = cc.DataSet.SelectedIndexes;
                        if (iSelection.Count > 0)
                        {
                            bUsPropValueChanged = true;
                            string lActivity = cc.DataSet[iSelection[0]].GetString(0);
                            us.DefaultTheme = lActivity;
                        }
                    }
                }
                else if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitPersonalSettingsButtonControlName)
                {
                    AlfaControl cc = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.ChangePassword);
                    if (cc != null)
                    {
                        // Setting the flag on the user object is enough to schedule SaveUser
                        // below.
                        user.ChangePassword = cc.Data.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                        bProfilesChanged = true;
                    }

                    AlfaControl userPictureControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.UserPicture);
                    if (userPictureControl != null)
                    {
                        currentPicture = ((AlfaView)aView).BaseInstance.GetValue("Picture");
                        if (currentPicture != null)
                            currentPicture = currentPicture.GetCopy();
                        else
                            currentPicture = null;
                        // The picture counts as changed when there was none and now there is one,
                        // or when the stored copy does not Equal the current one.
                        if ((initialPictureVal == null && currentPicture != null) ||
                            (initialPictureVal != null && !initialPictureVal.Equals(currentPicture)))
                            bUserImageChanged = true;
                    }

                    AlfaControl oldPasswdControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.OldPassword);
                    AlfaControl newPasswd1Control = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.NewPassword1);
                    AlfaControl newPasswd2Control = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.NewPassword2);

                    if (oldPasswdControl != null && newPasswd1Control != null && newPasswd2Control != null)
                    {
                        oldPasswd = oldPasswdControl.Data;
                        newPasswd1 = newPasswd1Control.Data;
                        newPasswd2 = newPasswd2Control.Data;

                        // Here only the first new field is compared with the old one. For example,
                        // old "a", new1 "a" and new2 "b" requests no change, while old "a" and
                        // new1 "b" does.
                        if (oldPasswd != newPasswd1)
                            bPasswordChangeSelected = true;
                    }
                }
                else if (aCtrl.Name == UserInfoSubviewsDefinitions.SubmitNotificationSettingsButtonControlName)
                {
                    // The list is emptied in memory before the control is looked up. It is saved
                    // only when the control has rows, because only then is
                    // bNotificationsValueChanged set.
                    user.UserPermissions.Notifications.Clear();

                    AlfaControl lcontrolNotifications = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.ListNotificationsControlName);
                    if (lcontrolNotifications != null && lcontrolNotifications.DataSet != null && lcontrolNotifications.DataSet.Count > 0)
                    {
                        bNotificationsValueChanged = true;
                        user.UserPermissions.Notifications.Clear();
                        for (int i = 0; i < lcontrolNotifications.DataSet.Count; i++)
                        {
                            // Only checked rows are kept. Rows whose PropertyName does not parse
                            // as an enum member are skipped.
                            if (lcontrolNotifications.DataSet.GetBool(i, ColNames.Selected))
                            {
                                if (lcontrolNotifications.DataSet.GetValue(i, ColNames.PropertyName) is AlfaStrValue lPropertyName)
                                {
                                    string propName = lPropertyName.Datum;
                                    UserNotificationsManager.EventNotificationTypes type;
                                    if (Enum.TryParse(propName, out type))
                                    {
                                        // The stored entry is the parsed member's own name, so
                                        // only valid names are written.
                                        user.UserPermissions.Notifications.Add(type.ToString());
                                    }
                                }
                            }
                        }
                    }

                }
                else
                    return;

                // Without a stored user reference nothing is persisted, though edits already made
                // to the user or settings objects stay in memory.
                if (user.Reference.IsEmpty)
                    return;

                if (bPasswordChangeSelected)
                {
                    Cntx.ModelSource.UserManager.ChangePassword(user, newPasswd1, newPasswd2, oldPasswd,
                        DateTime.Now, false, true);
                    {
                        AlfaControl staticPwdMessageControl = (AlfaControl)aView.FindControl(UserInfoSubviewsDefinitions.StaticPwdMessage);
                        if (staticPwdMessageControl != null)
                            staticPwdMessageControl.Data = Tr.Translate(AlfaInfo.PasswordModified.GetDescription());
                    }
                }

                if (bUsPropValueChanged)
                {
                    // Language, animations, profile and theme changes are all saved through this
                    // single settings call.
                    Cntx.ModelSource.ChangeUserSettings(us);
                }

                if (bProfilesChanged || bNotificationsValueChanged)
                {
                    // The last argument passes whether the password-change flag was edited in this
                    // submit.
                    Cntx.ModelSource.UserManager.SaveUser(user, null, false, bProfilesChanged);
                }

                /* changeUserImage */
                if (bUserImageChanged)
                {
                    var modelSource = this.Cntx.ModelSource;
                    // An in-memory transaction is opened only when none is active, and the finally
                    // block closes only a transaction opened here.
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
                        // passed to EndInMemoryTransaction and gates the Tag below.
                        errOnPictureSaveInMemory = true;

                        // Refreshing the baseline means a repeat submit without a new picture does
                        // not write again.
                        initialPictureVal = currentPicture?.GetCopy();
                        aView.Globals[UserInfoSubviewsDefinitions.UserPictureChanged] = true;
                    }
                    finally
                    {
                        if (startTransaction)
                            modelSource.EndInMemoryTransaction(errOnPictureSaveInMemory);
                    }
                }

                // The view is tagged after a completed picture write or after any settings change.
                if ((bUserImageChanged && errOnPictureSaveInMemory) || bUsPropValueChanged)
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

/*
 * Runs a user editor view through its lifecycle. OnEnterView loads the edited person, its
 * login-detail instance and its permissions into fields and controls. The OnGetControlData
 * handlers then fill single controls, several of them reusing that cached state (user, bInit and
 * the two permission data sets). When the view is confirmed, OnExitView validates the type and
 * rights combination and normalises names. It then copies control values back into the person and
 * login-detail instance, writes REST and module permissions, queues profile-removal changes and
 * may send an onboarding mail. OnEnterView has to run before the other handlers, because they
 * dereference user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Rest;
using AlfaCore.Infrastructure.WidspreadChanges;
using PrideRen;

using QuanoLix;
using Microsoft.Extensions.DependencyInjection;

using MMRepository = ZendeLin.MMRepository;

namespace ITPlanSolution
{
    /************************************ ADMIN_UserEditorHandler *************************************/
    [AlfaClass("EditorHandler")]
    public class ADMIN_UserEditorHandler : AlfaExecutable
    {
        /// <summary>
        /// False until OnGetUserTypes has selected the stored TYPE once; after that, refreshes keep
        /// whatever the type combo currently shows.
        /// </summary>
        bool bInit = false;
        /// <summary>
        /// Read in OnEnterView and used by the PAT, API access, module and exit handlers.
        /// </summary>
        AlfaUser user;

        /// <summary>
        /// When true, OnGetUserTypes drops the x_alfacollab description from the offered user
        /// types.
        /// </summary>
        protected bool bTrial;
        /// <summary>
        /// True when no PERSON row has REFSTR equal to the view's base reference, meaning the
        /// record is new. It drives the managed-user defaults on entry and the onboarding mail on
        /// exit, and it blocks the session user refresh.
        /// </summary>
        protected bool bUserCreation;

        /// <summary>
        /// Built on the first OnGetAPIAccess call; later calls only copy the control's selection
        /// into it. OnExitView rewrites REST access only when this is non-null, so if the control
        /// never requested data, stored access is left as it was.
        /// </summary>
        protected AlfaDataSet restAccessDS;
        /// <summary>
        /// Same lifecycle as restAccessDS, but for module permissions; when it is null, OnExitView
        /// leaves module access untouched.
        /// </summary>
        protected AlfaDataSet expandAccessDS;

        /// <summary>
        /// Teams user id captured on entry and kept non-null, so OnExitView can compare it
        /// case-insensitively with the edited TeamsID.
        /// </summary>
        private string oldTeamsID = "";
        /// <summary>
        /// PROFILES as they were on entry, captured only when the profiles control is visible and
        /// enabled; if it stays null, OnExitView queues no profile-removal changes.
        /// </summary>
        private AlfaRefArray _userProfiles;
        /// <summary>
        /// Control name and login-detail column for the managed-user flag; both are shared by
        /// OnEnterView and OnExitView.
        /// </summary>
        private string _ctrlBriritorManagedUser = "chkBriritorManagedUser"; //$NON-NLS-1$ 
        private string _dbColNameBriritorManagedUser = "IS_BRIRITOR"; //$NON-NLS-1$ 

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            // Any exception goes to the view's error state instead of propagating, so every step
            // after the failing one is skipped.
            try
            {
                //Is this user Creation
                AlfaDataSet checkDS = Cntx.ModelSource.GetDataSetSql("SELECT 1 FROM PERSON WHERE REFSTR ='" + Convert.ToString(aView.BaseReference).Replace("'", "''") + "' ");
                // A zero-row result means the person does not exist yet, so the editor treats this
                // as user creation.
                bUserCreation = (checkDS.Count == 0);

                user = Cntx.ModelSource.UserManager.ReadUser(aView.BaseReference);

                IAlfaControl edtPAT = aView.FindControl("edtPAT");
                if (edtPAT != null)
                {
                    // The PAT control is shown only while the repository manager is active; when
                    // it is hidden, OnGetPAT and OnExitView both skip it because they check
                    // Visible.
                    if (!MMRepository.RepositoryManager.IsActive(Cntx.ModelSource))
                    {
                        edtPAT.Visible = false;
                    }
                    else
                    {
                        edtPAT.Visible = true;
                        edtPAT.Data = user.PersonalAccessToken;
                    }
                }

                // Hides the mandates page outside mandate mode.
                CheckMandateMode(aView);

                // The login-detail instance holds the password expiry, the change-password flag,
                // the managed flag, the PAT and the Teams tokens; OnExitView fetches it again and
                // writes these values back.
                AlfaInstance pwdHistoryInstance = Cntx.ModelSource.UserManager.GetUserLoginDetailInstanceForUpdate(aView.BaseReference);
                AlfaControl PWDEXPIREDATE = aView.FindControl("PWDEXPIREDATE") as AlfaControl;
                DateTime expDate = Cntx.GetDateTimeValue(pwdHistoryInstance, "PWDEXPIREDATE");
                // DateTime.MinValue is treated as no expiry date, which leaves the control empty;
                // the short date string is parsed again on exit with DateTime.Parse.
                if (PWDEXPIREDATE != null && expDate != DateTime.MinValue)
                {
                    PWDEXPIREDATE.Data = Cntx.GetDateTimeValue(pwdHistoryInstance, "PWDEXPIREDATE").ToShortDateString();
                }

                // The PWDEXPIREDATE variable is reused for the other login-detail controls.
                PWDEXPIREDATE = aView.FindControl("CHANGEPASSWORD") as AlfaControl;
                if (PWDEXPIREDATE != null)
                {
                    // bool.ToString gives "True" or "False", which OnExitView turns back into a
                    // bool with bool.Parse.
                    PWDEXPIREDATE.Data = Cntx.GetBoolValue(pwdHistoryInstance, "CHANGEPASSWORD").ToString();
                }

                PWDEXPIREDATE = aView.FindControl(_ctrlBriritorManagedUser) as AlfaControl;
                if (PWDEXPIREDATE != null)
                {
                    PWDEXPIREDATE.Data = Cntx.GetBoolValue(pwdHistoryInstance, _dbColNameBriritorManagedUser).ToString();
                }

                // New users start as managed users; this writes to the person object, the
                // login-detail instance and the checkbox above.
                if (bUserCreation)
                {
                    Cntx.PutValue(aView.BaseReference, "IS_BRIRITOR", true);
                    Cntx.PutValue(pwdHistoryInstance, _dbColNameBriritorManagedUser, true);
                    // At this point PWDEXPIREDATE still refers to the managed-user checkbox found
                    // just above.
                    if (PWDEXPIREDATE != null)
                        PWDEXPIREDATE.Data = true.ToString();
                }

                // With Teams off, the Teams fields are only disabled, not removed, so OnExitView
                // still finds TeamsID and compares it.
                if (AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource).TeamsEnabled == false)
                {
                    IAlfaControl control = aView.FindControl("TeamsID");
                    if (control != null)
                        control.Enabled = false;
                    control = aView.FindControl("TeamsInternalID");
                    if (control != null)
                        control.Enabled = false;
                }

                // A null Teams id is stored as an empty string, so the ToLower comparison in
                // OnExitView always has a string to work on.
                oldTeamsID = user.teamsInfo.TeamsUserId;
                if (oldTeamsID == null)
                    oldTeamsID = "";

                PrideRen.AlfaControl control2 = aView.FindControlByProperty("PROFILES");
                // The profile snapshot is taken only when the user can actually edit the profiles.
                if (control2 != null && control2.Visible && control2.Enabled)
                {
                    _userProfiles = Cntx.GetRefArrayValue(aView.BaseReference, "PROFILES");
                }
            }
            catch (Exception x)
            {
                aView.ErrorState.Set(x, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetUserTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Remove the unknown type
                AlfaStrArray fields = new AlfaStrArray(EnumCommonExtensions.GetEnumDescriptions<UserType>());
                // The offered types are every UserType description except NoAccess and Master.
                fields.Remove(UserType.NoAccess.ToString());
                fields.Remove(UserType.Master.ToString());
                if (bTrial)
                {
                    fields.Remove(UserType.x_alfacollab.GetDescription());
                }

                AlfaDataSet userTypeDS = Cntx.CreateStringDataSet(fields, false, false, false);
                string str = UserType.NamedUser.ToString();
                // On the first call, the stored TYPE decides the selection; later calls keep the
                // current combo value, so a refresh does not reset the user's choice.
                if (bInit == true)
                {
                    str = aView.GetControlValue("cmbType", true);
                }
                else
                {
                    // int.MinValue means TYPE is unset, so NamedUser stays the default. A stored
                    // number is cast through byte to UserType, and its description is selected.
                    int type = Cntx.GetIntValue(aView.BaseReference, "TYPE");
                    if (type != int.MinValue)
                    {
                        UserType userType = (UserType)(byte)type;
                        str = userType.GetDescription();
                    }
                    bInit = true;
                }

                // Selects the row whose text matches the chosen description.
                userTypeDS.Select(str, true);
                aCtrl.DataSet = userTypeDS;
            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetPAT(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The visibility tested here was set in OnEnterView from the repository manager
                // state.
                if (aCtrl.Visible)
                    aCtrl.Data = user.PersonalAccessToken;
            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetAPIAccess(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The first call lists the endpoints and ticks the ones the user already has.
                // Later calls copy the control's current selection into the cached set, so
                // OnExitView reads the user's edits from restAccessDS.
                if (restAccessDS == null)
                {
                    restAccessDS = Cntx.CreateDataSet();
                    restAccessDS.AddColumn("Name", AlfaValueType.String);
                    foreach (var entry in EnumExtensions.GetEnumValueWithDescription<RestEndPointMethods>(true, true))
                    {
                        // Enum members whose value is zero are not listed.
                        if ((ulong)entry.Object > 0)
                        {
                            // The row datum is the enum member name, which OnExitView parses back
                            // with Enum.TryParse; the translated datum holds the displayed
                            // description.
                            AlfaDataSetRow row = restAccessDS.AddRow(entry.Object.ToString());
                            row.Values[0].TranslatedDatum = entry.Name;
                            row.IsSelected = user.UserPermissions.HasRestAccess(entry.Object);
                        }
                    }
                }
                else
                {
                    restAccessDS.SelectedIndexes = new AlfaIntArray(aCtrl.DataSet.SelectedIndexes);
                }

                aCtrl.DataSet = restAccessDS;

            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetExpandModules(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (expandAccessDS == null)
                {
                    expandAccessDS = Cntx.CreateDataSet();
                    expandAccessDS.AddColumn("Name", AlfaValueType.String);
                    // Unlike the REST list, every module returned here becomes a row, and each is
                    // ticked from the user's current module access.
                    foreach (var entry in ExpandManager.GetModulesForUserPermissions(Cntx.ModelSource))
                    {
                        AlfaDataSetRow row = expandAccessDS.AddRow(entry.Object.ToString());
                        row.Values[0].TranslatedDatum = entry.Name;
                        row.IsSelected = user.UserPermissions.HasExpandAccess(entry.Object);
                    }
                }
                else
                {
                    expandAccessDS.SelectedIndexes = new AlfaIntArray(aCtrl.DataSet.SelectedIndexes);
                }

                aCtrl.DataSet = expandAccessDS;
            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetLocales(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string preferredLanguage = Cntx.GetStrValue(aView.BaseReference, "PreferredLanguage");
                AlfaDataSet dataSet = Cntx.CreateDataSet("", "");
                dataSet.AddColumn("Name", AlfaValueType.String, true);
                // Offers one row per specific culture, such as "en-US", which displays as its
                // DisplayName.
                var infos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                for (int idx = 0; idx < infos.Length; idx++)
                {
                    var culture = infos[idx];
                    var value = dataSet.AddEmptyRow()[0];
                    value.Set(culture.Name);
                    // Exact, case-sensitive match against the stored PreferredLanguage; the
                    // selection uses idx, which equals the row index because rows are added in
                    // culture order.
                    if (culture.Name == preferredLanguage)
                    {
                        dataSet.Select(idx, true);
                    }
                    value.TranslatedDatum = culture.DisplayName;
                }

                //Add another record with no value...
                dataSet.InsertRow(0);
                dataSet.Sort();
                aCtrl.DataSet = dataSet;
            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetApiPwd(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string apiPassWord = Cntx.GetStrValue(aView.BaseReference, "USER_HASH");
                // The stored USER_HASH is HTML-encoded and wrapped in table markup for an HTML
                // display control, so characters like < show as text.
                aCtrl.Data = "<dummy><table class=\"htmlviewtxt\"><tr><td>" + System.Net.WebUtility.HtmlEncode(apiPassWord) + "</td></tr></table></dummy>";  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetApiTokenDuration(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string apiTokenDuration = Cntx.GetStrValue(aView.BaseReference, "ApiTokenDuration");
                // A blank duration defaults to "20" and is also written to the record, so just
                // displaying the control fills in the default; OnExitView uses the same default.
                if (string.IsNullOrEmpty(apiTokenDuration.Trim()))
                {
                    apiTokenDuration = "20";
                    Cntx.PutValue(aView.BaseReference, "ApiTokenDuration", apiTokenDuration);
                }
                aCtrl.Data = apiTokenDuration;
            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnGenerateApiPassword(IAlfaView aView, IAlfaControl aCtrl)
        {
            //Retrieve User information
            string sUser_ID = Cntx.GetStrValue(aView.BaseReference, "ID");
            string sEmail = Cntx.GetStrValue(aView.BaseReference, "Email");
            string sName = Cntx.GetStrValue(aView.BaseReference, "Name");
            string sFirstName = Cntx.GetStrValue(aView.BaseReference, "FirstName");
            string sPasswordText = AlfaTokenGenerator.GetSecretKey(sUser_ID + "_" + sEmail + "_" + sName + "_" + sFirstName);
            // OnGetApiPwd later shows this value HTML-encoded.
            Cntx.PutValue(aView.BaseReference, "USER_HASH", sPasswordText);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // A false bRes means the view was not confirmed, so nothing is validated or
                // written.
                if (bRes == false)
                    return;

                UserType type = UserType.NamedUser;
                Enum.TryParse<UserType>(Cntx.GetStrValue(aView.BaseReference, "TYPE"), out type);

                string userName;
                UserType userType = UserType.NoAccess;
                // userType stays NoAccess when there is no type combo, so none of the switch cases
                // below apply.
                if (aView.FindControl("cmbType") != null)
                {
                    userName = aView.GetControlValue("cmbType", true);
                    // An empty combo value clears TYPE and leaves userType as NoAccess; otherwise
                    // TYPE is stored as the enum's int, which OnGetUserTypes reads back.
                    if (userName != "")
                    {
                        userType = EnumCommonExtensions.GetEnumValueFromDescription<UserType>(userName);
                        Cntx.PutValue(aView.BaseReference, "TYPE", (int)userType);
                    }
                    else
                        Cntx.ClearValue(aView.BaseReference, "TYPE");
                }

                var control = aView.FindControlByProperty("DiagramDesignerAccess");
                // Without a designer-access control, the flag defaults to true; the NamedUser case
                // below overrides that with false.
                if (control == null)
                {
                    Cntx.PutValue(aView.BaseReference, "DiagramDesignerAccess", true);
                }

                bool hasElevatedRights = false;
                // NamedUser first rejects any elevated-rights checkbox showing "True" (the
                // bool.ToString form). Both handled cases then set hasElevatedRights, which
                // forbids profiles below; every other type leaves it false.
                switch (userType)
                {
                    case UserType.NamedUser:
                        var control3 = aView.FindControlByProperty("BatchAccess");
                        if (control3 != null && control3.Data == "True")
                            throw new AlfaCoreException(Tr.Translate("Elevated rights cannot be assigned to Anonymous users."));

                        if (control != null)
                        {
                            if (control.Data == "True")
                                throw new AlfaCoreException(Tr.Translate("Elevated rights cannot be assigned to Anonymous users."));
                        }
                        else
                        {
                            Cntx.PutValue(aView.BaseReference, "DiagramDesignerAccess", false);
                        }

                        control3 = aView.FindControlByProperty("ApiAccess");
                        if (control3 != null && control3.Data == "True")
                            throw new AlfaCoreException(Tr.Translate("Elevated rights cannot be assigned to Anonymous users."));

                        control3 = aView.FindControlByProperty("ExpandAccess");
                        if (control3 != null && control3.Data == "True")
                            throw new AlfaCoreException(Tr.Translate("Elevated rights cannot be assigned to Anonymous users."));

                        hasElevatedRights = true;
                        break;
                    case UserType.x_alfacollab:
                        string userName2 = Cntx.GetStrValue(aView.BaseReference, "USER_NAME");
                        string email = Cntx.GetStrValue(aView.BaseReference, "EMail");
                        // A collaborator with no user name gets the email address as the user
                        // name, when one is present.
                        if (string.IsNullOrWhiteSpace(userName2) && !string.IsNullOrWhiteSpace(email))
                            Cntx.PutValue(aView.BaseReference, "USER_NAME", email);
                        hasElevatedRights = true;
                        break;
                }

                AlfaRefArray profileRefs = Cntx.GetRefArrayValue(aView.BaseReference, "PROFILES");
                // For example, a NamedUser with even one profile in PROFILES gets an error, and
                // nothing further is written.
                if (hasElevatedRights && profileRefs.Any())
                    throw new AlfaCoreException(Tr.Translate("User Profiles can only be assigned to Named Users."));

                var nameCtrl = aView.FindControlByProperty("TECH_NAME");
                // TECH_NAME is composed only when no control edits it. FirstName "Jane" and Name
                // "Doe" give "Jane Doe"; a missing part gives just the other part, with no stray
                // space.
                if (nameCtrl == null)
                {
                    string firstName = Cntx.GetStrValue(aView.BaseReference, "FirstName");
                    string name = Cntx.GetStrValue(aView.BaseReference, "Name");
                    string techName = firstName;
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (!string.IsNullOrEmpty(techName))
                            techName += " ";
                        techName += name;
                    }
                    Cntx.PutValue(aView.BaseReference, "TECH_NAME", techName);
                }

                userName = Cntx.GetStrValue(aView.BaseReference, "USER_NAME");
                // The name is upper-cased before CheckUserName and stored that way, so "jdoe" is
                // checked and saved as "JDOE".
                userName = userName.ToUpperInvariant();
                Cntx.ModelSource.UserManager.CheckUserName(aView.BaseReference, userName);
                Cntx.PutValue(aView.BaseReference, "USER_NAME", userName);

                // Check mail format
                string sMail = Cntx.GetStrValue(aView.BaseReference, "EMail");
                // A blank email skips format validation.
                if (sMail.Trim() != "")
                    SecurityUtils.ValidateEMail(sMail);

                // Date
                AlfaInstance pwdHistoryInstance = Cntx.ModelSource.UserManager.GetUserLoginDetailInstanceForUpdate(aView.BaseReference);
                // Each login-detail value starts as the stored one and is replaced by the
                // control's value when the control exists. DateTime.Parse throws on unparseable
                // text, and the outer catch reports that as a view error.
                string val = Cntx.GetStrValue(pwdHistoryInstance, "PWDEXPIREDATE");
                AlfaControl PWDEXPIREDATE = aView.FindControl("PWDEXPIREDATE") as AlfaControl;
                if (PWDEXPIREDATE != null)
                    val = aView.GetControlValue("PWDEXPIREDATE", true);
                if (val != null && !string.IsNullOrWhiteSpace(val))
                {
                    Cntx.PutValue(pwdHistoryInstance, "PWDEXPIREDATE", DateTime.Parse(val));
                }
                else
                    Cntx.ClearValue(pwdHistoryInstance, "PWDEXPIREDATE");

                // Boolean
                val = Cntx.GetStrValue(pwdHistoryInstance, "CHANGEPASSWORD");
                // A missing change-password value defaults to "False"; bool.Parse accepts "True"
                // or "False" in any case and throws on any other text.
                if (string.IsNullOrEmpty(val))
                    val = "False";
                PWDEXPIREDATE = aView.FindControl("CHANGEPASSWORD") as AlfaControl;
                if (PWDEXPIREDATE != null)
                    val = aView.GetControlValue("CHANGEPASSWORD", true);
                if (val != null && !string.IsNullOrWhiteSpace(val))
                {
                    Cntx.PutValue(pwdHistoryInstance, "CHANGEPASSWORD", bool.Parse(val));
                }
                else
                    Cntx.ClearValue(pwdHistoryInstance, "CHANGEPASSWORD");

                // briritor managed user boolean
                val = Cntx.GetStrValue(pwdHistoryInstance, _dbColNameBriritorManagedUser);
                // Same pattern for the managed-user flag, but with no default, so a blank value
                // clears the column.
                PWDEXPIREDATE = aView.FindControl(_ctrlBriritorManagedUser) as AlfaControl;
                if (PWDEXPIREDATE != null)
                    val = aView.GetControlValue(_ctrlBriritorManagedUser, true);
                if (val != null && !string.IsNullOrWhiteSpace(val))
                {
                    Cntx.PutValue(pwdHistoryInstance, _dbColNameBriritorManagedUser, bool.Parse(val));
                }
                else
                    Cntx.ClearValue(pwdHistoryInstance, _dbColNameBriritorManagedUser);


                var teamsIdctrl = aView.FindControl("TeamsID") as AlfaControl;
                if (teamsIdctrl != null)
                {
                    val = aView.GetControlValue("TeamsID", true);
                    if (val == null)
                        val = "";
                    // Only a case-insensitive change of the Teams id clears the stored Teams
                    // refresh token and token date. For example, "User@X" and "user@x" keep the
                    // tokens.
                    if (val.ToLower() != oldTeamsID.ToLower())
                    {
                        Cntx.ClearValue(pwdHistoryInstance, "TEAMS_REFRESH_TOKEN");
                        Cntx.ClearValue(pwdHistoryInstance, "TEAMS_TOKEN_DATE");
                    }
                }

                //ExcludeFromAnonymization
                val = Cntx.GetStrValue(aView.BaseReference, "ExcludedFromAnonymization");
                AlfaControl ExcludedFromAnonymization = aView.FindControl("ExcludedFromAnonymization") as AlfaControl;
                if (ExcludedFromAnonymization != null)
                    val = aView.GetControlValue("ExcludedFromAnonymization", true);
                // A blank exclusion flag is stored as false rather than cleared.
                if (string.IsNullOrEmpty(val))
                    val = "False";
                if (val != null && !string.IsNullOrWhiteSpace(val))
                {
                    Cntx.PutValue(aView.BaseReference, "ExcludedFromAnonymization", bool.Parse(val));
                }
                else
                    Cntx.ClearValue(aView.BaseReference, "ExcludedFromAnonymization");

                // check API TOKEN Max Duration
                val = Cntx.GetStrValue(aView.BaseReference, "ApiTokenDuration");
                if (string.IsNullOrEmpty(val))
                    val = "20";
                AlfaControl ctrlTokenDuration = aView.FindControl("txtApiTokenDuration") as AlfaControl;
                if (ctrlTokenDuration != null)
                    val = aView.GetControlValue("txtApiTokenDuration", true);
                // Text that is not an integer, such as "abc", is reset to 20, and the control is
                // set back to "20"; a parsed value of zero or less, such as "0" or "-5", aborts
                // with an error.
                int tokenDuration = 0;
                try
                {
                    tokenDuration = int.Parse(val);
                }
                catch (Exception e)
                {
                    if (ctrlTokenDuration != null)
                        aView.SetControlValue("txtApiTokenDuration", "20");
                    tokenDuration = 20;
                    val = "20";
                }
                if (tokenDuration <= 0)
                {
                    throw new AlfaCoreException(Tr.Translate("The value for the REST API v2 Token Duration is not valid."));
                }

                // The duration is stored as the validated string.
                Cntx.PutValue(aView.BaseReference, "ApiTokenDuration", val);

                // rest access
                if (restAccessDS != null)
                {
                    // All REST access is cleared first and then granted only for selected rows, so
                    // unticked endpoints lose access.
                    user.UserPermissions.RestUsage.ClearAccess();
                    for (int i = 0; i < restAccessDS.Count; ++i)
                    {
                        RestEndPointMethods value;
                        if (restAccessDS[i].IsSelected)
                            if (Enum.TryParse<RestEndPointMethods>(restAccessDS.GetString(i, "Name", false), out value))
                                user.UserPermissions.RestUsage.SetAccess(value, true);
                    }
                }
                //Expand modules
                if (expandAccessDS != null)
                {
                    // Every parseable module row is set explicitly to its tick state; rows whose
                    // name does not parse are skipped.
                    for (int i = 0; i < expandAccessDS.Count; ++i)
                    {
                        ExpandModule.Types value;
                        if (Enum.TryParse<ExpandModule.Types>(expandAccessDS.GetString(i, "Name", false), out value))
                        {
                            user.UserPermissions.SetExpandAccess(value, expandAccessDS[i].IsSelected);
                        }
                    }
                }

                //Save user Rest and UI version permissions
                user.UserPermissions.SaveIntoDatabase(Cntx.ModelSource, user.Reference);

                IAlfaControl edtPAT = aView.FindControl("edtPAT");
                // The PAT is written only when its control is shown; an empty value clears the
                // stored token.
                if (edtPAT != null && edtPAT.Visible)
                {
                    if (!string.IsNullOrEmpty(edtPAT.Data))
                        Cntx.PutValue(pwdHistoryInstance, "PAT", edtPAT.Data);
                    else
                        Cntx.ClearValue(pwdHistoryInstance, "PAT");
                }

                // For each profile held on entry but no longer in PROFILES, a
                // WidespreadChangeUserProfile is queued with the session id, the profile, the
                // upper-cased user name and the user reference. This happens only in the web
                // application with a logged-in user.
                if (_userProfiles != null && user != null && profileRefs != _userProfiles)
                {
                    for (int i = 0; i < _userProfiles.Count; i++)
                    {
                        if (!profileRefs.Contains(_userProfiles[i]) && Cntx.ModelSource.AlfaProduct == AlfaProducts.WebApplication && Cntx.ModelSource.User != null)
                        {
                            IWidespreadChangesCollection wideSpreadChanges = Cntx.ModelSource.ServiceProvider.GetService<IWidespreadChangesCollection>();
                            WidespreadChangeUserProfile widespreadChange = new WidespreadChangeUserProfile(Cntx.ModelSource.WebSessionID, _userProfiles[i], userName, user.Reference);
                            wideSpreadChanges.Add(widespreadChange);
                        }
                    }
                }

                if (bUserCreation && user != null)
                {
                    // New users are read again by reference; when OnboardingMailForUser returns
                    // true, a non-empty email is required before the onboarding mail is sent.
                    AlfaUser userFull = Cntx.ModelSource.UserManager.ReadUser(user.Reference);
                    if (Cntx.ModelSource.UserManager.OnboardingMailForUser(userFull))
                    {
                        if (string.IsNullOrEmpty(userFull.EMail))
                            throw new AlfaCoreException(Tr.Translate("An Briritor managed user cannot be created without a proper email address."));
                        Cntx.ModelSource.UserManager.SendUserOnboardingMail(userFull);
                    }
                }

                // When the edited user is the logged-in one (references compared as strings), the
                // session's user object is replaced with a refreshed copy.
                if (Cntx.ModelSource.User != null && !bUserCreation && user != null && Cntx.ModelSource.User.Reference.ToString() == user.Reference.ToString())
                {
                    Cntx.ModelSource.User = Cntx.ModelSource.UserManager.RefreshUser(Cntx.ModelSource.User);
                }

            }
            catch (Exception x) { aView.ErrorState.Set(x, AppError.Error); }
        }

        /// <summary>
        /// Called from OnEnterView; it only hides the mandates page and never makes it visible.
        /// </summary>
        protected void CheckMandateMode(IAlfaView aView)
        {
            // mandate page only visible in mandate mode
            IAlfaControl ctrlMandatesPage = aView.FindControl("MandatesPage");
            if (ctrlMandatesPage != null && !Cntx.RightsManager.MandateMode)
            {
                ctrlMandatesPage.Visible = false;
            }
        }

    }
}

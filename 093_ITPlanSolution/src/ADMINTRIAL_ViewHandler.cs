/*
 * Serves the search view that lists user accounts of the class "Person" and runs the
 * administrative actions on them. GetSimpleSql builds the query from the search string, the search
 * properties, any selector or profile restriction and a required EXPIREDATE. OnGetSimpleDataSet
 * then post-processes the returned rows: it fills a LASTLOGIN column from one bulk login-detail
 * query, strikes out expired users, drops rows rejected by the view's check boxes, flags users
 * over the failed-login limit and rewrites the caption. OnExecuteAction dispatches button actions
 * by name over the selected users. The anonymization action runs in two passes: the first asks for
 * confirmation and renames the action, and the second registers the job. The other handlers set a
 * navigation target, block edits of the current user, default a new user's expiry date and remove
 * deleted users.
 */
namespace ITPlanSolution
{
    using QuanoLix;
    using AlfaCore;
    using ZendeLin;
    using PrideRen;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// View handler for the administration of user accounts.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ADMINTRIAL_ViewHandler : SRCH_Simple_ViewHandler
    {
        /// <summary>
        /// Constructor. 
        /// </summary>
        public ADMINTRIAL_ViewHandler()
        {
        }

        /// <summary>
        /// Triggered when the view is loaded.
        /// </summary>
        /// <param name="aView"> The view being loaded. </param>
        public override void OnEnterView(IAlfaView aView)
        {
            // Any exception raised here is recorded on the view's error state and not rethrown, so
            // a failure can leave the default processing partly done.
            try
            {
                // Copies the context flag into the matching control before the default processing
                // runs. The value "True" is the same string that OnGetSimpleDataSet compares check
                // box data against.
                if (Cntx.GetBoolValue(aView.ContextReference, "OnlyUsersWithoutPassword"))
                {
                    AlfaControl ctrl = aView.FindControlByProperty("OnlyUsersWithoutPassword");
                    // A view without a control bound to this property is left as it is; there is
                    // no error.
                    if (ctrl != null)
                    {
                        ctrl.Data = "True";
                    }
                }

                // Execute the default processing
                base.OnEnterView(aView);

                // Set the class name
                Cntx.PutValue(aView.ContextReference, "ClassName", "Person");
            }
            catch (Exception ex)
            {
                // Errors are reported through the view and not thrown to the caller.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Triggered when the view is initialized.
        /// </summary>
        /// <param name="aCntx"> Context of the object. </param>
        /// <param name="anObject"> The presentation object to be updated. </param> 
		/// <param name="aClassNames"> List of classes that can be instantiated in the view. </param>
        protected override void InitPresentationObject(IAlfaContext aCntx, AlfaPresentationObject anObject, AlfaStrArray aClassNames)
        {
            // Sets the inherited flag; the base implementation of this method is not called here.
            bInit = true;

            // Hide the password reset buttons when password criteria are enforced
            if (Cntx.ModelSource.Alias.ServerOptions.EnforcePasswordCriteria)
            {
                // Each lookup is null-checked, so a view that lacks one of the buttons hides only
                // the other. The regenerate-password buttons stay visible whatever the option
                // says.
                AlfaButton btn = anObject.FindButtonByName("ResetAllPasswords");
                if (btn != null) btn.Visible = false;

                // The buttons are only hidden. OnExecuteAction still handles "ResetAllPasswords"
                // and "ResetPassword" if either action arrives.
                btn = anObject.FindButtonByName("ResetPassword");
                if (btn != null) btn.Visible = false;
            }
        }

        /// <summary>
        /// Triggered after each query at startup and after each search.
        /// </summary>
        /// <param name="anObject"> The presentation object that was used by this action. </param>
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            // An exception anywhere outside the inner highlighting block is recorded on the
            // presentation object's error state, and the rest of the post-processing is skipped.
            try
            {
                // Set the application's default class.
                Cntx.PutValue(anObject.ContextInstance, "ClassName", "Person");

                // Execute default processing
                base.OnGetSimpleDataSet(anObject);

                // Without a dataset there is nothing to post-process. The class name and the
                // default processing have still been applied.
                if (anObject.DataSet == null)
                {
                    return;
                }

                // The LASTLOGIN column is added empty and filled row by row below. Rows with no
                // login-detail entry, or whose entry holds DateTime.MinValue, keep no value.
                anObject.DataSet.AddColumn("LASTLOGIN", AlfaValueType.Date, true);

                // Creates the display info for the new column with a translated caption, keyed by
                // the column's index in the dataset.
                AlfaDataSetColInfo colInfo = anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Last Login"), anObject.DataSet.GetColIndex("LASTLOGIN"));

                // Create a dataset to get LASTLOGIN attribute
                string strSql = "SELECT LASTLOGIN, A_USER, FAILEDLOGINCOUNT FROM ALFA_USERLOGIN_DETAIL";
                // The whole login-detail table is read in one query. Each result row is later
                // matched by comparing A_USER with the row reference's string form, so no per-user
                // query is needed.
                AlfaCore.AlfaDataSet loginDataSet = Cntx.ModelSource.GetDataSetSql(strSql);

                // dataSet and anObject.DataSet are the same object, so writes through either name
                // affect the displayed result.
                AlfaCore.AlfaDataSet dataSet = anObject.DataSet;
                // Today is captured once with no time part, so every row is compared against the
                // same midnight value.
                DateTime today = DateTime.Today;
                // The default display info is created before the per-row formatting below assigns
                // RowInfo values.
                dataSet.CreateDefaultInfo();

                // References to drop are collected here and removed only after the loop, so the
                // index i stays valid while the rows are walked. One reference can be added by
                // more than one filter.
                AlfaRefArray refs2Remove = new AlfaRefArray();

                // A single pass applies the expiry formatting, both check box filters and the
                // last-login fill to every row, including rows that will be removed.
                for (int i = 0; i < dataSet.Count; i++)
                { 
                    // Mark the row if it has expired.
                    DateTime expire = dataSet.GetDate(i, "EXPIREDATE");
                    // Strict comparison: a user whose EXPIREDATE is yesterday is marked, but one
                    // whose EXPIREDATE equals today's date is not marked until the next day.
                    if (today > expire)
                    {
                        // Expired rows get red and white colors and an 8-point Tahoma strikeout
                        // font. They stay in the list and are only restyled.
                        dataSet.Rows[i].RowInfo = new AlfaDataSetRowInfo(Color.Red, Color.White, dataSet.GetFont("Tahoma", 8, FontStyle.Strikeout));
                    }

                    // check if we are listing only the users without password
                    AlfaControl chk = (AlfaControl)anObject.View.FindControl("chkUsersNoPass");

                    // The filter applies only when the control exists and its data is exactly
                    // "True". The control is looked up again for every row.
                    if (chk != null && chk.Data == "True")
                    {
                        // A row survives this filter only if TYPE is non-negative and not 4, the
                        // boolean attribute tested in the next branch is true, and the user
                        // manager reports an empty password. For example, TYPE -1 or 4 is dropped
                        // at once, whatever its password state.
                        int userType = Cntx.GetIntValue(dataSet.Rows[i].Reference, "TYPE");
                        // Before checking if the user has a password, need to make sure it is an "Internal/Briritor user" 
                        if (userType < 0
                            || userType == 4) // Reflective users don't have a user name or password.
                        {
                            // Negative types and type 4 are removed without querying the password
                            // at all.
                            refs2Remove.Add(dataSet.Rows[i].Reference);
                        }
                        else if (!Cntx.GetBoolValue(dataSet.Rows[i].Reference, "IS_BRIRITOR"))
                        {
                            // Rows whose boolean attribute is false are dropped before the
                            // password check runs.
                            refs2Remove.Add(dataSet.Rows[i].Reference);
                        }
                        else if (!Cntx.ModelSource.UserManager.IsUserPasswordEmpty(dataSet.Rows[i].Reference))
                        {
                            // Only users whose password is empty remain when the no-password
                            // filter is on.
                            refs2Remove.Add(dataSet.Rows[i].Reference);
                        }
                    }

                    // The deletion filter is independent of the no-password filter. The control is
                    // looked up first by its plain name.
                    chk = (AlfaControl)anObject.View.FindControl("chkOnlyDeletionRequested");
                    // Falls back to the same name prefixed with ":" when the plain name is not
                    // found.
                    if (chk == null) chk = (AlfaControl)anObject.View.FindControl(":chkOnlyDeletionRequested");

                    // When the box is checked, only users with DeletionRequested true are kept.
                    if (chk != null && chk.Data == "True"
                        && !Cntx.GetBoolValue(dataSet.Rows[i].Reference, "DeletionRequested"))
                    {
                        // A row dropped by both filters is added to the list twice.
                        refs2Remove.Add(dataSet.Rows[i].Reference);
                    }

                    // Update last login attribute based on login dataset
                    AlfaDataSetRow row = loginDataSet.FindRowByValue("A_USER", dataSet[i].Reference.ToString());
                    // A user with no matching row in the login-detail query keeps an empty
                    // LASTLOGIN.
                    if (row != null)
                    {
                        // The column index is resolved from the login query's own columns, not
                        // from the displayed dataset.
                        DateTime dLastLogin = row.GetDate(loginDataSet.GetColIndex("LASTLOGIN"));
                        // DateTime.MinValue is treated as "never logged in" and left blank instead
                        // of showing the minimum date.
                        if (dLastLogin != DateTime.MinValue)
                        {
                            // Writes into the column added above, located by name in the displayed
                            // dataset.
                            dataSet.Rows[i].Values[anObject.DataSet.GetColIndex("LASTLOGIN")].Set(dLastLogin);
                        }
                    }
                }

                // After removal, dataSet.Count reflects only the remaining rows; the highlighting
                // loop and the caption use that count.
                dataSet.RemoveRows(refs2Remove);

                // Highlight users that surpassed the maximum number of bad login count set in the server options.
                try
                {
                    // This second pass covers only the rows that remain. Any exception stops the
                    // highlighting but keeps the filtered dataset and its caption logic.
                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        // Removing any formatting in case the user's count is back to 0.
                        anObject.DataSet[i].Category = ("FailedLoginCountOK");
                        // A limit of 0 or less disables highlighting, so every row keeps the
                        // "FailedLoginCountOK" category set just above.
                        if (Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins > 0)
                        {
                            // Starts at 0, so a user with no login record is never highlighted
                            // unless the limit could be met by 0, which the check above excludes.
                            int iCount = 0;
                            // Prefers the FAILEDLOGINCOUNT column from the bulk query. Otherwise
                            // the count is read per row through the user's LOGINDETAIL reference.
                            if (loginDataSet.Columns.Contains("FAILEDLOGINCOUNT"))
                            {

                                AlfaDataSetRow row = loginDataSet.FindRowByValue("A_USER", dataSet[i].Reference.ToString());

                                // When no login-detail row matches, the count stays 0.
                                if (row != null)
                                {
                                    // The count comes from the bulk query row found by the same
                                    // A_USER match used for LASTLOGIN.
                                    iCount = row.GetInt(loginDataSet.GetColIndex("FAILEDLOGINCOUNT"));
                                }

                            }
                            else
                            {
                                // get the reference to the login detail.
                                AlfaReference logindetail = Cntx.GetRefValue(anObject.DataSet[i].Reference, "LOGINDETAIL");
                                // A null or empty login-detail reference leaves the count at 0.
                                if (!AlfaReference.IsNullOrEmpty(logindetail))
                                    iCount = Cntx.GetIntValue(logindetail, "FAILED_LOGIN_COUNT");
                            }

                            // The limit is inclusive: with MaxFailedLogins 3, a count of 3 or more
                            // gives "FailedLoginCountKO", while 2 stays OK.
                            if (iCount >= Cntx.ModelSource.Alias.ServerOptions.MaxFailedLogins)
                            {
                                anObject.DataSet[i].Category = ("FailedLoginCountKO");
                            }
                        }
                    }
                }
                catch (Exception )
                {
                    // Something went wrong with the sql query.
                }

                // Verify for special circumstances to tell the user that not all users are listed.
                if (refs2Remove.Count > 0)
                {
                    // The caption is rewritten only when some rows were dropped. For any view not
                    // named "SRCH_SimpleSearch", maxRecCount stays -1, so the "first N results"
                    // note can never be added there.
                    int maxRecCount = -1;
                    if (anObject.View.ViewDef.Name == "SRCH_SimpleSearch")
                    {
                        maxRecCount = iMaxRecCount;
                    }

                    // The count shown is the count after filtering, not the number of rows the
                    // query returned.
                    anObject.CaptionBarString = string.Format(SolTr.Translate("Found: {0}"), dataSet.Count.ToString());

                    // The note is added only when the remaining count equals the row limit. For
                    // example, with iMaxRecCount 100 and 100 rows left, the caption becomes
                    // "Found: 100 The first 100 results are displayed." with an Info bar.
                    if (dataSet.Count > 0 && dataSet.Count == maxRecCount)
                    {
                        anObject.CaptionBarType = CaptionBarType.Info;
                        anObject.CaptionBarString += " " + string.Format(SolTr.Translate("The first {0} results are displayed."), maxRecCount);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the post-processing is reported on the presentation object.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Get the query that returns the dataset when a search is performed.
        /// </summary>
        /// <param name="anObject"> The presentation object that was used by this action. </param>
        /// <param name="aClassDef"> Definition of the class being instantiated. </param>
        /// <param name="aShowProps"> The properties to be included in the search definition. </param>
        /// <returns> The SQL query. </returns>
        protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, SelectorClassDef aClassDef, string aShowProps)
        {
            // The class found here supplies the property definitions for every search item built
            // below.
            AlfaClass cls = Cntx.ModelSource.FindClassByName(aClassDef.ClassName);

            AlfaSql sqlResult = null;

            // Add the restriction from the selector class, if there is one and skip terms 
            string dataSetRestriction = "";
            // A selector class with its own DataSetSql contributes a parametrized restriction. The
            // "BASE" reference and the instance reference are the parameters.
            if (aClassDef.DataSetSql != "")
            {
                ObjectDataSetDef objDataSetDef = new ObjectDataSetDef(Cntx);
                AlfaReference refObject = Cntx.GetRefValue(cntxInst, "BASE");
                dataSetRestriction = AlfaSql.GetParametrizedSql(Cntx, aClassDef.DataSetSql, refObject, cntxInst.Reference);
            }

            // Compose the search string
            string searchString = Cntx.GetStrValue(anObject.ContextReference, "SearchString");
            // The search string is trimmed before wildcards are added, so surrounding spaces never
            // reach the query.
            searchString = searchString.Trim();
            // The search manager may append wildcards; the result is tested again for emptiness
            // just below.
            searchString = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchString);
            if (searchString != "")
            {
                // Only a non-empty string is converted to its SQL string form.
                searchString = AlfaSql.GetSqlString(searchString);
            }


            // The show-properties string is passed as both the second and third arguments.
            sqlResult = new AlfaSql(aClassDef.ClassName, aShowProps, aShowProps);
            if (searchString != "")
            {
                AlfaStrArray searchProps = Cntx.GetStrArrayValue(cntxInst, "SearchProperties");
                // With exactly one search property, Where is that property's single search item.
                // With no search properties, the search string adds no condition at all.
                if (searchProps.Count == 1)
                {
                    AlfaProperty prop = cls.GetProperty(searchProps[0]);
                    if (prop == null)
                    {
                        // An unknown property name aborts the query with an exception that ends
                        // with the missing name.
                        throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + searchProps[0]);
                    }

                    AlfaValue defaultValue = prop.MakeValue();
                    // The search string is converted through the property's own value type. If the
                    // value is not defined afterwards, no condition is added for that property.
                    defaultValue.Set(searchString);

                    if (defaultValue.Defined())
                    {
                        string whereString = sqlResult.CreateSearchItem(prop.Name, defaultValue, false);
                        sqlResult.Where = whereString;
                    }
                }

                // With several properties, each defined, non-empty item is appended with a space
                // and the result is wrapped in prefix form. For example, items A and B give "(OR
                // A B)".
                if (searchProps.Count > 1)
                {
                    string strWhere = "";
                    for (int i = 0; i < searchProps.Count; i++)
                    {
                        AlfaProperty prop = cls.GetProperty(searchProps[i]);
                        if (prop == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + searchProps[i]);
                        }

                        AlfaValue defaultValue = prop.MakeValue();
                        defaultValue.Set(searchString);

                        if (defaultValue.Defined())
                        {
                            string whereString = sqlResult.CreateSearchItem(prop.Name, defaultValue, false);
                            if (whereString != "")
                            {
                                strWhere = strWhere + " " + whereString;
                            }
                        }
                    }

                    // If no property produced an item, Where is set to an empty string and no
                    // search condition applies.
                    if (strWhere != "")
                    {
                        strWhere = "(OR " + strWhere + ")";
                    }

                    sqlResult.Where = strWhere;
                }
            }

            // Get profile filter, if there is one
            AlfaReference profile = Cntx.GetRefValue(anObject.ContextReference, "Profile");
            // A selected profile appends " PROFILES ContainsOR '<profile>' " to the restriction.
            // The combined filter always ends with EXPIREDATE IS NOT NULL: with no conditions it
            // is that clause alone, and with search item X and no restriction it becomes "(AND X
            // EXPIREDATE IS NOT NULL)".
            if (!profile.IsEmpty)
            {
                dataSetRestriction = dataSetRestriction + " PROFILES ContainsOR '" + profile + "' ";
            }

            // Add filters. Filter empty EXPIREDATE.
            if (dataSetRestriction == "" && sqlResult.Where == "")
                sqlResult.Where = "EXPIREDATE IS NOT NULL";
            else
                sqlResult.Where = "(AND " + sqlResult.Where + dataSetRestriction + " EXPIREDATE IS NOT NULL)";

            // Do not limit the number of rows if there is an existing restriction.
            if (dataSetRestriction == "")
            {
                // The row limit is applied only when neither a selector restriction nor a profile
                // filter was added. Any restriction, a profile alone included, returns all
                // matching rows.
                sqlResult.MaxRecCount = iMaxRecCount;
            }

            // Callers receive the query with Where always set and with MaxRecCount set only in the
            // unrestricted case.
            return sqlResult;
        }

        #region Method OnExecuteAction (SRCH_SimpleSearch ADMINTRIAL)

        /// <summary>
        /// Triggered by the activated action.
        /// </summary>
		/// <param name="anObject"> The presentation object that was used by this action. </param>
        /// <param name="anInfo"> Object containing the action properties. </param>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Any exception not caught inside a case is recorded on the presentation object.
            // Whatever message or next operation was already set on anInfo stays as it is.
            try
            {
                string sName = anInfo.Name;

                // Dispatch is by exact, case-sensitive action name. An unknown name falls through
                // the switch and sets no message or next operation.
                switch (sName)
                {
                    // Applies to the selected users. Only users with a non-empty USER_NAME are
                    // changed, and users without one are skipped silently.
                    case "SetAsSelfReflectiveUser":
                        AlfaUserManager selfRefLib = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray selfRefRefs = new AlfaRefArray();
                        selfRefRefs = anObject.GetSelection();

                        AlfaStrArray usersNotReflective = new AlfaStrArray();

                        bool bIssues = false;
                        // A failure for one user is logged and flagged, and the loop continues
                        // with the next user.
                        for (int i = 0; i < selfRefRefs.Count; i++)
                        {
                            if (!String.IsNullOrEmpty(Cntx.GetStrValue(selfRefRefs[i], "USER_NAME")))
                            {
                                try
                                {
                                    // The change goes through the model's user manager, not the
                                    // local manager instance created above.
                                    Cntx.ModelSource.UserManager.SetAsSelfReflectiveUser(selfRefRefs[i]);
                                }
                                catch (Exception ex)
                                {
                                    bIssues = true;
                                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                                }
                            }
                        }

                        // Alert the user in case some refs cases issues when setting them to self-reflective or if none were changed.
                        if (selfRefRefs.Count == 0)
                            anInfo.Message = SolTr.Translate("No users have been found.");
                        else if (bIssues)
                            anInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
                        else
                            anInfo.Message = SolTr.Translate("The users have been successfully changed.");


                        // The summary message reports success even when every selected user was
                        // skipped for lacking a USER_NAME.
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;

                    // Both names share one body; the name chosen decides the direction of the
                    // change.
                    case "SetAsExternalUser":
                    case "SetAsInternalUser":
                        AlfaUserManager extUsrLib = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray extUsrRefs = new AlfaRefArray();
                        extUsrRefs = anObject.GetSelection();

                        AlfaStrArray intUsrRefs = new AlfaStrArray();

                        bool bIssrExt = false;
                        // True only for "SetAsInternalUser". "SetAsExternalUser" passes false to
                        // the same call.
                        Boolean bInternal = string.Equals(anInfo.Name, "SetAsInternalUser", StringComparison.OrdinalIgnoreCase);
                        for (int i = 0; i < extUsrRefs.Count; i++)
                        {
                            if (!String.IsNullOrEmpty(Cntx.GetStrValue(extUsrRefs[i], "USER_NAME")))
                            {
                                try
                                {
                                    // Errors are handled as in the self-reflective case: logged,
                                    // flagged and the loop continues.
                                    Cntx.ModelSource.UserManager.SetAsInternalUser(extUsrRefs[i], bInternal);
                                }
                                catch (Exception ex)
                                {
                                    bIssrExt = true;
                                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                                }
                            }
                        }

                        // Alert the user in case some refs cases issues when setting them to internal or external or if none were changed.
                        if (extUsrRefs.Count == 0)
                            anInfo.Message = SolTr.Translate("No users have been found.");
                        else if (bIssrExt)
                            anInfo.Message = SolTr.Translate("The operation has been completed but errors have occurred.");
                        else
                            anInfo.Message = SolTr.Translate("The users have been successfully changed.");


                        // The result message follows the same three-way rule: nothing selected,
                        // some errors, or success.
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;

                    // Anonymization runs in two passes. "AnonymizeUser" only asks for confirmation
                    // and renames the action to "AnonymizeUserMM". The second name re-runs the
                    // checks and registers the job.
                    case "AnonymizeUser":
                    case "AnonymizeUserMM":
                        AlfaClass personClass = Cntx.ModelSource.FindClassByName("Person");
                        AlfaAnonymizationManager anManager = null;
                        // If the Person class does not allow anonymization, nothing is done beyond
                        // the message and a refresh.
                        if (!personClass.ShouldBeAnonymized)
                        {
                            anInfo.Message = SolTr.Translate("The class Person has not been specified to allow data anonymization.");
                            anInfo.NextOperation = ButtonOperation.Refresh;
                            break;
                        }

                        AlfaUserManager uMngr = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray anRefs = new AlfaRefArray();
                        anRefs = anObject.GetSelection();

                        int notToAnon = 0;
                        string refsToPrint = "";

                        AlfaRefArray anRefsNexcluded = new AlfaRefArray();
                        // First remove the users that excluded from anonymization.
                        for (int i = 0; i < anRefs.Count; i++)
                        {
                            // Users whose instance has ExcludedFromAnonymization set are counted
                            // in notToAnon. The rest are kept and listed comma-separated in
                            // refsToPrint.
                            if (!Cntx.ModelSource.GetInstance(anRefs[i]).GetBoolValue("ExcludedFromAnonymization").Datum)
                            {
                                anRefsNexcluded.Add(anRefs[i]);
                                if (!string.IsNullOrEmpty(refsToPrint)) refsToPrint += ",";
                                refsToPrint += anRefs[i]?.ToString();
                            }
                            else
                                notToAnon++;
                        }

                        string errMsg = "";
                        bool mmChanges = false;
                        AlfaStrArray exceptionMessage = new AlfaStrArray();
                        bool bIssrUser = false;
                        try
                        {
                            // Now create the log reference.
                            if (anRefsNexcluded.Count > 0)
                            {
                                // A manager is built only when at least one selected user is not
                                // excluded, and it is initialized with those users.
                                anManager = new AlfaAnonymizationManager(Cntx.ModelSource);
                                anManager.Init(anRefsNexcluded);
                                // Because of the short-circuit, ChangeExpandMM(false) is called
                                // only when the first call returned false. If the first call
                                // returns true, mmChangesReflective is true without the second
                                // call.
                                mmChanges = anManager.ChangeExpandMM(true);
                                bool mmChangesReflective = (mmChanges || anManager.ChangeExpandMM(false));


                                // Remove the custom expand on the history metaclass.
                                anManager.Dispose();
                                // Disposed here and set to null so that the finally block does not
                                // dispose it a second time.
                                anManager = null;
                                // First pass: a copy of the button carries the confirmation
                                // message, and the next operation is set to Action under the new
                                // name. The break leaves the switch, so the summary messages below
                                // are skipped.
                                if(anInfo.Name == "AnonymizeUser")
                                {
                                    string msg = SolTr.Translate("This operation will anonymize the user's information. Would you like to proceed?");
                                    if (mmChanges)
                                    {
                                        // The longer warning is used only when meta-model objects
                                        // would change.
                                        msg = SolTr.Translate("This operation will anonymize the user's information. It will also change meta-model objects to anonymize any technical information associated with the user. Changing the technical information associated with that user will result in a server disconnection and will require a restart of the server upon completion of the anonymization action. Would you like to proceed?");
                                    }
                                    anInfo.NextOperation = ButtonOperation.Action;
                                    anInfo.ShowConfirmation = true;
                                    AlfaButton btn = new AlfaButton();
                                    btn.XmlDef = anInfo.Button.XmlDef;
                                    btn.Operation = anInfo.Button.Operation;
                                    btn.ConfirmMessage = msg;
                                    btn.Name = anInfo.Button.Name;
                                    anInfo.Button = btn;
                                    anInfo.Name = "AnonymizeUserMM";
                                    break;
                                }

                                // Second pass: a history entry with status "Pending" is created.
                                // The job is then registered for the non-excluded users together
                                // with the meta-model flag.
                                AlfaReference logRef = AlfaAnonymizationManager.CreateAnonymizeHistoryEntry(Cntx.ModelSource, "Pending", true);
                                AlfaAnonymizationManager.RegisterAnonymizePersonJob(Cntx.ModelSource, logRef, anRefsNexcluded, false, mmChangesReflective);
                            }

                        }
                        catch (Exception exp)
                        {
                            // The exception text becomes the user-facing message, unless every
                            // selected user was excluded.
                            bIssrUser = true;
                            errMsg = exp.Message;
                            LogHelper.WriteDebug(LogSubjects.Core, exp.Message, exp);
                        }
                        finally
                        {
                            // Runs on every path, including the confirmation break, but the
                            // manager is non-null here only when an exception occurred before the
                            // explicit Dispose.
                            if (anManager != null)
                            {
                                anManager.Dispose();
                            }
                        }

                        // Alert the user in case some refs cant be cleared.
                        if (anRefs.Count == 0 || anRefs.Count == notToAnon)
                            anInfo.Message = SolTr.Translate("Users are configured to be excluded from anonymization");
                        else if (bIssrUser)
                            anInfo.Message = errMsg;
                        else
                        {
                            // Reached only when some users were eligible and nothing failed. An
                            // empty selection also lands in the "excluded" message above. The
                            // selection is then cleared, because the registered job may make the
                            // selected objects unreachable.
                            if (mmChanges)
                            {
                                anInfo.Message = SolTr.Translate("Data anonymization is a disruptive operation. You will be disconnected from the Briritor server. You will need to restart the Briritor server and reconnect upon completion. In case your user information is included in the anonymization you might have to reconnect with a REFSTR string of a valid user. Reconnection is only possible upon completion of the data anonymization which will depend on the size of your database and the anonymization policies you have configured.");
                            }
                            else
                            {
                                anInfo.Message = SolTr.Translate("Data anonymization will be executed asynchronously.");
                            }

                            // After calling RegisterAnonymizePersonJob, the object may not be accessible anymore
                            anObject.SetSelection(new AlfaRefArray());
                        }

                        // Set for both the error case and the success case of the second pass.
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;
                    // Bulk actions ignore the selection. They register an event that regenerates
                    // passwords for all users asynchronously.
                    case "RegenerateAllPasswords":
                        Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateAllPasswords, null, "AdminUserPasswords");
                        anInfo.Message = Tr.Translate("The passwords will be regenerated asynchronously.");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;
                    // Same mechanism, limited by the event type to users whose password is empty.
                    case "RegenerateEmptyPasswords":
                        Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.RegenerateEmptyPasswords, null, "AdminUserPasswords");
                        anInfo.Message = Tr.Translate("The passwords will be regenerated asynchronously.");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;

                    // Both names share one body. Only "ResetFailedLoginRegeneratePassword" also
                    // resets the failed-login count and writes different start and end log lines.
                    case "RegeneratePassword":
                    case "ResetFailedLoginRegeneratePassword":
                        if (anInfo.Name == "ResetFailedLoginRegeneratePassword")
                        {
                            LogHelper.WriteInfo(LogSubjects.Workflow, SolTr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Started."));
                        }
                        else
                        {
                            LogHelper.WriteInfo(LogSubjects.Workflow, SolTr.Translate("---------------  Regenerate Passwords Action Started."));
                        }

                        AlfaUserManager regenUsrLib = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray regenUsrRefs = new AlfaRefArray();
                        regenUsrRefs = anObject.GetSelection();

                        AlfaStrArray regenUsercol = new AlfaStrArray();

                        bool bIssrUsr = false;
                        // Users without a USER_NAME are skipped. For each other user an activation
                        // mail is created.
                        for (int i = 0; i < regenUsrRefs.Count; i++)
                        {
                            if (!String.IsNullOrEmpty(Cntx.GetStrValue(regenUsrRefs[i], "USER_NAME")))
                            {
                                try
                                {
                                    // The flag is recomputed per user but depends only on the
                                    // action name.
                                    bool bResetFailedLoginCount = false;
                                    if (anInfo.Name == "ResetFailedLoginRegeneratePassword")
                                    {
                                        bResetFailedLoginCount = true;
                                    }
                                    Cntx.ModelSource.UserManager.CreateActivationMail(regenUsrRefs[i], bResetFailedLoginCount);
                                }
                                catch (Exception ex)
                                {
                                    // A failure is logged at debug level, and the final message
                                    // then points to the log.
                                    bIssrUsr = true;
                                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                                }
                            }
                        }

                        // Log in case no users were selected.
                        if (regenUsrRefs.Count == 0)
                            LogHelper.WriteInfo(LogSubjects.Workflow, SolTr.Translate("No users have been found."));

                        // The end log line mirrors the start line chosen for the same action name.
                        if (anInfo.Name == "ResetFailedLoginRegeneratePassword")
                        {
                            LogHelper.WriteInfo(LogSubjects.Workflow, SolTr.Translate("---------------  Reset Failed Login Count and Regenerate Password Action Finished."));
                        }
                        else
                        {
                            LogHelper.WriteInfo(LogSubjects.Workflow, SolTr.Translate("---------------  Regenerate Passwords Finished."));
                        }

                        // The user message follows the same three-way rule as the other per-user
                        // actions.
                        if (regenUsrRefs.Count == 0)
                            anInfo.Message = SolTr.Translate("No users have been found.");
                        else if (bIssrUsr)
                            anInfo.Message = SolTr.Translate("The passwords have been regenerated with errors. See log for details.");
                        else
                            anInfo.Message = SolTr.Translate("The passwords have been regenerated.");


                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;

                    // Clears every user's password asynchronously through a registered event,
                    // independent of the selection.
                    case "ResetAllPasswords":
                        Cntx.ModelSource.UserManager.RegisterAdminUserPasswordsEvent(AdminUserFunctionsBulk.ClearAllPasswords, null, "AdminUserPasswords");
                        anInfo.Message = Tr.Translate("The passwords will be cleared asynchronously.");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;

                    // Clears the passwords of the selected users that have a USER_NAME, one at a
                    // time through a local user manager.
                    case "ResetPassword":
                        LogHelper.WriteInfo(LogSubjects.Workflow, Tr.Translate("---------------  Clear Passwords Action Started."));

                        AlfaUserManager resetUsrLib = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray resetUsrRefs = new AlfaRefArray();
                        resetUsrRefs = anObject.GetSelection();

                        AlfaStrArray col = new AlfaStrArray();
                        bool bIssr = false;
                        for (int i = 0; i < resetUsrRefs.Count; i++)
                        {
                            if (!String.IsNullOrEmpty(Cntx.GetStrValue(resetUsrRefs[i], "USER_NAME")))
                            {
                                try
                                {
                                    // Errors per user are logged and flagged; the remaining users
                                    // are still processed.
                                    resetUsrLib.ResetPassword(resetUsrRefs[i]);
                                }
                                catch (Exception ex)
                                {
                                    bIssr = true;
                                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                                }
                            }
                        }

                        // Alert the user in case some refs cant be cleared.
                        if (resetUsrRefs.Count == 0)
                            anInfo.Message = SolTr.Translate("No users have been found.");
                        else if (bIssr)
                            anInfo.Message = SolTr.Translate("The passwords have been cleared with errors. See log for details.");
                        else
                            anInfo.Message = SolTr.Translate("The passwords have been cleared.");


                        // The end line is logged after the user message is set, whatever the
                        // outcome.
                        LogHelper.WriteInfo(LogSubjects.Workflow, SolTr.Translate("---------------  Clear Passwords Action Finished."));

                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;

                    // Acts on the single reference carried by the action, not on the selection.
                    case "ClearRecentPasswords":
                        AlfaUserManager uMngrAgain = new AlfaUserManager(Cntx.ModelSource);

                        uMngrAgain.ClearUserRecentPasswords(anInfo.Reference);

                        anInfo.Message = SolTr.Translate("The recent passwords have been cleared.");
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        break;
                    // Each selected user is read. Only users with a count above 0 are reset and
                    // written back, and users that cannot be read are skipped.
                    case "ResetFailedLoginCount":
                        AlfaUserManager resetFailMngr = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray anRefLPart = anObject.GetSelection();

                        for (int lPos = 0; lPos < anRefLPart.Count; lPos++)
                        {
                            AlfaUser user = Cntx.ModelSource.UserManager.ReadUser(anRefLPart[lPos]);
                            if (user != null && user.FailedLoginCount > 0)
                            {
                                user.FailedLoginCount = 0;
                                // Writes the changed login detail. The two false arguments are
                                // passed as they stand.
                                Cntx.ModelSource.UserManager.UpdateUserLoginDetail(user, false, false);
                            }
                        }

                        anInfo.NextOperation = ButtonOperation.Refresh;
                        // The message is shown even when no selected user needed a reset.
                        anInfo.Message = SolTr.Translate("The Maximum Number of Failed Logins field has been reset to 0.");
                        break;

                    // Same pattern as the failed-login reset, applied to the regenerated-password
                    // counter.
                    case "ResetRegeneratedPasswordsCounter":
                        AlfaUserManager resetPwdRegenMngr = new AlfaUserManager(Cntx.ModelSource);
                        AlfaRefArray anRefRPart = anObject.GetSelection();

                        for (int rPos = 0; rPos < anRefRPart.Count; rPos++)
                        {
                            AlfaUser user = Cntx.ModelSource.UserManager.ReadUser(anRefRPart[rPos]);
                            if (user != null && user.PwdRegenerationCount > 0)
                            {
                                user.PwdRegenerationCount = 0;
                                Cntx.ModelSource.UserManager.UpdateUserLoginDetail(user, false, false);
                            }
                        }

                        // The refresh and message apply even if the selection was empty.
                        anInfo.NextOperation = ButtonOperation.Refresh;
                        anInfo.Message = SolTr.Translate("The Number of Regenerated Passwords attribute has been reset to 0.");
                        break;
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception, AppError.Error);
            }
        }
        #endregion Method OnExecuteAction (SRCH_SimpleSearch ADMINTRIAL)

        /// <summary>
        /// Triggered by the OnBeforeNavigate event_And_ServerAndClient action.
        /// </summary>
        /// <param name="anObject"> The presentation object to be updated. </param>
        /// <param name="anInfo"> Object containing the action's properties. </param>
        #region Method OnBeforeNavigate (SRCH_SimpleSearch ADMINTRIAL)
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only "ShowPersonalItems" is handled. The first selected user becomes the
                // navigation target, further selections are ignored, and an empty selection leaves
                // anInfo.Reference unchanged.
                if (anInfo.Name == "ShowPersonalItems")
                {
                    AlfaRefArray refs = anObject.GetSelection();
                    if (refs.Count > 0)
                    {
                        anInfo.Reference = refs[0];
                    }
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception, AppError.Error);
            }
        }

        #endregion Method OnBeforeNavigate (SRCH_SimpleSearch ADMINTRIAL)

        /// <summary>
        /// Triggered by the OnBeforeEdit event_And_ServerAndClient action.
        /// </summary>
        /// <param name="anObject"> The presentation object to be updated. </param>
        /// <param name="anInfo"> Object containing the action's properties. </param>
        #region Method OnBeforeEdit (SRCH_SimpleSearch ADMINTRIAL)
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // When the server lets users change their own authorization, no check is made.
                if (Cntx.ModelSource.Alias.ServerOptions.EnableChangesToOwnAuthorization)
                {
                    return;
                }

                // Only the "Edit" button is checked; other buttons or a missing button pass
                // through.
                if (anInfo.Button == null || anInfo.Button.Name != "Edit")
                {
                    return;
                }

                // References are compared by their string forms. If the current user is anywhere
                // in the selection, the thrown exception is caught below and recorded on the error
                // state.
                string sNameCompare = Cntx.ModelSource.User.Reference.ToString();
                AlfaRefArray refArray = anObject.GetSelection();
                for (int i = 0; i < refArray.Count; i++)
                {
                    if (refArray[i].ToString() == sNameCompare)
                    {
                        throw new Exception(Tr.Translate("The current user's permissions cannot be edited."));
                    }
                }
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception, AppError.Error);
            }
        }
        #endregion Method OnBeforeEdit (SRCH_SimpleSearch ADMINTRIAL)

        /// <summary>
        /// Triggered by the OnCreateInstance event_And_ServerAndClient action.Triggered after the instance is created.
        /// </summary>
        /// <param name="anObject"> The presentation object to be updated. </param>
        /// <param name="anInfo"> Object containing the action's properties. </param>
        #region Method OnCreateInstance (CREATE_AuthorizationCompact ADMINTRIAL)
        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // One month from today. AddMonths clamps to the last valid day, so the 31st
                // followed by a 30-day month becomes the 30th.
                DateTime expireDate = DateTime.Today.AddMonths(1);
                Cntx.PutValue(anInfo.Reference, "EXPIREDATE", expireDate);
                    }
            catch (Exception exception)
            {
                // Only the exception message is recorded here, not the exception object.
                anObject.ErrorState.SetError(exception.Message);
            }
        }
        #endregion Method OnCreateInstance (CREATE_AuthorizationCompact ADMINTRIAL)

        /// <summary>
        /// Triggered by the OnDeleteInstance event_And_ServerAndClient action.Triggered after the instance is deleted.
        /// </summary>
        /// <param name="anObject"> The presentation object to be updated. </param>
        /// <param name="anInfo"> Object containing the action's properties. </param>
        #region Method OnDeleteInstance (CREATE_AuthorizationCompact ADMINTRIAL)
        [AlfaMethod("ViewHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The deleted instance's reference is passed to a new user manager, which removes
                // the matching user. A failure is recorded as a message only.
                AlfaReference refToRemove = anInfo.Reference;
                new AlfaUserManager(Cntx.ModelSource).RemoveUser(refToRemove);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.SetError(exception.Message);
            }
        }
        #endregion Method OnDeleteInstance (CREATE_AuthorizationCompact ADMINTRIAL)
    }
}

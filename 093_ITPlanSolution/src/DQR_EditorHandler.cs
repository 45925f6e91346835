/*
 * Backs the editor view of a data quality rule. Each callback reads or writes the edited instance
 * through Cntx at aView.BaseReference, or fills the data set of one selection control. The
 * callbacks share state kept in the handler's fields. OnEnterView builds availableClasses, which
 * OnGetClasses and OnGetProperties read later. The resolution view is parsed from "Type:Name" into
 * selectedViewType and selectedViewName, updated by the resolution view controls, and written back
 * by OnExitView, which also validates through CheckDefinition. OnButtonClick test-runs the rule
 * and stores messages and failing objects, which OnGetExecutionMessages and OnGetInvalidObjects
 * later display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    using AlfaCore.DataQualityRules;
    using AlfaCore.NativeSql;

    
        /// <summary>
        /// Data Quality Rule view handler.
        /// </summary>
        [AlfaClass("EditorHandler")]
        public class DQR_EditorHandler : AlfaExecutable
        {
        /// <summary>
        /// Set by OnButtonClick whenever a definition check, validation or execution step reports a
        /// problem; OnGetExecutionMessages uses it to add an extra blank line after the summary.
        /// </summary>
        private bool bTestErrors;
        /// <summary>
        /// Rows of objects that failed the rule in the last test run, with a reference and an ID or
        /// fallback label per row; OnButtonClick replaces it and OnGetInvalidObjects hands it to
        /// the results panel.
        /// </summary>
        private AlfaDataSet invalidObjectsDS;
        /// <summary>
        /// Class names returned by DataQualityRulesManager for rule configuration; only the entries
        /// that resolve to usable model classes are copied into availableClasses.
        /// </summary>
        private QuanoLix.AlfaStrArray supportedClasses = new QuanoLix.AlfaStrArray();
        /// <summary>
        /// Classes offered to the user: each was found in the model, has a table and is visible.
        /// Filled in OnEnterView, so the class and property lists stay empty if that callback has
        /// not run.
        /// </summary>
        private AlfaClassArray availableClasses = new AlfaClassArray();
        /// <summary>
        /// Summary text of the last test run, either the issues-found line or the no-issues line
        /// plus the execution time.
        /// </summary>
        private string testWarning = "";
        /// <summary>
        /// All messages collected during the last test run, shown under the summary by
        /// OnGetExecutionMessages.
        /// </summary>
        private string executionMessages = "";
        /// <summary>
        /// Row limit passed to the rescanner when testing. OnGetNumberOfObjects offers 1, 10, 100,
        /// 1000 and -1 (shown as "All"), and RefreshMaxRecordsSelection reads the chosen value
        /// back.
        /// </summary>
        private int maxRecordsText = 1;
        /// <summary>
        /// Type part of the "ResolutionView" value, such as the text of AlfaViewType.ObjectView;
        /// set on enter and overwritten from the type combo whenever the name list is rebuilt.
        /// </summary>
        private string selectedViewType = "";
        /// <summary>
        /// Name part of the "ResolutionView" value; drives preselection in the name list and is
        /// re-read from the name combo on exit.
        /// </summary>
        private string selectedViewName = "";
        /// <summary>
        /// Makes OnGetResolutionViewName ask the report manager to read from the database at most
        /// once per handler instance, and only when no reports are loaded yet.
        /// </summary>
        private bool bReadReports = true;
        /// <summary>
        /// True after OnGetResponsibleUsers has listed role types at least once; it stops the
        /// responsible-user entry from being preselected again on later refreshes.
        /// </summary>
        private bool bNotifyLoaded = false;
        /// <summary>
        /// True after OnGetResponsibleUsers ran with no source classes, so that the next time
        /// classes exist the responsible-user default is applied again.
        /// </summary>
        private bool bNotifyChanged = false;

        /// <summary>
        /// Whether the view has a separate control bound to NotifyResponsibleUser. When it has
        /// none, the responsible user appears as a pseudo entry in the role list, marked by
        /// AlfaReference.Empty in NotifyRoles.
        /// </summary>
        private bool bHasNotifyRespControl = false;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public DQR_EditorHandler() : base()
        {
        }

        /// <summary>
        /// Callback called when the view is entered.
        /// </summary>
        /// <param name="aView">The view entered.</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Any failure while preparing the view is reported through the view's ErrorState
            // rather than thrown to the caller.
            try
            {
                // Instances without a notification target default to DirectObjectRoles, so every
                // target-dependent callback later finds a known value.
                if (string.IsNullOrEmpty(Cntx.GetStrValue(aView.BaseReference, "NotificationTarget")))
                {
                    Cntx.PutValue(aView.BaseReference, "NotificationTarget", DataQualityRulesManager.NoticationTargetEnum.DirectObjectRoles.ToString());
                }

                // Detected once per entry; OnExitView and OnGetResponsibleUsers switch between the
                // separate checkbox and the pseudo list entry based on this flag.
                bHasNotifyRespControl = aView.FindControlByProperty("NotifyResponsibleUser") != null;

                supportedClasses = DataQualityRulesManager.GetClassesSupportedInDQRConfiguration(Cntx.ModelSource, true);

                // Names that are unknown to the model, refer to classes without a table, or are
                // not visible are skipped silently.
                for (int idx = 0; idx < supportedClasses.Count; idx++)
                {
                    string clName = supportedClasses[idx];
                    AlfaClass cl = Cntx.ModelSource.FindClassByName(clName);
                    if (cl != null && cl.HasTable && cl.Visibility == Visibility.Visible)
                    {
                        availableClasses.Add(cl);
                    }
                }

                // Starts the test result table empty on each entry to the view, with a reference
                // column and an ID column.
                invalidObjectsDS = new AlfaDataSet();
                invalidObjectsDS.AddColumn("REFSTR", QuanoLix.AlfaValueType.Reference, false);
                invalidObjectsDS.AddColumn("ID", QuanoLix.AlfaValueType.String, false);

                // The stored value has the form "Type:Name", for example "ObjectView:AppOverview",
                // which gives type "ObjectView" and name "AppOverview". A value that splits into
                // any other number of parts leaves both fields unchanged.
                string rvn = Cntx.GetStrValue(aView.BaseReference, "ResolutionView");

                if (!string.IsNullOrEmpty(rvn))
                {
                    string[] arr = rvn.Split(':');
                    if (arr.Length == 2)
                    {
                        selectedViewType = arr[0];
                        selectedViewName = arr[1];
                    }
                }

                // New instances edited in a view that has the notification checkbox start with
                // notifications enabled.
                if (aView.FindControl("chkNofification") != null && Cntx.IsInstanceNew(aView.BaseReference))
                {
                    Cntx.PutValue(aView.BaseReference, "NotificationsEnabled", true);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Callback called when the view is exited.
        /// </summary>
        /// <param name="aView">The view exited.</param>
        /// <param name="bRes">Execution result.</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When the view is left without a positive result, nothing is written back and no
            // validation runs.
            if (!bRes)
            {
                return;
            }

            bool notificationTargetSet = false;          
            // Starts from the checkbox value, but only if that control exists; otherwise it may be
            // set below from the pseudo entry in the role list.
            bool notificationRespUserSet = bHasNotifyRespControl && Cntx.GetBoolValue(aView.BaseReference, "NotifyResponsibleUser");

            // The role list can hold AlfaReference.Empty as a marker for the responsible user next
            // to real role type references.
            AlfaRefArray nuRefs = Cntx.GetRefArrayValue(aView.BaseReference, "NotifyRoles");
            if (nuRefs != null)
            {
                // Without a separate checkbox, the marker decides NotifyResponsibleUser. For
                // example, [Empty, roleA] gives true and keeps roleA, while [roleA] gives false.
                if(!bHasNotifyRespControl)
                {
                    if (nuRefs.Contains(AlfaReference.Empty))
                    {
                        Cntx.PutValue(aView.BaseReference, "NotifyResponsibleUser", true);
                        notificationRespUserSet = true;
                    }
                    else
                    {
                        Cntx.PutValue(aView.BaseReference, "NotifyResponsibleUser", false);
                    }
                }

                //Remove the special reference from list of NotifyUsers, it was used to store the info of ResponsibleUser
                nuRefs.Remove(AlfaReference.Empty);
                // Only real role references count as a notification target; a list that held
                // nothing but the marker is cleared after the marker is removed.
                if (nuRefs.Count > 0)
                {
                    Cntx.PutValue(aView.BaseReference, "NotifyRoles", nuRefs);
                    notificationTargetSet = true;
                }
                else
                {
                    // An empty role list is cleared rather than stored as an empty array.
                    Cntx.ClearValue(aView.BaseReference, "NotifyRoles");
                }
            }
            else
            {
                // A missing role list is also normalised to a cleared value.
                Cntx.ClearValue(aView.BaseReference, "NotifyRoles");
            }


            {
                // The checkbox reports its state as text, so only bool.TrueString counts as
                // checked and any other value disables notifications.
                IAlfaControl chkNotiEnablCtrl = aView.FindControl("chkNofification");
                if (chkNotiEnablCtrl != null)
                {
                    if (chkNotiEnablCtrl.Data == bool.TrueString)
                    {
                        Cntx.PutValue(aView.BaseReference, "NotificationsEnabled", true);
                    }
                    else
                    {
                        Cntx.PutValue(aView.BaseReference, "NotificationsEnabled", false);
                    }
                }
            }

            // Runs after the checkbox step so that it overrides it: with no roles and no
            // responsible user left, notifications are switched off even if the box was ticked.
            if (!notificationTargetSet && !notificationRespUserSet)
            {
                Cntx.PutValue(aView.BaseReference, "NotificationsEnabled", false);
            }

            //Validate dates
            {
                // DateTime.MinValue is treated as an unset date, so the range is only checked when
                // both ends are set; equal dates pass.
                System.DateTime validFrom = Cntx.GetDateTimeValue(aView.BaseReference, "ValidFrom");
                System.DateTime validTo = Cntx.GetDateTimeValue(aView.BaseReference, "ValidTo");
                if (validFrom != System.DateTime.MinValue && validTo != System.DateTime.MinValue)
                {
                    //Compare dates
                    if (validTo < validFrom)
                    {
                        // OnExitView has no catch, so this exception leaves the callback and the
                        // later writes and the configuration refresh do not happen.
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The 'Valid To' date must be greater than or equal the 'Valid From' date."));
                    }
                }
            }

            //Set the selected resolution view
            selectedViewName = "";
            {
                // The name is reset first, so a missing combo or an empty selection ends up
                // clearing ResolutionView below.
                IAlfaControl cmbRVName = aView.FindControl("ResolutionViewName");
                if (cmbRVName != null)
                {
                    if (cmbRVName.DataSet.SelectedIndexes?.Count > 0)
                    {
                        AlfaValue aValue = cmbRVName.DataSet.GetValue(cmbRVName.DataSet.SelectedIndexes[0], "Name");
                        if (aValue != null && aValue.Defined() && aValue is AlfaStrValue)
                        {
                            selectedViewName = ((AlfaStrValue)aValue).Datum;
                        }
                    }
                }
            }

            // Both parts are needed. A type with no name, which is the state after choosing the
            // empty name row, removes the stored resolution view.
            if(!string.IsNullOrEmpty(selectedViewType) && !string.IsNullOrEmpty(selectedViewName))
            {
                // Rebuilds the same "Type:Name" form that OnEnterView splits, for example
                // "OfflineResult:MonthlyCheck".
                Cntx.PutValue(aView.BaseReference, "ResolutionView", selectedViewType + ":" + selectedViewName);
            }
            else
            {
                Cntx.ClearValue(aView.BaseReference, "ResolutionView");
            }

            //Validate the rule definition
            CheckDefinition(aView);

            // CheckDefinition is called without bAppend and so throws on the first issue; this
            // refresh is therefore reached only for a definition that passed every check.
            DataQualityRulesConfiguration.Refresh(Cntx.ModelSource, Cntx.GetInstance(aView.BaseReference));
        }

        /// <summary>
        /// Check the DQR definition consistency.
        /// </summary>
        /// <param name="aView">View in which the DQR is being edited.</param>
        /// <param name="bAppend">Whether issues are collected in the result instead of being thrown.</param>
        /// <returns>Text describing the issues found in the DQR definition.</returns>
        public StringBuilder CheckDefinition(IAlfaView aView, bool bAppend = false)
        {
            // Stays empty when no issue is found, which is what OnButtonClick tests to decide
            // whether to run the rule.
            StringBuilder checkRes = new StringBuilder();

            //Check for target classes. Allow no target properties as the rule could apply to all properties or if the rule type is SQLQuery
            QuanoLix.AlfaStrArray tgtClasses = Cntx.GetStrArrayValue(aView.BaseReference, "TargetClasses");
            // In append mode the missing-classes message is recorded and checking continues, so
            // several issues can be reported together.
            if (tgtClasses.Count == 0)
            {
                if (bAppend)
                {
                    checkRes.AppendLine(SolTr.Translate("Target Classes are mandatory for the data quality rule definition."));
                }
                else
                {
                    throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Target Classes are mandatory for the data quality rule definition."));
                }
            }

            // Read once and shared by the SQL and regular expression branches.
            string ruleDef = Cntx.GetStrValue(aView.BaseReference, "RuleDefinition");

            RescanDataQualityRulesBulk.DataQualityRuleType drType;
            // The stored rule type may contain spaces, so they are removed before the enum parse;
            // "SQL Query" becomes "SQLQuery", for example. A value that cannot be parsed falls to
            // the mandatory-type error.
            if (Enum.TryParse<RescanDataQualityRulesBulk.DataQualityRuleType>(Cntx.GetStrValue(aView.BaseReference, "RuleType").Replace(" ", ""), out drType))
            {
                if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.SQLQuery)
                {
                    // In append mode each SQL failure returns at once, so the target-property
                    // check at the end is skipped for SQL rules with a bad definition.
                    if (string.IsNullOrEmpty(ruleDef))
                    {
                        if (bAppend)
                        {
                            checkRes.AppendLine(SolTr.Translate("The rule definition cannot be empty."));
                            return checkRes;
                        }
                        else
                        {
                            throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The rule definition cannot be empty."));
                        }
                    }

                    //Only SELECT statements are allowed, stored procedures are rejected
                    Cntx.GetBoolValue(aView.BaseReference, "ComplexSQL");
                    // Any exception thrown by the parser checks is reported with the same "only
                    // SELECT statements" message as a statement that parsed but was rejected.
                    try
                    {
                        // First gate: the text must be recognised as a SELECT statement for the
                        // model's database.
                        if (!NativeSqlParser.IsSelectStatement(ruleDef, Cntx.ModelSource))
                        {
                            if (bAppend)
                            {
                                checkRes.AppendLine(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), SolTr.Translate("Only SELECT statements in native SQL are allowed.")));
                                return checkRes;
                            }
                            else
                            {
                                throw new QuanoLix.AlfaSolutionException(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), SolTr.Translate("Only SELECT statements in native SQL are allowed.")));
                            }
                        }
                        else
                        {
                            // Item1 of the returned tuple is the stored-procedure flag; the other
                            // item is not used here.
                            var storedProcedureParsingRes = NativeSqlParser.IsStoredProcedure(ruleDef);
                            bool isStoredProcedure = storedProcedureParsingRes.Item1;
                            if (isStoredProcedure)
                            {
                                //Stored procedures are not allowed
                                if (bAppend)
                                {
                                    checkRes.AppendLine(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), SolTr.Translate("Only SELECT statements in native SQL are allowed.")));
                                    return checkRes;
                                }
                                else
                                {
                                    throw new QuanoLix.AlfaSolutionException(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), SolTr.Translate("Only SELECT statements in native SQL are allowed.")));
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (bAppend)
                        {
                            checkRes.AppendLine(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), SolTr.Translate("Only SELECT statements in native SQL are allowed.")));
                            return checkRes;
                        }
                        else
                        {
                            throw new QuanoLix.AlfaSolutionException(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), SolTr.Translate("Only SELECT statements in native SQL are allowed.")));
                        }
                    }

                    // A valid SQL rule must reference the base parameter. The message shows that
                    // parameter's database-specific name, taken from
                    // AlfaDatabase.GetDbParameterName("BASE").
                    if (!RescanDataQualityRulesBulk.IsBaseParameterDefined(ruleDef, Cntx.ModelSource))
                    {
                        if (bAppend)
                        {
                            checkRes.AppendLine(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), string.Format(SolTr.Translate("{0} parameter not defined."), AlfaDatabase.GetDbParameterName("BASE"))));
                            return checkRes;
                        }
                        else
                        {
                            throw new QuanoLix.AlfaSolutionException(string.Format("{0} {1}", SolTr.Translate("The rule definition is not valid."), string.Format(SolTr.Translate("{0} parameter not defined."), AlfaDatabase.GetDbParameterName("BASE"))));
                        }
                    }
                }
                else if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.RegularExpression)
                {
                    // An empty regular expression is reported, but in append mode checking goes on
                    // to the target properties instead of returning.
                    if (string.IsNullOrEmpty(ruleDef))
                    {
                        if (bAppend)
                        {
                            checkRes.AppendLine(SolTr.Translate("The rule definition cannot be empty."));
                        }
                        else
                        {
                            throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The rule definition cannot be empty."));
                        }
                    }
                }

                //Check conditions by rule type
                QuanoLix.AlfaStrArray applyTo = Cntx.GetStrArrayValue(aView.BaseReference, "TargetProperties");
                // SQL rules may have no target properties. If the array is null, the lifted
                // comparison null < 1 is false and no error is raised.
                if ((applyTo?.Count) < 1 && drType != RescanDataQualityRulesBulk.DataQualityRuleType.SQLQuery)
                {
                    if (bAppend)
                    {
                        checkRes.AppendLine(string.Format(SolTr.Translate("The target properties are mandatory when defining data quality rules of type '{0}'."), RescanDataQualityRulesBulk.GetEnumNameTr(drType)));
                    }
                    else
                    {
                        throw new QuanoLix.AlfaSolutionException(string.Format(SolTr.Translate("The target properties are mandatory when defining data quality rules of type '{0}'."), RescanDataQualityRulesBulk.GetEnumNameTr(drType)));
                    }
                }
            }
            else
            {
                // Reached when RuleType is empty or does not name a member of the rule type enum.
                if (bAppend)
                {
                    checkRes.AppendLine(SolTr.Translate("The data quality rule type is mandatory."));
                }
                else
                {
                    throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The data quality rule type is mandatory."));
                }
            }

            // An empty result means every check passed; in throwing mode a return always means the
            // same.
            return checkRes;
        }

        /// <summary>
        /// Sets the object selector of the recipient control from the notification target: the
        /// domain selector for AssignedCapabilities, the organisation selector for
        /// AssignedOwningOrganization, and a disabled control for any other target. The control is
        /// then re-initialised so a changed selector takes effect.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlSelector(IAlfaView aView, IAlfaControl aCtrl)
        {
            string aTarget = Cntx.GetStrValue(aView.BaseReference, "NotificationTarget");
            if(aTarget == DataQualityRulesManager.NoticationTargetEnum.AssignedCapabilities.ToString())
            {
                aCtrl.ControlDef.ObjectSelector = "StandardSelector:DOM_SelectorDef";
                aCtrl.ControlDef.SelectedClass = "Domain";
                aCtrl.Enabled = true;
            }
            else if (aTarget == DataQualityRulesManager.NoticationTargetEnum.AssignedOwningOrganization.ToString())
            {
                aCtrl.ControlDef.ObjectSelector = "StandardSelector:ORG_SelectorDef";
                aCtrl.ControlDef.SelectedClass = "OrgaUnit";
                aCtrl.Enabled = true;
            }
            else
            {
                aCtrl.Enabled = false;
            }

            //Reset the suggestor and re-initialise the control so the new ObjectSelector definition is applied.
            ((AlfaControl)aCtrl).Suggestor = null;
            ((AlfaControl)aCtrl).Init((AlfaView)aView);
        }

        /// <summary>
        /// Enables the user group control only for the two assigned targets (capabilities or owning
        /// organisation); DirectObjectRoles and unknown values disable it.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlSelector_UserGroup(IAlfaView aView, IAlfaControl aCtrl)
        {
            string aTarget = Cntx.GetStrValue(aView.BaseReference, "NotificationTarget");
            if (aTarget == DataQualityRulesManager.NoticationTargetEnum.AssignedCapabilities.ToString())
            {
                aCtrl.Enabled = true;
            }
            else if (aTarget == DataQualityRulesManager.NoticationTargetEnum.AssignedOwningOrganization.ToString())
            {
                aCtrl.Enabled = true;
            }
            else
            {
                aCtrl.Enabled = false;
            }
        }

        /// <summary>
        /// Builds a three-row list of notification targets in a fixed order. Each row stores the
        /// enum member name as its value and shows the translated description, and the row matching
        /// the stored target is selected.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetNotificationTargets(IAlfaView aView, IAlfaControl aCtrl)
        {
            string notiTarget = Cntx.GetStrValue(aView.BaseReference, "NotificationTarget");

            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.String, false);
            // Each row is appended empty and then filled through its index, ds.Count - 1.
            ds.AddEmptyRow();

            ds.PutValue(ds.Count - 1, "Name", new AlfaCore.AlfaStrValue(DataQualityRulesManager.NoticationTargetEnum.DirectObjectRoles.ToString(), EnumCommonExtensions.GetDescription(DataQualityRulesManager.NoticationTargetEnum.DirectObjectRoles).TranslateMM()));

            ds.AddEmptyRow();
            ds.PutValue(ds.Count - 1, "Name", new AlfaCore.AlfaStrValue(DataQualityRulesManager.NoticationTargetEnum.AssignedOwningOrganization.ToString(), EnumCommonExtensions.GetDescription(DataQualityRulesManager.NoticationTargetEnum.AssignedOwningOrganization).TranslateMM()));

            ds.AddEmptyRow();
            ds.PutValue(ds.Count - 1, "Name", new AlfaCore.AlfaStrValue(DataQualityRulesManager.NoticationTargetEnum.AssignedCapabilities.ToString(), EnumCommonExtensions.GetDescription(DataQualityRulesManager.NoticationTargetEnum.AssignedCapabilities).TranslateMM()));

            // Preselects the row whose value equals the stored target; with an unknown target no
            // row is selected.
            ds.Select(notiTarget, true);

            aCtrl.DataSet = ds;
        }

        /// <summary>
        /// Fills the list of roles to notify. It collects the role types configured for the classes
        /// that match the notification target, can add a pseudo entry for the responsible user, and
        /// marks as selected the entries found in the instance's role list. Selected entries are
        /// placed first.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetResponsibleUsers(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Errors are reported to the view's ErrorState, and the control's data set is left
                // as it was.
                string notiTarget = Cntx.GetStrValue(aView.BaseReference, "NotificationTarget");

                QuanoLix.AlfaStrArray sourceClassNames = new QuanoLix.AlfaStrArray();
                // Role types are looked up for the rule's own target classes under
                // DirectObjectRoles, and for OrgaUnit or Domain under the two assigned targets. An
                // unknown target leaves the list empty and takes the branch further down.
                if (notiTarget == DataQualityRulesManager.NoticationTargetEnum.DirectObjectRoles.ToString())
                {
                    sourceClassNames = Cntx.GetStrArrayValue(aView.BaseReference, "TargetClasses");
                }
                else if (notiTarget == DataQualityRulesManager.NoticationTargetEnum.AssignedOwningOrganization.ToString())
                {
                    sourceClassNames.Add("OrgaUnit");
                }
                else if (notiTarget == DataQualityRulesManager.NoticationTargetEnum.AssignedCapabilities.ToString())
                {
                    sourceClassNames.Add("Domain");
                }


                // Untranslated label that doubles as the list value of the responsible-user pseudo
                // entry.
                string respUserProperty = QuanoLix.EnumCommonExtensions.GetDescription(QuanoLix.AlfaUIControlTexts.ResponsibleUser);
                bool notifyRespUser = Cntx.GetBoolValue(aView.BaseReference, "NotifyResponsibleUser");
                var notifyUsers = Cntx.GetRefArrayValue(aView.BaseReference, "NotifyRoles");

                var selectedNames = new AlfaStrArray();
                // Without a separate checkbox, a stored NotifyResponsibleUser is shown as the
                // selected pseudo entry, with the marker reference added to the list.
                if (notifyRespUser && !bHasNotifyRespControl)
                {
                    selectedNames.Add(respUserProperty);
                    notifyUsers.Add(AlfaReference.Empty);//special reference used to mark the Responsible User property
                    Cntx.PutValue(aView.BaseReference, "NotifyUsers", notifyUsers);
                }
                
                // roleNames keeps the display order. The two tables map each untranslated role
                // type name to its translated label and to its reference.
                var roleNames = new AlfaStrArray();
                Hashtable roleTypeNames = new Hashtable();
                Hashtable roleTypeRefs = new Hashtable();
                if (sourceClassNames.Count > 0)
                {
                    if (!bHasNotifyRespControl)
                    {
                        roleNames.Add(respUserProperty);

                        // The pseudo entry is preselected by default only for new instances, or
                        // after a refresh that found no source classes, and only while no list has
                        // been loaded yet.
                        if (selectedNames.Count == 0 && (Cntx.IsInstanceNew(aView.BaseReference) || bNotifyChanged))
                        {
                            if(!bNotifyLoaded)
                            {
                                selectedNames.Add(respUserProperty);
                                Cntx.PutValue(aView.BaseReference, "NotifyUsers", new AlfaRefArray(AlfaReference.Empty));
                            }
                        }
                    }

                    // Uses the culture-specific name column R.NAME_{culture} only when the Name
                    // property of DataQualityRule is translatable, instance translation is
                    // enabled, the model's DataCulture is not 127, and that culture has instance
                    // translations; otherwise R.NAME.
                    string nameCol = "R.NAME";
                    AlfaClass drc = Cntx.ModelSource.FindClassByName("DataQualityRule");
                    if (drc.GetProperty("Name").Translatable && drc.EnableInstanceTranslation)
                    {
                        if (Cntx.ModelSource.DataCulture != 127)
                        {
                            AlfaMMCulture culture = Cntx.ModelSource.MultiCultureManager.GetCulture(Cntx.ModelSource.DataCulture);
                            if (culture.IsInstTrans)
                            {
                                nameCol = $"R.NAME_{culture}";
                            }
                        }
                    }

                    // Selects every role type configured for at least one source class. GROUP BY
                    // removes role types reached through several classes, and the order uses the
                    // translated name, falling back to R.NAME.
                    string role_personSql = $" SELECT R.REFSTR, R.NAME, {nameCol} AS NAME_TR \r\n";
                    role_personSql += "FROM CLASSCONFIGURATION CC, ROLETYPECONFIG RTC, ROLETYPE R \r\n";
                    role_personSql += "WHERE CC.CLASSNAME IN " + sourceClassNames.ToString_NativeSql() + " \r\n";
                    role_personSql += "AND RTC.CLASSCONFIGURATION = CC.REFSTR \r\n";
                    role_personSql += "AND RTC.ROLETYPE = R.REFSTR \r\n";
                    role_personSql += $" GROUP BY R.REFSTR, R.NAME, {nameCol} \r\n";
                    role_personSql += $" ORDER BY ISNULL({nameCol}, R.NAME) ";
                    
                    AlfaDataSet roleTypes = Cntx.ModelSource.GetDataSetSql(role_personSql);
                    // Row references are taken from REFSTR so each row can be matched against the
                    // references stored in the instance's role list.
                    roleTypes.SetRowReferenceFromColumn("REFSTR");
                    for (int idx = 0; idx < roleTypes.Count; idx++)
                    {
                        string roleTypeName = roleTypes.GetString(idx, "NAME");
                        string roleTypeNameTr = roleTypes.GetString(idx, "NAME_TR");
                        // A missing translation falls back to the untranslated name, so every role
                        // type has a label.
                        if (string.IsNullOrEmpty(roleTypeNameTr))
                        {
                            roleTypeNameTr = roleTypeName;
                        }
                        roleTypeNames[roleTypeName] = roleTypeNameTr;
                        roleTypeRefs[roleTypeName] = roleTypes.GetReference(idx, "REFSTR");
                        roleNames.Add(roleTypeName);
                        if (notifyUsers.Contains(roleTypes[idx].Reference))
                        {
                            selectedNames.Add(roleTypeName);
                        }
                    }

                    // Marks the list as loaded so that later refreshes do not reapply the
                    // responsible-user default.
                    bNotifyLoaded = true;
                    bNotifyChanged = false;
                }
                else
                {
                    // With no source classes, only the pseudo entry is offered and it is shown
                    // selected; no role types are listed.
                    selectedNames.Clear();
                    if (!bHasNotifyRespControl)
                    {
                        selectedNames.Add(respUserProperty);
                        roleNames.Add(respUserProperty);
                    }

                    Cntx.PutValue(aView.BaseReference, "NotifyUsers", notifyUsers);

                    bNotifyLoaded = false;
                    bNotifyChanged = true;
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);
                // Two passes build the list: the first adds only selected names and the second
                // only unselected ones. For example, roles [RU, Owner, Architect] with Architect
                // selected produce Architect, RU, Owner.
                for (int i = 0; i < 2; i++)
                {
                    foreach (string roleName in roleNames)
                    {
                        if (i == 1 && selectedNames.Contains(roleName))
                        {
                            continue;
                        }
                        if (i == 0 && !selectedNames.Contains(roleName))
                        {
                            continue;
                        }

                        AlfaDataSetRow dsRow = ds.AddEmptyRow();
                        AlfaValue val = dsRow[0];
                        val.Set(roleName);
                        if (selectedNames.Contains(roleName))
                        {
                            dsRow.IsSelected = true;
                        }

                        string roleNameTr = "";
                        if (roleName == respUserProperty)
                        {
                            roleNameTr = QuanoLix.EnumCommonExtensions.GetDescription(QuanoLix.AlfaUIControlTexts.ResponsibleUser).Translate();
                            val.TranslatedDatum = roleNameTr;
                            // The pseudo entry carries AlfaReference.Empty as its row reference,
                            // the same marker OnExitView looks for in NotifyRoles.
                            dsRow.Reference = AlfaReference.Empty;//Special case to mark the virtual property Responsible User
                        }
                        else
                        {
                            roleNameTr = roleTypeNames[roleName] as string;
                            if (!string.IsNullOrEmpty(roleNameTr))
                            {
                                val.TranslatedDatum = roleNameTr;
                            }
                            // Role type rows get their database reference; names missing from the
                            // table keep the row's default reference.
                            if (roleTypeRefs[roleName] != null)
                            {
                                AlfaReference aRef = (AlfaReference)roleTypeRefs[roleName];
                                dsRow.Reference = aRef;
                            }
                        }
                    }
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Lists the available classes, marking those already chosen as rule targets. A
        /// switch-style checked list gets two passes, chosen classes first and the rest after; any
        /// other control gets a single pass in sorted order.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                QuanoLix.AlfaStrArray tgtClasses = Cntx.GetStrArrayValue(aView.BaseReference, "TargetClasses");

                // Only a CheckedListBox drawn with the Switch style is split into selected and
                // unselected groups.
                bool isSelectorChklistAlt = aCtrl.ControlDef.Type == "CheckedListBox" && aCtrl.ControlDef.CheckBoxStyle == QuanoLix.CheckBoxStyle.Switch;

                int times = 1;
                if (isSelectorChklistAlt)
                {
                    times = 2;
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                for (int i = 0; i < times; i++)
                {
                    // Each pass is sorted on its own and then appended, so sorting never mixes
                    // chosen classes into the unchosen group.
                    AlfaDataSet partialDs = new AlfaDataSet();
                    partialDs.AddColumn("Name", AlfaValueType.String, true);
                    foreach(AlfaCore.AlfaClass cl in availableClasses)
                    {
                        // In the first pass unchosen classes are skipped, and in the second chosen
                        // ones, so each class appears exactly once.
                        if (isSelectorChklistAlt && ((i == 1 && tgtClasses.Contains(cl.Name)) || (i == 0 && !tgtClasses.Contains(cl.Name))))
                        {
                            continue;
                        }

                        AlfaDataSetRow dsRow = partialDs.AddEmptyRow();
                        AlfaValue val = dsRow[0];
                        val.Set(cl.Name);
                        if (tgtClasses.Contains(cl.Name))
                        {
                            dsRow.IsSelected = true;
                        }

                        // The label is the class caption, or the class name when the caption is
                        // empty, translated through Tr.TranslateMM.
                        string caption = cl.Caption;
                        if (string.IsNullOrEmpty(caption))
                        {
                            caption = cl.Name;
                        }
                        val.TranslatedDatum = Tr.TranslateMM(caption);
                    }

                    partialDs.Sort();
                    ds.AddDataSet(partialDs, false);
                }

                aCtrl.DataSet = ds;
            }
            catch(Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }


        #region Action control callbacks

        /// <summary>
        /// Callback called when a button is clicked.
        /// 
        /// <br>BtnTest BtnTest</br>
        /// 
        /// </summary>
        /// <param name="aView">The view in which the button is located.</param>
        /// <param name="aCtrl">The button selected.</param>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public virtual void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Runs a trial of the rule as currently edited. The definition is checked, each target
            // class is validated by the rescanner, and the rule is executed with the row limit in
            // maxRecordsText. Failing objects are collected and a summary is stored for the
            // messages and results controls.
            try
            {
                // The start time is used only for the execution-time line of a successful run.
                DateTime startTime = DateTime.Now;
                this.bTestErrors = false;
                this.testWarning = "";
                this.executionMessages = "";

                StringBuilder checkRes = new StringBuilder();

                // Built locally and copied into the field in the finally block, so the panel
                // always shows the rows of the latest run, including partial rows from a run that
                // hit an error.
                AlfaDataSet invalidObjectsDS = new AlfaDataSet();
                invalidObjectsDS.AddColumn("REFSTR", AlfaValueType.String, false);
                invalidObjectsDS.AddColumn("ID", AlfaValueType.String, false);
                invalidObjectsDS.Info = new AlfaDataSetInfo();
                invalidObjectsDS.Info.CreateColInfo("REFSTR", invalidObjectsDS.GetColIndex("REFSTR"));
                invalidObjectsDS.Info.CreateColInfo("ID", invalidObjectsDS.GetColIndex("ID"));
                invalidObjectsDS.Info.ShowRowNumbers = true;

                // Passed both to the dry-run validation and to SQL execution.
                bool isComplex = Cntx.GetBoolValue(aView.BaseReference, "ComplexSQL");

                try
                {
                    //Make some general checks on the rule definition:
                    //- At least 1 target class
                    //- Non-empty rule definition for RegularExpression and SQLQuery
                    checkRes = CheckDefinition(aView, true);

                    // Execution only starts when CheckDefinition found nothing; otherwise its
                    // messages are shown and the run counts as failed.
                    if (checkRes.Length == 0)
                    {
                        RescanDataQualityRulesBulk rescanner = new RescanDataQualityRulesBulk(Cntx);

                        QuanoLix.AlfaStrArray tgtClasses = Cntx.GetStrArrayValue(aView.BaseReference, "TargetClasses");
                        QuanoLix.AlfaStrArray tgtProperties = Cntx.GetStrArrayValue(aView.BaseReference, "TargetProperties");
                        string ruleDef = Cntx.GetStrValue(aView.BaseReference, "RuleDefinition");
                        string drRuleType = Cntx.GetStrValue(aView.BaseReference, "RuleType");

                        // Every target class name that the model cannot resolve is reported, and
                        // the run is marked as failed.
                        for (int i = 0; i < tgtClasses.Count; i++)
                        {
                            if (Cntx.ModelSource.FindClassByName(tgtClasses[i]) == null)
                            {
                                checkRes.AppendLine(string.Format(SolTr.Translate("Class {0} not found."), tgtClasses[i]));
                                bTestErrors = true;
                            }
                        }

                        if (Enum.TryParse(drRuleType.Replace(" ", ""), out RescanDataQualityRulesBulk.DataQualityRuleType drType))
                        {
                            //Do a dummy rule execution for checking the rule definition
                            for (int i = 0; i < tgtClasses.Count; i++)
                            {
                                AlfaClass mClass = Cntx.ModelSource.FindClassByName(tgtClasses[i]);
                                if (mClass != null)//ignore unknown classes, the error has been reported already
                                {
                                    var verificationRes = rescanner.GeneralRuleDefinitionValidations(drType, mClass, tgtProperties, ruleDef, maxRecordsText, isComplex);
                                    string verificationMessages = verificationRes.Item1;
                                    bool hasErrors = verificationRes.Item2;
                                    if (!string.IsNullOrEmpty(verificationMessages))
                                    {
                                        checkRes.Append(verificationMessages);
                                    }
                                    if (hasErrors)
                                    {
                                        this.bTestErrors = true;
                                        break;
                                    }
                                }
                            }

                            // Execution is skipped if any earlier step set the error flag,
                            // including the missing-class check above.
                            if (!bTestErrors)
                            {
                                //Execute the rule
                                for (int i = 0; i < tgtClasses.Count; i++)
                                {
                                    AlfaClass mClass = Cntx.ModelSource.FindClassByName(tgtClasses[i]);
                                    // Unknown classes are reported once more at this point,
                                    // although a missing class has already stopped execution
                                    // above.
                                    if (mClass == null)
                                    {
                                        checkRes.AppendLine(string.Format(SolTr.Translate("Class {0} not found."), tgtClasses[i]));
                                        bTestErrors = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            AlfaDataSet resDs = null;
                                            // Picks the rescanner check for the rule type. Any
                                            // other type leaves resDs null, and the row loop below
                                            // then adds nothing, since j < null is false.
                                            if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.MandatoryProperty)
                                            {
                                                resDs = rescanner.CheckMandatoryPropertyRuleAsDataSet(mClass, tgtProperties, maxRecordsText);
                                            }
                                            else if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.RegularExpression)
                                            {
                                                resDs = rescanner.CheckRegExpressionRuleAsDataSet(mClass, tgtProperties, ruleDef, maxRecordsText);
                                            }
                                            else if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.SQLQuery)
                                            {
                                                resDs = rescanner.CheckSQLQueryRuleAsDataSet(mClass, ruleDef, maxRecordsText, isComplex);
                                            }

                                            for (int j = 0; j < resDs?.Count; j++)
                                            {
                                                AlfaDataSetRow row = invalidObjectsDS.AddEmptyRow();

                                                //Copy reference and ID
                                                int colIdx = invalidObjectsDS.GetColIndex("REFSTR");
                                                // The reference is kept outside the ID block so it
                                                // can supply the instance id when the result has no
                                                // ID.
                                                AlfaReference iRef = null;
                                                if (colIdx >= 0)
                                                {
                                                    iRef = resDs.GetReference(j, "REFSTR");
                                                    if (!AlfaReference.IsNullOrEmpty(iRef))
                                                    {
                                                        row.Values[colIdx].Set(iRef);
                                                    }
                                                }
                                                colIdx = invalidObjectsDS.GetColIndex("ID");
                                                if (colIdx >= 0)
                                                {
                                                    string id = resDs.GetString(j, "ID");
                                                    if (!string.IsNullOrEmpty(id))
                                                    {
                                                        row.Values[colIdx].Set(id);
                                                    }
                                                    else
                                                    {
                                                        // Without an ID, the row shows "<class> instance
                                                        // <id>", for example "Application instance 42"; with
                                                        // no reference either, the id part is empty.
                                                        string detail = "";
                                                        if (!AlfaReference.IsNullOrEmpty(iRef))
                                                        {
                                                            detail = iRef.InstanceId.ToString();
                                                        }
                                                        string instName = string.Format(SolTr.Translate("{0} instance {1}"), mClass.Name, detail);
                                                        row.Values[colIdx].Set(instName);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // A failure in one class is recorded with its message,
                                            // and the remaining classes are still executed.
                                            bTestErrors = true;
                                            checkRes.AppendLine(string.Format(SolTr.Translate("Error processing class {0}: {1}"), mClass.Name, e.Message));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reached when validation reported errors; the flag is already set
                                // at this point.
                                bTestErrors = true;
                            }
                        }
                    }
                    else
                    {
                        bTestErrors = true;
                    }
                }
                catch (Exception e)
                {
                    // Any unexpected exception during the run becomes a message, and the run is
                    // marked as failed.
                    checkRes.AppendLine(e.Message);
                    bTestErrors = true;
                }
                finally
                {
                    // Always builds the summary and publishes the results, whether the run ended
                    // normally or through an exception.
                    if (bTestErrors)
                    {
                        testWarning = SolTr.Translate("Issues found in the data quality rule definition.");
                    }
                    else
                    {
                        testWarning = SolTr.Translate("No issues found in the data quality rule definition.");
                        // The elapsed time in seconds is added only to the no-issues summary.
                        testWarning += "\r\n" + string.Format(SolTr.Translate("Execution time {0} seconds."), (DateTime.Now - startTime).TotalSeconds);
                    }

                    // The messages were cleared at the start of the run, so an empty builder
                    // leaves the previous text empty.
                    if (checkRes.Length > 0)
                    {
                        executionMessages = checkRes.ToString();
                    }

                    this.invalidObjectsDS = invalidObjectsDS;
                }              
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Only used for refreshing the Execution Messages sections
        /// </summary>
        /// <param name="aView"></param>
        /// <param name="aCtrl"></param>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetExecutionMessages(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Reads the row-limit combo as a side effect, so the next test run uses the value
            // selected when this control was last refreshed.
            RefreshMaxRecordsSelection(aView);
            // Output is the summary, a line break, one more blank line after a failed run, and
            // then the collected messages.
            if (!string.IsNullOrEmpty(testWarning))
            {
                aCtrl.Data = testWarning;
                aCtrl.Data += "\r\n";
                if (bTestErrors)
                {
                    aCtrl.Data += "\r\n";
                }
            }

            aCtrl.Data += executionMessages;
        }

        /// <summary>
        /// Sets maxRecordsText from the first selected row of cmbNumberOfObjects, keeping 1 when
        /// the control or a selection is missing and on any exception.
        /// </summary>
        private void RefreshMaxRecordsSelection(IAlfaView aView)
        {
            maxRecordsText = 1;//default if cmbNumberOfObjects not found
            try
            {
                IAlfaControl cmbRes = aView.FindControl("cmbNumberOfObjects");
                if (cmbRes != null)
                {
                    if (cmbRes.DataSet.SelectedIndexes?.Count > 0)
                    {
                        AlfaValue aValue = cmbRes.DataSet.GetValue(cmbRes.DataSet.SelectedIndexes[0], "Name");
                        if (aValue != null && aValue.Defined() && aValue is AlfaStrValue)
                        {
                            // A datum that is not an integer makes int.TryParse set the value to
                            // 0, which matches none of the offered options.
                            int.TryParse(((AlfaStrValue)aValue).Datum, out maxRecordsText);
                        }
                    }
                }
            }
            catch (Exception)
            {
                maxRecordsText = 1;//default if cmbNumberOfObjects not found
            }
        }

        /// <summary>
        /// Callback called when a panel is displayed.
        /// 
        /// <br>dsInvalidObj dsInvalidObj</br>
        /// 
        /// </summary>
        /// <param name="anObject">The presentation data set of the panel displayed.</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetInvalidObjects(AlfaPresentationDataSet anObject)
        {
            // Supplies the results panel with the rows of the last test. If no table exists yet,
            // an empty one with the two columns is created and stored in the field; row numbers
            // are shown only when the view is not embedded.
            try
            {
                if (invalidObjectsDS == null)
                {
                    AlfaDataSet ds = new AlfaDataSet();
                    ds.AddColumn("REFSTR", AlfaValueType.String, false);
                    ds.AddColumn("ID", AlfaValueType.String, false);
                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo("REFSTR", ds.GetColIndex("REFSTR"));
                    ds.Info.CreateColInfo("ID", ds.GetColIndex("ID"));

                    ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;

                    invalidObjectsDS = ds;
                }
                else
                {
                    ((PageableDataSetBasedPO)anObject).DataSet = invalidObjectsDS;
                }
            }
            catch (Exception e)
            {
                anObject.View.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Callback called when a selection field values is obtained.<br></br>
        /// 
        /// <br>cmbNumberOfObjects (List)</br>
        /// 
        /// </summary>
        /// <param name="aView">The view in which the selection field is located.</param>
        /// <param name="aCtrl">The selection field selected.</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetNumberOfObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Offers fixed row limits of 1, 10, 100, 1000 and -1, showing -1 as "All", and selects
            // the option equal to maxRecordsText. Any other value, such as 0, leaves nothing
            // selected.
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                AlfaDataSetRow dsRow = ds.AddEmptyRow();
                dsRow[0].Set(1);
                if (maxRecordsText == 1)
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(10);
                if (maxRecordsText == 10)
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(100);
                if (maxRecordsText == 100)
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(1000);
                if (maxRecordsText == 1000)
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(-1);
                dsRow[0].TranslatedDatum = SolTr.Translate("All");
                if (maxRecordsText == -1)
                {
                    dsRow.IsSelected = true;
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetSeverity(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Lists the items of the DataQualityRuleSeverity enum and selects the one stored
                // on the instance. The list stays empty when the model has no such enum.
                string drSeverity = Cntx.GetStrValue(aView.BaseReference, "Severity");
                AlfaEnum severityEnum = Cntx.ModelSource.EnumManager.FindEnum("DataQualityRuleSeverity");
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                if (severityEnum != null)
                {
                    foreach (AlfaEnumItem item in severityEnum.Items)
                    {
                        // Items are skipped when their native value contains the name of the None
                        // severity; this is a substring test, not an equality test.
                        if (item.NativeValue.Contains(DataQualityRulesManager.DataQualityRuleSeverity.None.ToString()))
                        {
                            //Skip the unknown option
                            continue;
                        }

                        AlfaDataSetRow dsRow = ds.AddEmptyRow();
                        AlfaValue val = dsRow[0];
                        val.Set(item.NativeValue);

                        if (item.NativeValue == drSeverity)
                        {
                            dsRow.IsSelected = true;
                        }

                        // The label is the item caption when present, otherwise the native value,
                        // translated through TranslateMM.
                        string caption = item.NativeValue;
                        if (!string.IsNullOrEmpty(item.Caption))
                        {
                            caption = item.Caption;
                        }
                        val.TranslatedDatum = caption.TranslateMM();
                    }

                    // Sorted after filling, so the enum's own item order is not kept.
                    ds.Sort();
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Lists every item of the DataQualityRuleType enum and selects the one stored on the
        /// instance. Items whose value, with spaces removed, parses as a rule type get the
        /// rescanner's translated name; others get their caption or native value.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetRuleType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string drRuleType = Cntx.GetStrValue(aView.BaseReference, "RuleType");
                AlfaEnum ruleTypeEnum = Cntx.ModelSource.EnumManager.FindEnum("DataQualityRuleType");
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                if (ruleTypeEnum != null)
                {
                    foreach (AlfaEnumItem item in ruleTypeEnum.Items)
                    {
                        AlfaDataSetRow dsRow = ds.AddEmptyRow();
                        AlfaValue val = dsRow[0];
                        val.Set(item.NativeValue);

                        if (item.NativeValue == drRuleType)
                        {
                            dsRow.IsSelected = true;
                        }

                        if (Enum.TryParse(item.NativeValue.Replace(" ", ""), out RescanDataQualityRulesBulk.DataQualityRuleType drType))
                        {
                            val.TranslatedDatum = RescanDataQualityRulesBulk.GetEnumNameTr(drType);
                        }
                        else
                        {
                            string caption = item.NativeValue;
                            if (!string.IsNullOrEmpty(item.Caption))
                            {
                                caption = item.Caption;
                            }
                            val.TranslatedDatum = caption.TranslateMM();
                        }
                    }

                    ds.Sort();
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Lists the properties that can be targeted across every chosen target class, meaning
        /// those present in each class's candidate list. It disables and empties the control while
        /// no valid rule type is set, and splits a switch-style list into chosen and unchosen
        /// groups.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string drRuleType = Cntx.GetStrValue(aView.BaseReference, "RuleType");

                if (!Enum.TryParse(drRuleType.Replace(" ", ""), out RescanDataQualityRulesBulk.DataQualityRuleType drType))
                {
                    aCtrl.Enabled = false;
                    aCtrl.DataSet = null;
                    return;
                }

                aCtrl.Enabled = true;

                QuanoLix.AlfaStrArray tgtClasses = Cntx.GetStrArrayValue(aView.BaseReference, "TargetClasses");
                QuanoLix.AlfaStrArray tgtProperties = Cntx.GetStrArrayValue(aView.BaseReference, "TargetProperties");


                // For each chosen available class, collects the visible properties that support
                // SQL search or hold binary data. A class with no such property adds no list and
                // so does not narrow the intersection.
                List<List<string>> listOfLists = new List<List<string>>();
                List<AlfaProperty> selectableProps = new List<AlfaProperty>();
                foreach (AlfaCore.AlfaClass cl in availableClasses)
                {
                    if (tgtClasses.Contains(cl.Name))
                    {
                        List<string> sProps = new List<string>();
                        for (int i = 0; i < cl.GlobalProperties.Count; i++)
                        {
                            AlfaProperty prop = cl.GlobalProperties[i];
                            if (prop.SupportsSqlSearch() || prop.Type == AlfaValueType.Bindata)
                            {
                                if (prop.Visibility == Visibility.Visible)
                                {
                                    sProps.Add(prop.Name);
                                    selectableProps.Add(prop);
                                }
                            }
                        }

                        if (sProps.Count > 0)
                        {
                            listOfLists.Add(sProps);
                        }
                    }
                }

                // Keeps the names found in every class list. For example, A {Name, Status} and B
                // {Name, Cost} leave {Name}; with no lists at all, the result is empty.
                List<string> commonProps = listOfLists
                    .SelectMany(x => x)
                    .Distinct()
                    .Where(w => listOfLists.TrueForAll(t => t.Contains(w)))
                    .ToList();

                bool isSelectorChklistAlt = aCtrl.ControlDef.Type == "CheckedListBox" && aCtrl.ControlDef.CheckBoxStyle == QuanoLix.CheckBoxStyle.Switch;

                int times = 1;
                if (isSelectorChklistAlt)
                {
                    times = 2;
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                if (commonProps != null)
                {
                    for (int i = 0; i < times; i++)
                    {
                        AlfaDataSet partialDs = new AlfaDataSet();
                        partialDs.AddColumn("Name", AlfaValueType.String, true);
                        foreach (string propName in commonProps)
                        {
                            // The first matching property in availableClasses order supplies the
                            // caption when several classes share the name.
                            AlfaProperty prop = selectableProps.Find(p => p.Name == propName);

                            if(prop != null)
                            {
                                if (isSelectorChklistAlt && ((i == 1 && tgtProperties.Contains(prop.Name)) || (i == 0 && !tgtProperties.Contains(prop.Name))))
                                {
                                    continue;
                                }

                                AlfaDataSetRow dsRow = partialDs.AddEmptyRow();
                                AlfaValue val = dsRow[0];
                                val.Set(prop.Name);
                                if (tgtProperties.Contains(prop.Name))
                                {
                                    dsRow.IsSelected = true;
                                }

                                string caption = prop.Caption;
                                if (string.IsNullOrEmpty(caption))
                                {
                                    caption = prop.Name;
                                }
                                val.TranslatedDatum = Tr.TranslateMM(caption);
                            }
                        }

                        partialDs.Sort();
                        ds.AddDataSet(partialDs, false);
                    }
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Controls the rule definition editor. It is disabled and blank when no valid rule type is
        /// set or the type is MandatoryProperty; otherwise it shows the stored definition and a
        /// type-specific placeholder example.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetExpression(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string drRuleType = Cntx.GetStrValue(aView.BaseReference, "RuleType");

                if (!Enum.TryParse(drRuleType.Replace(" ", ""), out RescanDataQualityRulesBulk.DataQualityRuleType drType))
                {
                    aCtrl.Enabled = false;
                    aCtrl.Data = "";
                    return;
                }

                if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.MandatoryProperty)
                {
                    aCtrl.Enabled = false;
                    aCtrl.Data = "";
                    // Clears the placeholder so that an example from an earlier type does not
                    // remain.
                    aCtrl.ControlDef.Placeholder = "";
                    return;
                }
                else
                {
                    aCtrl.Enabled = true;
                    aCtrl.Data = Cntx.GetStrValue(aView.BaseReference, "RuleDefinition");
                    aCtrl.ControlDef.Placeholder = "";
                    if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.RegularExpression)
                    {
                        //Default validation expression that excludes the [n.a.] pattern and allows only strings starting with numbers
                        aCtrl.ControlDef.Placeholder = @"^n\.a\.$|^[0-9]";//NOXLATE
                    }
                    else if (drType == RescanDataQualityRulesBulk.DataQualityRuleType.SQLQuery)
                    {
                        //Sample validation SQL returning the applications whose start date is not before their end date
                        aCtrl.ControlDef.Placeholder = "SELECT REFSTR \r\nFROM APPLICATION \r\nWHERE REFSTR = @BASE \r\n  AND NOT(STARTDATE<ENDDATE)";//NOXLATE
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Enables the ComplexSQL checkbox only for SQL query rules. For every other type, or an
        /// unset type, it also writes false to the instance, so switching away from SQL drops the
        /// flag.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetComplexSQL(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string drRuleType = Cntx.GetStrValue(aView.BaseReference, "RuleType");

                if (!Enum.TryParse(drRuleType.Replace(" ", ""), out RescanDataQualityRulesBulk.DataQualityRuleType drType) || drType != RescanDataQualityRulesBulk.DataQualityRuleType.SQLQuery)
                {
                    aCtrl.Enabled = false;
                    Cntx.PutValue(aView.BaseReference, "ComplexSQL", false);
                    aCtrl.Data = bool.FalseString;
                    return;
                }

                bool isComplexSQL = Cntx.GetBoolValue(aView.BaseReference, "ComplexSQL");
                aCtrl.Enabled = true;
                if (isComplexSQL)
                {
                    aCtrl.Data = bool.TrueString;
                }
                else
                {
                    aCtrl.Data = bool.FalseString;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Rebuilds the list of resolution views for the type currently chosen in the
        /// ResolutionViewType control. Graphic views, reports or data workbenches are listed
        /// according to that type, with an empty first row and the stored name preselected.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetResolutionViewName(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The type is re-read from the type combo each time, replacing the value parsed in
                // OnEnterView; without a selection it is empty and only the empty row is offered.
                selectedViewType = "";
                IAlfaControl rvTypeView = aView.FindControl("ResolutionViewType");
                if (rvTypeView != null)
                {
                    if (rvTypeView.DataSet.SelectedIndexes?.Count > 0)
                    {
                        AlfaValue aValue = rvTypeView.DataSet.GetValue(rvTypeView.DataSet.SelectedIndexes[0], "Name");
                        if (aValue != null && aValue.Defined() && aValue is AlfaStrValue)
                        {
                            selectedViewType = ((AlfaStrValue)aValue).Datum;
                        }
                    }
                }

                QuanoLix.AlfaStrArray tgtClasses = Cntx.GetStrArrayValue(aView.BaseReference, "TargetClasses");

                QuanoLix.AlfaStrArray rvNames = new QuanoLix.AlfaStrArray();
                System.Collections.Hashtable rvCaptions = new Hashtable();

                if (selectedViewType == AlfaViewType.ObjectView.ToString())
                {
                    for (int i = 0; i < Cntx.ModelSource.ViewManager.Views.Count; i++)
                    {
                        AlfaViewDef viewDef = Cntx.ModelSource.ViewManager.Views[i];
                        // Only non-hidden view definitions of the GraphicView type are offered for
                        // the standard view type.
                        if (viewDef.Visibility != Visibility.Hidden && viewDef.Type == AlfaViewDef.Types.GraphicView)
                        {
                            rvNames.Add(viewDef.Name);
                            rvCaptions[viewDef.Name] = viewDef.Caption;
                        }
                    }
                }
                else if (selectedViewType == AlfaViewType.OfflineResult.ToString())
                {
                    if (bReadReports)
                    {
                        // Reports are loaded from the database only if none are loaded and only on
                        // the first request; later requests use whatever the report manager holds.
                        if (Cntx.ModelSource.ReportManager.Reports.Count == 0)
                        {
                            Cntx.ModelSource.ReportManager.ReadFromDatabase();
                        }
                        bReadReports = false;
                    }

                    for (int i = 0; i < Cntx.ModelSource.ReportManager.Reports.Count; i++)
                    {
                        AlfaCore.AlfaReport reportDef = Cntx.ModelSource.ReportManager.Reports[i];
                        if (reportDef.Visibility != Visibility.Hidden)
                        {
                            // Reports without an ApplyToClass are always offered, and the others
                            // only when they apply to one of the rule's target classes.
                            if (string.IsNullOrEmpty(reportDef.ApplyToClass) || tgtClasses.Contains(reportDef.ApplyToClass))
                            {
                                rvNames.Add(reportDef.Name);
                                rvCaptions[reportDef.Name] = reportDef.Caption;
                            }
                        }
                    }
                }
                else if (selectedViewType == AlfaViewType.DataWorkbench.ToString())
                {
                    for (int i = 0; i < Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches.Count; i++)
                    {
                        AlfaCore.DataWorkbench.DataWorkbenchDef dqwDef = Cntx.ModelSource.DataWorkbenchManager.DataWorkbenches[i];
                        if (dqwDef.Visibility != Visibility.Hidden)
                        {
                            rvNames.Add(dqwDef.Name);
                            rvCaptions[dqwDef.Name] = dqwDef.Caption;
                        }
                    }
                }

                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                // The leading empty row lets the user choose no view; it is selected when no name
                // is stored.
                AlfaDataSetRow dsRow = ds.AddEmptyRow();
                if (string.IsNullOrEmpty(selectedViewName))
                {
                    dsRow.IsSelected = true;
                }

                for (int i = 0; i < rvNames.Count; i++)
                {
                    dsRow = ds.AddEmptyRow();

                    string vName = rvNames[i];
                    string vCaption = rvCaptions[vName] as string;
                    string separator = "";
                    if (!string.IsNullOrEmpty(vCaption))
                    {
                        separator = " - ";
                    }
                    else
                    {
                        vCaption = "";
                    }
                    // The label is the translated name followed by " - " and the translated
                    // caption, for example "AppList - Application list", or the name alone when
                    // there is no caption.
                    string label = Tr.TranslateMM(vName) + separator + Tr.TranslateMM(vCaption);

                    AlfaStrValue aVal = new AlfaStrValue(rvNames[i], label);

                    dsRow[0].Set(aVal);
                    if (selectedViewName == rvNames[i])
                    {
                        dsRow.IsSelected = true;
                    }

                    dsRow[0].Set(aVal);
                }

                ds.SortByColumn("Name", false, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Offers an empty row and the three supported resolution view types, each storing the
        /// AlfaViewType value with a translated label, and selects the one matching
        /// selectedViewType.
        /// </summary>
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetResolutionViewType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet();
                ds.AddColumn("Name", AlfaValueType.String, true);

                AlfaDataSetRow dsRow = ds.AddEmptyRow();
                if (string.IsNullOrEmpty(selectedViewType))
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(AlfaViewType.ObjectView);
                dsRow[0].TranslatedDatum = SolTr.Translate("Standard View");
                if (selectedViewType == AlfaViewType.ObjectView.ToString())
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(AlfaViewType.OfflineResult);
                dsRow[0].TranslatedDatum = SolTr.Translate("Configured Report");
                if (selectedViewType == AlfaViewType.OfflineResult.ToString())
                {
                    dsRow.IsSelected = true;
                }

                dsRow = ds.AddEmptyRow();
                dsRow[0].Set(AlfaViewType.DataWorkbench);
                dsRow[0].TranslatedDatum = EnumCommonExtensions.GetDescription(AlfaViewEntry.Types.DataWorkbench).Translate();
                if (selectedViewType == AlfaViewType.DataWorkbench.ToString())
                {
                    dsRow.IsSelected = true;
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        #endregion
    }
}

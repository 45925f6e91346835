/*
 * Keeps a workflow step's persisted data in line with its template and conditions.
 * RescanStepResponsibility recomputes the step's responsible users and groups and syncs the
 * SignOn/SignOff relations. CreateStepInstance builds the stored WorkflowStep record from the
 * template. ExecuteQuery runs a condition query, either native SQL or AQL, with the workflow's
 * references substituted for its placeholders. CheckPreconditions and CheckPostconditions both run
 * their SQL checks through ExecuteQuery. CheckPostconditions also stores the outcome on the step
 * as its Confirmable flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using MibeNor;
using AlfaCore.NativeSql.Parser;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using ObdaLix;
using MimeKit;
using ObveVo;
using System.Net.Mail;

namespace AlfaCore {
    public partial class AlfaWorkflow {
        /// <summary>Rescan the responsible users for the step</summary>
        /// <param name="aStep">the steo to rescan</param>
        /// <param name="newResp">new responsible users</param>
        /// <param name="delResp">removed responsible users</param>
        /// <param name="notifyRefs">notification references</param>
        /// <param name="aMode">the rescan mode</param>
        /// <returns>the result</returns>
        public ErrorState RescanStepResponsibility(AlfaWorkflowStep aStep, AlfaRefArray newResp, AlfaRefArray delResp,
            AlfaRefArray notifyRefs, WorkflowRescanModes aMode) {
            ErrorState lRes = new ErrorState();

            // ha valamelyik korábbi lépésben delegáltak, akkor nem lehet scanelni
            if (aMode == default(WorkflowRescanModes)) {
                AlfaSql aSql = new AlfaSql("WorkflowEventTable", "");
                aSql.Where = $"(AND Step Contains {aStep.Reference.ToSqlString()} Type = '{AlfaWorkflowEvent.Types.StepDelegated}')";
                if (ms.GetDataSet(aSql).Count > 0) {
                    lRes.SetError(Tr.Translate(
                        "The responsible users for the step cannot be rescanned because the step has been delegated to one or more other users."));
                    return lRes;
                }
            }

            // GetResponsibleUsers fills respUsers with individual users and respUsersGroup with
            // user groups. The group list is only used further down for the
            // SingleUserOfEachUserGroup confirmation type.
            AlfaRefArray respUsers = new AlfaRefArray(), respUsersGroup = new AlfaRefArray();
            // collect all responsible users
            GetResponsibleUsers(aStep, respUsers, respUsersGroup);
            // With no responsible users, a system step returns the untouched ErrorState quietly,
            // while any other step gets an error message and the StepResponsiblesNotFound
            // last-error code. In both cases no relations are changed.
            if (respUsers.Count == 0) {
                if (!aStep.IsSystem) {
                    lRes.Message = Tr.Translate("No responsible users have been found for the current workflow step.");
                    SetError(lRes, aStep);
                    aStep.SetLastError(WorkflowErrors.StepResponsiblesNotFound);
                }

                return lRes;
            }

            // Delegations are read from gotoFromStep when it is set, otherwise from this step. For
            // each event the delegates are added first and the delegating users removed
            // afterwards. Example: with respUsers {A,B}, AffectedActors {C} and AffectedObjects
            // {A}, the list becomes {B,C}. A later event can remove a delegate added by an earlier
            // one.
            if (aMode == WorkflowRescanModes.ReapplyStepDelegation) {
                AlfaReference refStep = aStep.gotoFromStep.IsEmpty ? aStep.Reference : aStep.gotoFromStep;
                ArrayList arr = AlfaWorkflowEvent.ReadStepEvents(ms, refStep, AlfaWorkflowEvent.Types.StepDelegated);
                for (int i = 0; i < arr.Count; i++) {
                    AlfaWorkflowEvent evt = (AlfaWorkflowEvent)arr[i];
                    respUsers.Adjoin(evt.AffectedActors);
                    for (int j = respUsers.Count - 1; j >= 0; j--) {
                        if (evt.AffectedObjects.Contains(respUsers[j]))
                            respUsers.RemoveAt(j);
                    }
                }
            }

            // Example: with SignOnUsers {A,B} and computed {B,C}, newRespUsers is {C} and
            // delRespUsers is {A}. A is also removed from SignOffUsers if A had already signed
            // off.
            AlfaRefArray newRespUsers = respUsers.Difference(aStep.SignOnUsers);
            AlfaRefArray delRespUsers = aStep.SignOnUsers.Difference(respUsers);
            AlfaRefArray delSignOffUsers = aStep.SignOffUsers.Intersection(delRespUsers);

            // frissites
            if (newRespUsers.Count > 0)
                Cntx.AddRelations(aStep.Reference, "SignOnUsers", newRespUsers);

            // Each relation update runs only for a non-empty list, so an unchanged step causes no
            // writes.
            if (delRespUsers.Count > 0)
                Cntx.RemoveRelations(aStep.Reference, "SignOnUsers", delRespUsers);

            if (delSignOffUsers.Count > 0)
                Cntx.RemoveRelations(aStep.Reference, "SignOffUsers", delSignOffUsers);

            // esemenyek
            newResp.AddRange(newRespUsers);
            // The results are appended to the caller's arrays rather than replacing them. Because
            // of this, notifyRefs is derived from everything in newResp, including entries the
            // caller placed there before the call.
            delResp.AddRange(delRespUsers);
            // akiket nem torolunk, de uj scanelesre kerultek, azok isvalamilyen ertesites jarnak
            notifyRefs.Set(newResp.Difference(aStep.SignOffUsers));
            // An event is recorded only when the user set actually changed. Group-only changes
            // further down never produce an event.
            if (newRespUsers.Count > 0 || delRespUsers.Count > 0) {
                String name = Tr.Translate("Rescan Workflow Step Responsibility");
                AddEventEntry(aStep.Reference, ms.User.Reference, AlfaWorkflowEvent.Types.StepResponsibilityRescanned,
                    DateTime.Now, name, newRespUsers, delRespUsers);
            }

            // ha csoporton keresztül vannak kijelölve, akkor azon felhasználókat is meg kell frissiteni.
            if (aStep.Template.ConfirmationType ==
                AlfaWorkflowStepTemplate.ConfirmTypes.SingleUserOfEachUserGroup) {
                // The user-level variables are reused here for the group difference against
                // SignOnUserGroups. The logic is the same as for users, but there is no SignOff
                // cleanup and no event.
                newRespUsers = respUsersGroup.Difference(aStep.SignOnUserGroups);
                delRespUsers = aStep.SignOnUserGroups.Difference(respUsersGroup);

                if (newRespUsers.Count > 0)
                    Cntx.AddRelations(aStep.Reference, "SignOnUserGroups", newRespUsers);

                if (delRespUsers.Count > 0)
                    Cntx.RemoveRelations(aStep.Reference, "SignOnUserGroups", delRespUsers);
            }

            return lRes;
        }
        /// <summary>
        /// The text is replaced only when the config culture is 1033 and differs from the base
        /// culture. In that case the flag tells the caller to also store the untranslated text
        /// under 1033. In every other case the original comes back unchanged, and any exception is
        /// logged and the original returned.
        /// </summary>
        public string GetPrimaryCultureValue(string original, ref bool bSendConfigTranslation)
        {
            try
            {
                AlfaModelSource ms1 = this.Cntx.ModelSource;
                bSendConfigTranslation = false;
                int configCulture = ms1.MultiCultureManager.DefaultCulture.ConfigCulture;
                int baseCulture = ms1.MultiCultureManager.DefaultCulture.BaseCulture;
                if (baseCulture != configCulture && configCulture == 1033)
                {
                    bSendConfigTranslation = true;
                    original = Tr.TranslateMM(original, baseCulture);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
            return original;
        }
        /// <summary>
        /// Creates the WorkflowStep instance and writes the new reference back into aStep before
        /// any values are set. It throws when the instance cannot be created.
        /// </summary>
        AlfaInstance CreateStepInstance(AlfaWorkflowStep aStep) {
            AlfaInstance lInstance = Cntx.CreateInstance("WorkflowStep");
            if (lInstance == null)
                throw new AlfaSolutionException(String.Format(Tr.Translate("Cannot create the {0} instance."), "WorkflowStep"));
            aStep.Reference = lInstance.Reference;

            // The caption, comment and technical comment each follow the same pattern: the primary
            // value comes from GetPrimaryCultureValue, and a 1033 translation is added only when
            // the flag comes back true.
            lInstance.PutValue("Name", aStep.Template.Name);
            bool bSendConfigTranslation = false;
            AlfaStrValue strValue = new AlfaStrValue(GetPrimaryCultureValue(aStep.Template.Caption, ref bSendConfigTranslation));
            if (bSendConfigTranslation)
                strValue.PutTranslation(aStep.Template.Caption, 1033);
            lInstance.PutValue("Caption", strValue);
            // The flag is cleared before each call so a true from the previous field cannot carry
            // over if the next call fails before it assigns the flag.
            bSendConfigTranslation = false;
            strValue = new AlfaStrValue(GetPrimaryCultureValue(aStep.Template.Comment, ref bSendConfigTranslation));
            if (bSendConfigTranslation)
                strValue.PutTranslation(aStep.Template.Comment, 1033);
            lInstance.PutValue("Comment", strValue);
            bSendConfigTranslation = false;
            strValue = new AlfaStrValue(GetPrimaryCultureValue(aStep.Template.TechComment, ref bSendConfigTranslation));
            if (bSendConfigTranslation)
                strValue.PutTranslation(aStep.Template.TechComment, 1033);
            lInstance.PutValue("TechComment", strValue);
            lInstance.PutValue("NewArtifact", aStep.NewArtifact);

            lInstance.PutValue("StartStep", aStep.StartStep);
            lInstance.PutValue("AllowAutomaticClosure", aStep.Template.AllowAutomaticClosure);
            lInstance.PutValue("Type", aStep.Template.Type);
            lInstance.PutValue("State", aStep.State);
            lInstance.PutValue("ExclusiveEditRights", aStep.Template.HasExclusiveEditRights);
            // For templates with exclusive edit rights, the rights the RightsManager holds for the
            // artifact are dropped on both the long-term and the short-term side.
            if (aStep.Template.HasExclusiveEditRights) {
                ms.RightsManager.ForgetLongTermRights(aStep.Artifact);
                ms.RightsManager.ForgetShortTermRights(aStep.Artifact);
            }
            String key1 = Cntx.ModelSource.GetClassAndStereotypeName(aStep.Artifact);
            lInstance.PutValue("BaseClass", key1);

            WorkflowVisualizationInfo visualization = GetStepVisualization(aStep.Template);
            // Visible buttons are packed into a bitmask: Perform 1, Confirm 2, Refuse 4, Delegate
            // 8, Complete 16. For example, Perform, Delegate and Complete visible give 1+8+16 =
            // 25.
            int buttons = 0;
            if (visualization.PerformButton.IsVisible) buttons |= 1;
            if (visualization.ConfirmButton.IsVisible) buttons |= 2;
            if (visualization.RefuseButton.IsVisible) buttons |= 4;
            if (visualization.DelegateButton.IsVisible) buttons |= 8;
            if (visualization.CompleteButton.IsVisible) buttons |= 16;
            lInstance.PutValue("Buttons", buttons);

            aStep.Translate(lInstance);

            // The step is linked to this workflow's reference and to the artifact. PreviousStep is
            // linked only when it is set, so a start step has no such relation.
            Cntx.AddRelation(aStep.Reference, "Workflow", reference);
            Cntx.AddRelation(aStep.Reference, "Artifact", aStep.Artifact);
            if (!aStep.PreviousStep.IsEmpty)
                Cntx.AddRelation(aStep.Reference, "PreviousStep", aStep.PreviousStep);

            // The debug callback is optional and fires only when a Debugger handler is attached.
            if (Debugger != null) {
                Debugger(new WorkflowDebugArg("Step Instance created"));
            }

            return lInstance;
        }
        /// <summary>Executes an SQL or NativeSQL query</summary>
        /// <param name="anSql">the query, the parameter(s) will be substituted</param>
        /// <param name="aBaseRef">the artifact reference</param>
        /// <param name="aStep">the workflow step</param>
        /// <returns>the query result</returns>
        public AlfaDataSet ExecuteQuery(String anSql, AlfaReference aBaseRef, AlfaWorkflowStep aStep) {
            // A null, empty or whitespace query yields an empty dataset without touching the
            // database.
            AlfaDataSet lDs = new AlfaDataSet();
            if (String.IsNullOrWhiteSpace(anSql))
                return lDs;
            // Anything that is not AQL is treated as native SQL. It is accepted when either of the
            // two select checks passes, one with a null argument and one with ms, and is rejected
            // otherwise.
            if (!AlfaSqlParser.IsAQL(anSql)) {
                if (!NativeSqlParser.IsSelectStatement(anSql, null) && !NativeSqlParser.IsSelectStatement(anSql, ms))
                    throw new AlfaSolutionException(Tr.Translate("Only SELECT statements in native SQL are allowed."));
                NameValueCollection aParameters = new NameValueCollection();
                // When the statement is a stored procedure, the references are passed in their
                // ToString form; otherwise they use ToSqlString.
                var spType = NativeSqlParser.IsStoredProcedure(anSql);
                bool bIsSpNative = spType.Item1;
                // Each placeholder is registered under both the @ and : prefix, and only when its
                // reference is non-empty. An empty reference leaves its placeholder unbound.
                if (!aBaseRef.IsEmpty) {
                    aParameters.Add("@BASE", bIsSpNative ? aBaseRef.ToString() : aBaseRef.ToSqlString());
                    aParameters.Add(":BASE", bIsSpNative ? aBaseRef.ToString() : aBaseRef.ToSqlString());
                }
                if (!artifact.IsEmpty) {
                    aParameters.Add("@WORKFLOWBASE", bIsSpNative ? artifact.ToString() : artifact.ToSqlString());
                    aParameters.Add(":WORKFLOWBASE", bIsSpNative ? artifact.ToString() : artifact.ToSqlString());
                }
                if (aStep != null && !aStep.Reference.IsEmpty) {
                    aParameters.Add("@CURRENT_STEP", bIsSpNative ? aStep.Reference.ToString() : aStep.Reference.ToSqlString());
                    aParameters.Add(":CURRENT_STEP", bIsSpNative ? aStep.Reference.ToString() : aStep.Reference.ToSqlString());
                }
                if (aStep != null && !aStep.PreviousStep.IsEmpty) {
                    aParameters.Add("@PREVIOUS_STEP", bIsSpNative ? aStep.PreviousStep.ToString() : aStep.PreviousStep.ToSqlString());
                    aParameters.Add(":PREVIOUS_STEP", bIsSpNative ? aStep.PreviousStep.ToString() : aStep.PreviousStep.ToSqlString());
                }
                if (!reference.IsEmpty) {
                    aParameters.Add("@WORKFLOW", bIsSpNative ? reference.ToString() : reference.ToSqlString());
                    aParameters.Add(":WORKFLOW", bIsSpNative ? reference.ToString() : reference.ToSqlString());
                }
                // Native query failures are logged and swallowed. The caller then receives an
                // empty dataset, which a condition check treats as an empty result rather than as
                // an error.
                try {
                    lDs = new GeneralQueryExecutor(ms).GetDataSetByNativeQuery(anSql, aParameters);
                }
                catch (Exception ex) {
                    // NativeQuery exception felfüggesztve, Workflown nem áll meg a dolog.
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }

            }
            else {
                // The AQL path substitutes the base reference through GetParametrizedSql and the
                // remaining placeholders one by one, each in both prefixes. Exceptions here are
                // not caught and reach the caller.
                anSql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, anSql, aBaseRef, AlfaReference.Empty);
                if (!artifact.IsEmpty) {
                    anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, ":WORKFLOWBASE", artifact);
                    anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, "@WORKFLOWBASE", artifact);
                }
                if (aStep != null) {
                    if (!aStep.Reference.IsEmpty) {
                        anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, ":CURRENT_STEP", aStep.Reference);
                        anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, "@CURRENT_STEP", aStep.Reference);
                    }
                    if (!aStep.PreviousStep.IsEmpty) {
                        anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, ":PREVIOUS_STEP", aStep.PreviousStep);
                        anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, "@PREVIOUS_STEP", aStep.PreviousStep);
                    }
                }
                if (!reference.IsEmpty) {
                    anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, ":WORKFLOW", reference);
                    anSql = AlfaSql.ParseSql(Cntx.ModelSource, anSql, "@WORKFLOW", reference);
                }
                lDs = ms.GetDataSet(anSql);
            }
            // A null result is turned into an empty dataset so callers can rely on Count.
            if (lDs == null)
                lDs = new AlfaDataSet();
            return lDs;
        }

        /// <summary>Checks the preconditions of continution</summary>
        /// <param name="aStep">the workflow step</param>
        /// <returns>the result</returns>
        public ErrorState CheckPreconditions(AlfaWorkflowStep aStep) {
            // The error prefix names the workflow for a start step and the step's caption
            // otherwise. The failing check's text is appended to this prefix.
            ErrorState lRes = new ErrorState();
            string preErrMsg = "";
            if (aStep.StartStep)
                preErrMsg = String.Format(Tr.Translate("An error has occurred during the initialization of the workflow {0}."), Tr.TranslateMM(Template.Caption)) + "\r\n" + Tr.Translate("Reason: ");
            else
                preErrMsg = "'" + Tr.TranslateMM(aStep.Template.Caption) + "'" + "\r\n" + Tr.Translate("Reason: ");

            AlfaWorkflowCheckArray checks = aStep.Template.PreConditions;
            // Checks run in template order and the first failing one returns immediately. Each
            // check is tested on its SQL part first and then on its methods.
            foreach (AlfaWorkflowCheck check in checks) {
                if (check.Sql != "") {
                    try {
                        AlfaDataSet ds = ExecuteQuery(check.Sql, aStep.Artifact, aStep);
                        // A check holds when its query returns rows. Negative checks invert this,
                        // so a Negative check whose query returns 2 rows fails.
                        bool checkIsFalse = (ds == null || ds.Count == 0);

                        if (check.ResultType == AlfaWorkflowCheck.ResultTypes.Negative)
                            checkIsFalse = !checkIsFalse;
                        if (checkIsFalse) {
                            preErrMsg += Tr.TranslateMM(check.Message);
                            lRes.SetError(preErrMsg);
                            return lRes;
                        }
                    }
                    catch (Exception exc) {
                        // A query exception becomes the result, with the prefix placed in front of
                        // the exception's message.
                        lRes.Set(exc);
                        lRes.Message = preErrMsg + lRes.Message;
                        return lRes;
                    }
                }
                // The handler's ErrorState replaces lRes. When every check passes, the method
                // returns the last handler result, or the fresh state if no check had methods.
                if (check.Methods.Count > 0) {
                    lRes = CodeHandler.OnCheckStep(aStep, check);
                    if (lRes.IsError) {
                        preErrMsg += String.Format(Tr.Translate("Cannot exit the workflow step {0} because the post-condition method {1} has not been fulfilled."), Tr.TranslateMM(aStep.Template.Caption), lRes.Message);
                        lRes.SetError(preErrMsg);
                        return lRes;
                    }
                }
            }

            return lRes;
        }

        /// <summary>Checks the postconditions</summary>
        /// <param name="aStep">the current step</param>
        /// <returns>the result</returns>
        public ErrorState CheckPostconditions(AlfaWorkflowStep aStep) {
            // Unlike the preconditions, a failure only breaks out of the loop. This way the
            // Confirmable flag below is written for both passing and failing steps.
            ErrorState lRes = new ErrorState();
            AlfaWorkflowCheckArray checks = aStep.Template.PostConditions;
            foreach (AlfaWorkflowCheck check in checks) {
                if (check.Sql != "") {
                    try {
                        AlfaDataSet ds = ExecuteQuery(check.Sql, aStep.Artifact, aStep);
                        // The query outcome is evaluated the same way as in CheckPreconditions: a
                        // non-empty result passes, and Negative inverts it.
                        bool checkIsFalse = (ds == null || ds.Count == 0);

                        if (check.ResultType == AlfaWorkflowCheck.ResultTypes.Negative)
                            checkIsFalse = !checkIsFalse;
                        if (checkIsFalse) {
                            String errText = String.Format(Tr.Translate("Cannot exit the workflow step {0} because the post-condition {1} has not been fulfilled."), Tr.TranslateMM(aStep.Template.Caption), Tr.TranslateMM(check.Message));
                            lRes.SetError(errText);
                            break;
                        }
                    }
                    catch (Exception exc) {
                        // Query errors here produce a post-condition message instead of
                        // propagating, and the step is marked not confirmable.
                        String errText = String.Format(Tr.Translate("Cannot exit the workflow step {0} because the post-condition contains a query error: {1}."), Tr.TranslateMM(aStep.Template.Caption), exc.Message);
                        lRes.SetError(errText);
                        break;
                    }
                }
                if (check.Methods.Count > 0) {
                    // Method checks run after the SQL part of the same check. A failing handler
                    // result is rewritten with the step caption and stops the loop.
                    lRes = CodeHandler.OnCheckStep(aStep, check);
                    if (lRes.IsError) {
                        String errText = String.Format(Tr.Translate("Cannot exit the workflow step {0} because the post-condition method {1} has not been fulfilled."), Tr.TranslateMM(aStep.Template.Caption), lRes.Message);
                        lRes.SetError(errText);
                        break;
                    }
                }
            }
            // An in-memory transaction is opened only when none is active. The finally block ends
            // it only if it was opened here, leaving an outer transaction to its owner.
            bool bTransactionStarted = false;
            if (ms.GetActiveTransaction() == null) {
                ms.StartInMemoryTransaction(true);
                bTransactionStarted = true;
            }
            try {
                Cntx.GetInstanceForUpdate(aStep.Reference);
                // The step is fetched for update before its Confirmable value is set to the
                // negation of the check outcome.
                Cntx.PutValue(aStep.Reference, "Confirmable", !lRes.IsError);
            }
            finally {
                if (bTransactionStarted) {
                    ms.EndInMemoryTransaction(true, false);
                }
            }

            return lRes;
        }
    }

}

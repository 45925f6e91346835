/*
 * Runs the actions that a workflow step template attaches to a given step event, choosing by
 * action type: a C# method hook, a parameterised native SQL command, a small script of
 * SET/ADDRELATIONS/REMOVERELATIONS/CLEAR statements, triggering child workflows from a query,
 * auto-exiting running child workflows, e-mail notifications, finishing, withdrawing or stopping
 * the workflow, or registering an event. Script statements name their targets with dotted paths;
 * GetExtendedActionTargetProperty resolves such a path by starting from a named root reference and
 * following reference properties to the final property. Script statements and the sub-workflow
 * state update run inside a transaction that is opened only when none is active. Script statement
 * problems are written to the step's event log and processing continues, while some failures
 * instead end the whole run with an error state.
 */
using System;
using System.Data;
using System.Text;
using FlexCel.Core;

using QuanoLix;
using AlfaCore.Events;
using AlfaCore.DatabaseTableUsageModel;

namespace AlfaCore
{
    /************************************************************************************/
    public partial class AlfaWorkflow
    {

        /*************************************************************************************/
        private ErrorState ExecuteActions(AlfaWorkflowStep aStep, AlfaWorkflowEvent.Types anEvent, Object anArg)
        {
            // Only the actions registered for this event are run, in the order the template's
            // lookup returns them; an event with no actions leaves the loop empty and returns a
            // clean error state.
            AlfaWorkflowStepActionArray actions = aStep.Template.Actions.FindByEvent(anEvent);
            ErrorState err = new ErrorState();
            AlfaReference dispatchRef = AlfaReference.Empty;
            String email = "";
            // The extra argument is read in one of two ways: a reference becomes the dispatch
            // source used for SOURCE parameters and paths, and a string becomes the e-mail passed
            // to notifications. Null or any other type leaves both at their empty defaults.
            if (anArg is AlfaReference dRef)
            {
                dispatchRef = (AlfaReference)anArg;
            }
            else if (anArg is string str)
            {
                email = (string)anArg;
            }

            // Any exception escaping an action ends the whole run here, so later actions for this
            // event are skipped; script errors are caught lower down and do not reach this
            // handler.
            try
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    AlfaWorkflowStepAction action = actions[i];
                    AlfaWorkflowStepAction.Types actionType = action.Type;

                    // Within this switch a continue moves straight to the next action in the outer
                    // loop, and a break ends only the current case.
                    switch (actionType)
                    {
                        case AlfaWorkflowStepAction.Types.Method:
                            // Execute C# Method actions
                            CodeHandler.OnExecuteAction(aStep, action, dispatchRef);
                            break;

                        case AlfaWorkflowStepAction.Types.SQL:
                            // Execute SQL actions
                            string sql = action.Sql.Trim();
                            if (string.IsNullOrEmpty(sql))
                            {
                                continue;
                            }
                            // Whether the text is a stored procedure call decides the parameter
                            // format below: a stored procedure receives the plain reference
                            // string, while other SQL receives the reference's SQL literal form.
                            var isSQLStoredProcedure = NativeSqlParser.IsStoredProcedure(sql).Item1;
                            NativeSqlParser nativeSqlParser = new NativeSqlParser(ms);
                            nativeSqlParser.Parse(sql, false);
                            NativeSqlParamArray vars = nativeSqlParser.GetParams();
                            // Six named parameters are recognised, each in both @NAME and :NAME
                            // spelling and matched without regard to case. A parameter whose
                            // reference is empty keeps whatever value the parser gave it, and
                            // parameters with other names are left untouched.
                            for (int j = 0; j < vars.Count; j++)
                            {
                                // BASE binds the artifact of the current step, which can differ
                                // from the workflow-level artifact bound by WORKFLOWBASE.
                                if (vars[j].Name.Equals("@BASE", StringComparison.InvariantCultureIgnoreCase) ||
                                    vars[j].Name.Equals(":BASE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!aStep.Artifact.IsEmpty)
                                        vars[j].Value = isSQLStoredProcedure ? aStep.Artifact.ToString() : aStep.Artifact.ToSqlString();
                                }
                                if (vars[j].Name.Equals("@WORKFLOWBASE", StringComparison.InvariantCultureIgnoreCase) ||
                                    vars[j].Name.Equals(":WORKFLOWBASE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!this.artifact.IsEmpty)
                                        vars[j].Value = isSQLStoredProcedure ? this.artifact.ToString() : this.artifact.ToSqlString();
                                }
                                if (vars[j].Name.Equals("@CURRENT_STEP", StringComparison.InvariantCultureIgnoreCase) ||
                                    vars[j].Name.Equals(":CURRENT_STEP", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!aStep.Reference.IsEmpty)
                                        vars[j].Value = isSQLStoredProcedure ? aStep.Reference.ToString() : aStep.Reference.ToSqlString();
                                }
                                if (vars[j].Name.Equals("@PREVIOUS_STEP", StringComparison.InvariantCultureIgnoreCase) ||
                                    vars[j].Name.Equals(":PREVIOUS_STEP", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!aStep.PreviousStep.IsEmpty)
                                        vars[j].Value = isSQLStoredProcedure ? aStep.PreviousStep.ToString() : aStep.PreviousStep.ToSqlString();
                                }
                                if (vars[j].Name.Equals("@WORKFLOW", StringComparison.InvariantCultureIgnoreCase) ||
                                    vars[j].Name.Equals(":WORKFLOW", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!this.reference.IsEmpty)
                                        vars[j].Value = isSQLStoredProcedure ? this.reference.ToString() : this.reference.ToSqlString();
                                }
                                if (vars[j].Name.Equals("@SOURCE", StringComparison.InvariantCultureIgnoreCase) ||
                                    vars[j].Name.Equals(":SOURCE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // SOURCE binds the reference that arrived as the extra
                                    // argument, so it stays unset when the event was raised with a
                                    // string or no argument.
                                    if (!dispatchRef.IsEmpty)
                                        vars[j].Value = isSQLStoredProcedure ? dispatchRef.ToString() : dispatchRef.ToSqlString();
                                }
                            }
                            // The filled parameter values are applied to a new native SQL object
                            // built from the trimmed text and run directly; an exception here goes
                            // to the outer handler and skips the remaining actions.
                            AlfaNativeSql ans = new AlfaNativeSql(sql);
                            nativeSqlParser.SetVars(ans, vars);
                            ms.ExecuteCommandSqlDirect(ans);
                            break;

                        case AlfaWorkflowStepAction.Types.Script:
                            // The action parameters hold the script; each statement is processed
                            // in order, and an empty statement is skipped.
                            AlfaStrArray extendedStatements = new AlfaStrArray();
                            extendedStatements.Set(action.Parameters);

                            bool isCommit = false;
                            // A transaction is opened only when none is active, and only one
                            // opened here is ended here, so a script run inside a caller's
                            // transaction commits or rolls back with that caller.
                            bool transactionStarted = ms.GetActiveTransaction() == null;
                            if (transactionStarted)
                            {
                                Cntx.StartTransaction();
                            }

                            try
                            {
                                for (int s = 0; s < extendedStatements.Count; s++)
                                {
                                    string extendedStatement = extendedStatements[s].Trim();

                                    //"SET(anInstance, anObject);"
                                    if (extendedStatement == "")
                                    {
                                        continue;
                                    }
                                    // A statement must read NAME(arguments); — missing either
                                    // bracket logs an error event for the step and moves on to the
                                    // next statement rather than aborting the script.
                                    int leftBracketIndex = extendedStatement.IndexOf('(');
                                    if (leftBracketIndex == -1)
                                    {
                                        string aMsg = string.Format(Tr.Translate("Left bracket expected in extended statement {0}"), extendedStatement);
                                        AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                        continue;
                                    }
                                    // Once the statement is known to end with ");" this is the
                                    // index of the closing bracket. For "CLEAR(@BASE.Note);" the
                                    // length is 18, so the index is 16 while the opening bracket
                                    // is at 5.
                                    int rightBracketIndex = extendedStatement.Length - 2;
                                    if (!extendedStatement.EndsWith(");"))
                                    {
                                        string aMsg = string.Format(Tr.Translate("Right bracket expected in extended statement {0}"), extendedStatement);
                                        AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                        continue;
                                    }
                                    //evalute the type of operation
                                    string operation = extendedStatement.Substring(0, leftBracketIndex).Trim().ToUpperInvariant();

                                    // A keyword matching none of the four cases falls out of this
                                    // switch without any effect and without a logged error.
                                    switch (operation)
                                    {
                                        // SET makes the target property equal to the source: a
                                        // quoted literal or resolved value for plain properties,
                                        // the first source reference for a single reference, and
                                        // exactly the source set for a reference array.
                                        case "SET": // SET(@WorkflowEvent.Action, Value)
                                            //identify the target object
                                            AlfaReference targetObjReference = AlfaReference.Empty;
                                            AlfaProperty targetObjProperty = null;
                                            // The first comma splits target from source, so the
                                            // target path cannot contain a comma while the source
                                            // part may.
                                            int commaIndex = extendedStatement.IndexOf(',');
                                            if (commaIndex == -1)
                                            {
                                                string aMsg = string.Format(Tr.Translate("Comma expected in extended statement {0}"), extendedStatement);
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                                continue;
                                            }
                                            //getting target object path and the issuer object's path that cointains the target property
                                            string targetObjPath = extendedStatement.Substring(leftBracketIndex + 1, commaIndex - leftBracketIndex - 1).Trim();
                                            // For SET(@BASE.Name,"x"); the opening bracket is at
                                            // 3, the comma at 14 and the closing bracket at 18,
                                            // giving the target "@BASE.Name" and the source
                                            // "\"x\"".
                                            string sourcePath = extendedStatement.Substring(commaIndex + 1, rightBracketIndex - commaIndex - 1).Trim();
                                            //passing these paths to the function that will return a reference of the target object
                                            ErrorState actionErrorState = GetExtendedActionTargetProperty(targetObjPath, aStep, dispatchRef, ref targetObjReference, ref targetObjProperty);
                                            // A target that cannot be resolved is logged and
                                            // skipped; the remaining statements still run.
                                            if (actionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, actionErrorState.Message);
                                                continue;
                                            }
                                            // If it's a direct value
                                            else if (sourcePath.IndexOf("\"") == 0 && sourcePath.EndsWith("\""))
                                            {
                                                // A source starting and ending with a double quote
                                                // is a literal: the instance is fetched for update
                                                // if the transaction does not already hold it, and
                                                // the quotes are trimmed so "x" is stored as the
                                                // string x.
                                                if (!ms.GetActiveTransaction().IsTransactionInstance(targetObjReference))
                                                    Cntx.GetInstanceForUpdate(targetObjReference);
                                                string value = sourcePath.Trim('"');
                                                Cntx.PutValue(targetObjReference, targetObjProperty.Name, value);
                                                continue;
                                            }


                                            AlfaValue sourceObjValue = null;

                                            // Any other source is resolved into a value, using the
                                            // same step and dispatch reference as the target path.
                                            actionErrorState = GetExtendedActionSourceValue(sourcePath, aStep, dispatchRef, ref sourceObjValue);

                                            if (actionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, actionErrorState.Message);
                                                continue;
                                            }
                                            // The target instance is brought into the active
                                            // transaction before it is changed, unless the
                                            // transaction already holds it.
                                            if (!ms.GetActiveTransaction().IsTransactionInstance(targetObjReference))
                                                Cntx.GetInstanceForUpdate(targetObjReference);
                                            // A property that is not a reference takes the
                                            // resolved value as is; reference properties instead
                                            // go through relation changes below.
                                            if (!targetObjProperty.IsReference())
                                            {
                                                ms.PutValue(targetObjReference, targetObjProperty.Name, sourceObjValue);
                                                continue;
                                            }
                                            else if (targetObjProperty.Type == AlfaValueType.Reference)
                                            {
                                                // For a single reference only the first source
                                                // reference counts, and an empty source means the
                                                // relation is cleared.
                                                AlfaReference currValue = Cntx.GetRefValue(targetObjReference, targetObjProperty.Name);
                                                AlfaRefArray references = sourceObjValue.GetReferences();
                                                AlfaReference newValue = AlfaReference.Empty;
                                                if (references.Count > 0)
                                                {
                                                    newValue = references[0];
                                                }
                                                // When the current and new reference are equal
                                                // nothing is changed; otherwise the old relation is
                                                // removed before the new one is added, so the
                                                // property never carries two.
                                                if (currValue.Equals(newValue))
                                                {
                                                    continue;
                                                }

                                                if (!currValue.IsEmpty)
                                                {
                                                    Cntx.RemoveRelation(targetObjReference, targetObjProperty.Name, currValue);
                                                }
                                                if (!newValue.IsEmpty)
                                                {
                                                    Cntx.AddRelation(targetObjReference, targetObjProperty.Name, newValue);
                                                }
                                            }
                                            else if (targetObjProperty.Type == AlfaValueType.ReferenceArray)
                                            {
                                                // The two differences turn the array into exactly
                                                // the source set. With current {A,B} and source
                                                // {B,C}, C is added and A is removed, while B is
                                                // left alone.
                                                AlfaRefArray currRefArray = Cntx.GetRefArrayValue(targetObjReference, targetObjProperty.Name);
                                                AlfaRefArray newRefArray = sourceObjValue.GetReferences();
                                                AlfaRefArray referencesToAdd = newRefArray.Difference(currRefArray);
                                                AlfaRefArray referencesToRemove = currRefArray.Difference(newRefArray);
                                                if (referencesToAdd.Count > 0)
                                                {
                                                    Cntx.AddRelations(targetObjReference, targetObjProperty.Name, referencesToAdd);
                                                }
                                                if (referencesToRemove.Count > 0)
                                                {
                                                    Cntx.RemoveRelations(targetObjReference, targetObjProperty.Name, referencesToRemove);
                                                }
                                            }
                                            else
                                            {
                                                // A reference property whose type is neither a
                                                // single reference nor a reference array cannot be
                                                // set from a value and is logged as incompatible.
                                                string aMsg = string.Format(Tr.Translate("Incompatible property types in statement {0}"), extendedStatement);
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                                continue;
                                            }
                                            break;
                                        // ADDRELATIONS parses and resolves its arguments like SET,
                                        // but has no quoted-literal form: the source is always
                                        // resolved as a value.
                                        case "ADDRELATIONS":
                                            AlfaReference ADD_TargetObjReference = AlfaReference.Empty;
                                            AlfaProperty ADD_TargetObjProperty = null;
                                            int ADD_CommaIndex = extendedStatement.IndexOf(',');
                                            if (ADD_CommaIndex == -1)
                                            {
                                                string aMsg = string.Format(Tr.Translate("Comma expected in extended statement {0}"), extendedStatement);
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                                continue;
                                            }
                                            //getting target object path and the issuer object's path that cointains the target property
                                            string ADD_TargetObjPath = extendedStatement.Substring(leftBracketIndex + 1, ADD_CommaIndex - leftBracketIndex - 1).Trim();
                                            string ADD_SourcePath = extendedStatement.Substring(ADD_CommaIndex + 1, rightBracketIndex - ADD_CommaIndex - 1).Trim();
                                            //passing these paths to the function that will return a reference of the target object
                                            ErrorState ADD_ActionErrorState = GetExtendedActionTargetProperty(ADD_TargetObjPath, aStep, dispatchRef, ref ADD_TargetObjReference, ref ADD_TargetObjProperty);
                                            if (ADD_ActionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, ADD_ActionErrorState.Message);
                                                continue;
                                            }


                                            AlfaValue ADD_SourceObjValue = null;

                                            ADD_ActionErrorState = GetExtendedActionSourceValue(ADD_SourcePath, aStep, dispatchRef, ref ADD_SourceObjValue);

                                            if (ADD_ActionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, ADD_ActionErrorState.Message);
                                                continue;
                                            }

                                            // For a single reference the behaviour matches SET:
                                            // the first source reference replaces the current one,
                                            // and an equal value changes nothing.
                                            if (ADD_TargetObjProperty.Type == AlfaValueType.Reference)
                                            {
                                                AlfaReference ADD_CurrValue = Cntx.GetRefValue(ADD_TargetObjReference, ADD_TargetObjProperty.Name);
                                                AlfaRefArray ADD_References = ADD_SourceObjValue.GetReferences();
                                                AlfaReference ADD_NewValue = AlfaReference.Empty;
                                                if (ADD_References.Count > 0)
                                                {
                                                    ADD_NewValue = ADD_References[0];
                                                }
                                                if (ADD_CurrValue.Equals(ADD_NewValue))
                                                {
                                                    continue;
                                                }

                                                if (!ADD_CurrValue.IsEmpty)
                                                {
                                                    Cntx.RemoveRelation(ADD_TargetObjReference, ADD_TargetObjProperty.Name, ADD_CurrValue);
                                                }
                                                if (!ADD_NewValue.IsEmpty)
                                                {
                                                    Cntx.AddRelation(ADD_TargetObjReference, ADD_TargetObjProperty.Name, ADD_NewValue);
                                                }
                                            }
                                            else if (ADD_TargetObjProperty.Type == AlfaValueType.ReferenceArray)
                                            {
                                                // Existing entries are kept and only missing ones
                                                // are added. With current {A,B} and source {B,C},
                                                // only C is added.
                                                AlfaRefArray ADD_CurrRefArray = Cntx.GetRefArrayValue(ADD_TargetObjReference, ADD_TargetObjProperty.Name);
                                                AlfaRefArray ADD_NewRefArray = ADD_SourceObjValue.GetReferences();

                                                // Only add references that are not already in the array:
                                                AlfaRefArray ADD_ReferencesToAdd = ADD_NewRefArray.Difference(ADD_CurrRefArray);
                                                if (ADD_ReferencesToAdd.Count > 0)
                                                {
                                                    Cntx.AddRelations(ADD_TargetObjReference, ADD_TargetObjProperty.Name, ADD_ReferencesToAdd);
                                                }
                                            }
                                            else
                                            {
                                                string aMsg = string.Format(Tr.Translate("Incompatible property types in statement {0}"), extendedStatement);
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                                continue;
                                            }
                                            break;
                                        // REMOVERELATIONS parses and resolves its arguments like
                                        // ADDRELATIONS and removes only relations that the target
                                        // currently holds.
                                        case "REMOVERELATIONS":
                                            AlfaReference REM_TargetObjReference = AlfaReference.Empty;
                                            AlfaProperty REM_TargetObjProperty = null;
                                            int REM_CommaIndex = extendedStatement.IndexOf(',');
                                            if (REM_CommaIndex == -1)
                                            {
                                                string aMsg = string.Format(Tr.Translate("Comma expected in extended statement {0}"), extendedStatement);
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                                continue;
                                            }
                                            //getting target object path and the issuer object's path that cointains the target property
                                            string REM_TargetObjPath = extendedStatement.Substring(leftBracketIndex + 1, REM_CommaIndex - leftBracketIndex - 1).Trim();
                                            string REM_SourcePath = extendedStatement.Substring(REM_CommaIndex + 1, rightBracketIndex - REM_CommaIndex - 1).Trim();
                                            //passing these paths to the function that will return a reference of the target object
                                            ErrorState REM_ActionErrorState = GetExtendedActionTargetProperty(REM_TargetObjPath, aStep, dispatchRef, ref REM_TargetObjReference, ref REM_TargetObjProperty);
                                            if (REM_ActionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, REM_ActionErrorState.Message);
                                                continue;
                                            }

                                            AlfaValue REM_SourceObjValue = null;

                                            REM_ActionErrorState = GetExtendedActionSourceValue(REM_SourcePath, aStep, dispatchRef, ref REM_SourceObjValue);

                                            if (REM_ActionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, REM_ActionErrorState.Message);
                                                continue;
                                            }

                                            if (REM_TargetObjProperty.Type == AlfaValueType.Reference)
                                            {
                                                AlfaReference REM_CurrValue = Cntx.GetRefValue(REM_TargetObjReference, REM_TargetObjProperty.Name);
                                                AlfaRefArray REM_References = REM_SourceObjValue.GetReferences();
                                                AlfaReference REM_NewValue = AlfaReference.Empty;
                                                if (REM_References.Count > 0)
                                                {
                                                    REM_NewValue = REM_References[0];
                                                }
                                                // A single reference is removed only when it equals
                                                // the first source reference and that reference is
                                                // not empty; any other combination skips the
                                                // statement.
                                                if (!REM_CurrValue.Equals(REM_NewValue) || REM_NewValue.IsEmpty)
                                                {
                                                    continue;
                                                }
                                                Cntx.RemoveRelation(REM_TargetObjReference, REM_TargetObjProperty.Name, REM_NewValue);
                                            }
                                            else if (REM_TargetObjProperty.Type == AlfaValueType.ReferenceArray)
                                            {
                                                AlfaRefArray REM_CurrRefArray = Cntx.GetRefArrayValue(REM_TargetObjReference, REM_TargetObjProperty.Name);
                                                AlfaRefArray REM_NewRefArray = REM_SourceObjValue.GetReferences();
                                                // Only references present in both arrays are
                                                // removed. With current {A,B} and source {B,C}, B is
                                                // removed and C is ignored; no overlap skips the
                                                // statement.
                                                REM_NewRefArray = REM_CurrRefArray.Intersection(REM_NewRefArray);
                                                if (REM_NewRefArray.Count <= 0)
                                                {
                                                    continue;
                                                }
                                                Cntx.RemoveRelations(REM_TargetObjReference, REM_TargetObjProperty.Name, REM_NewRefArray);
                                            }
                                            else
                                            {
                                                string aMsg = string.Format(Tr.Translate("Incompatible property types in statement {0}"), extendedStatement);
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, aMsg);
                                                continue;
                                            }
                                            break;
                                        // CLEAR takes a single path argument and needs no comma;
                                        // the path is everything between the brackets.
                                        case "CLEAR":
                                            //identify the target object
                                            AlfaReference CLEAR_TargetObjReference = AlfaReference.Empty;
                                            AlfaProperty CLEAR_TargetObjProperty = null;
                                            // For "CLEAR(@BASE.Note);" this takes 10 characters
                                            // from index 6 and yields "@BASE.Note".
                                            string CLEAR_Path = extendedStatement.Substring(leftBracketIndex + 1, rightBracketIndex - leftBracketIndex - 1).Trim();
                                            //passing these paths to the function that will return a reference of the target object
                                            ErrorState CLEAR_ActionErrorState = GetExtendedActionTargetProperty(CLEAR_Path, aStep, dispatchRef, ref CLEAR_TargetObjReference, ref CLEAR_TargetObjProperty);
                                            if (CLEAR_ActionErrorState.IsError)
                                            {
                                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.Error, CLEAR_ActionErrorState.Message);
                                                continue;
                                            }
                                            if (!ms.GetActiveTransaction().IsTransactionInstance(CLEAR_TargetObjReference))
                                                Cntx.GetInstanceForUpdate(CLEAR_TargetObjReference);

                                            // Reference properties are emptied by removing every
                                            // current relation, read here as an array even for a
                                            // single reference; the REFSTR property and all
                                            // non-reference properties are cleared as plain values
                                            // instead.
                                            if (CLEAR_TargetObjProperty.IsReference() && !CLEAR_TargetObjProperty.Name.Equals("REFSTR"))
                                            {
                                                AlfaRefArray currValue = Cntx.GetRefArrayValue(CLEAR_TargetObjReference, CLEAR_TargetObjProperty.Name);
                                                if (currValue.Count > 0)
                                                {
                                                    Cntx.RemoveRelations(CLEAR_TargetObjReference, CLEAR_TargetObjProperty.Name, currValue);
                                                }
                                            }
                                            else
                                            {
                                                Cntx.ClearValue(CLEAR_TargetObjReference, CLEAR_TargetObjProperty.Name);
                                            }
                                            break;
                                    }
                                }
                                // The commit flag is set only after every statement has been
                                // processed; statement errors logged along the way do not prevent
                                // the commit.
                                isCommit = true;
                            }
                            catch (System.Exception ex)
                            {
                                // An exception during the script is recorded in the returned
                                // state, but the outer loop still goes on with the next action.
                                err.SetError(ex.Message);
                            }
                            finally
                            {
                                // The finally block ends only a transaction opened above,
                                // committing when the loop completed and rolling back when an
                                // exception cut it short.
                                if (transactionStarted)
                                {
                                    Cntx.EndTransaction(isCommit);
                                }
                            }
                            break;
                        // TriggerWorkflow starts one new workflow of the named template for each
                        // row returned by the action's query.
                        case AlfaWorkflowStepAction.Types.TriggerWorkflow:
                            string aMsg2 = "";
                            // The action parameters carry the template name; a missing template
                            // returns at once, skipping all later actions for this event.
                            AlfaWorkflowTemplate template = AlfaWorkflowManager.ReadFromDatabase(ms, action.Parameters);
                            if (template == null)
                            {
                                aMsg2 = String.Format(Tr.Translate("The workflow template {0} specified for the workflow trigger has not been found."), action.Parameters);
                                err.SetError(aMsg2);
                                return err;
                            }
                            // An inactive template is refused unless it has the same name as this
                            // workflow's own template, so a workflow can still trigger itself.
                            if (!template.IsActive && !template.Name.Equals(this.Template.Name))
                            {
                                aMsg2 = String.Format(Tr.Translate("Workflow template {0} is not in an active state."), template.Name);
                                err.SetError(aMsg2);
                                return err;
                            }
                            // The trigger query is required; an empty query returns an error
                            // before anything is started.
                            if (action.Sql == "")
                            {
                                aMsg2 = Tr.Translate("A query has not been defined for the workflow trigger.");
                                err.SetError(aMsg2);
                                return err;
                            }

                            // The query is run against the step's artifact, and each resulting
                            // row's reference becomes the object a new workflow is created for.
                            AlfaDataSet ds = ExecuteQuery(action.Sql, aStep.Artifact, aStep);

                            int triggered = 0;
                            int waitingTriggered = 0;
                            for (int aRow = 0; aRow < ds.Count; aRow++)
                            {
                                AlfaReference AlfaRef = ds[aRow].Reference;

                                // A fresh workflow object is made for each row, so no state
                                // carries over between triggered workflows.
                                AlfaWorkflow wflTemp = new AlfaWorkflow(ms);
                                try
                                {
                                    // An empty source base class picks creation for an existing
                                    // object; otherwise creation for a new object is used with an
                                    // empty second reference. Both pass this step as the parent
                                    // and the workflow's initiator.
                                    if (template.SourceBaseClass == "")
                                    {
                                        // Trigger workflow without source (no artifact)
                                        wflTemp.CreateForExistingObject(template, AlfaRef, initiator, aStep.Reference, true);
                                    }
                                    else
                                    {
                                        // Trigger workflow with source (artifcat)
                                        wflTemp.CreateForNewObject(template, AlfaRef, AlfaReference.Empty, initiator, aStep.Reference, true);
                                    }
                                    // Every started workflow is counted, and those not yet
                                    // completed after creation are also counted as waiting; the
                                    // waiting count decides below whether this step must wait.
                                    triggered++;

                                    if (!wflTemp.IsCompleted)
                                    {
                                        waitingTriggered++;
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // One failing creation returns at once, so workflows already
                                    // started for earlier rows stay started and the remaining rows
                                    // are not processed.
                                    aMsg2 = string.Format(Tr.Translate("Workflow Trigger Error {0}"), ex.Message);
                                    err.SetError(aMsg2);
                                    return err;
                                }
                            }
                            // This message is written to the step's event log in either branch
                            // below.
                            aMsg2 = $"{triggered} Workflow(s) have been started.";


                            // The step waits only when at least one child is still running and the
                            // step template has a non-default sub-workflow synchronisation type;
                            // otherwise the trigger is just logged.
                            if (waitingTriggered > 0 &&
                                aStep.Template.SubworkflowSynchType != default)
                            {
                                // As with scripts, a transaction is opened only when none is
                                // active and only that one is ended here.
                                bool transactionStarted2 = ms.GetActiveTransaction() == null;
                                if (transactionStarted2)
                                {
                                    Cntx.StartTransaction();
                                }
                                bool isCommit2 = false;

                                try
                                {
                                    // Set the new step state in the database and in memory
                                    switch (anEvent)
                                    {
                                        // The event that fired these actions decides the
                                        // in-progress state: entered gives Entering, exited
                                        // Exiting, refused Refusing and expired Expiring. Any
                                        // other event leaves the state as it was, but it is still
                                        // written below.
                                        case AlfaWorkflowEvent.Types.StepEntered:
                                            aStep.State = AlfaWorkflowStep.States.Entering;
                                            break;
                                        case AlfaWorkflowEvent.Types.StepExited:
                                            aStep.State = AlfaWorkflowStep.States.Exiting;
                                            break;
                                        case AlfaWorkflowEvent.Types.StepRefused:
                                            aStep.State = AlfaWorkflowStep.States.Refusing;
                                            break;
                                        case AlfaWorkflowEvent.Types.StepExpired:
                                            aStep.State = AlfaWorkflowStep.States.Expiring;
                                            break;
                                    }


                                    // The state is written back to the step's database row,
                                    // selected by its reference, so stored and in-memory state
                                    // agree.
                                    AlfaUpdateSql updestp = new AlfaUpdateSql("WorkflowStep");
                                    updestp.Where = "REFSTR = " + aStep.Reference.ToSqlString();
                                    updestp.Update = "State = '" + aStep.State.ToString() + "'";
                                    ms.ExecuteCommandSql(updestp);

                                    // Logging the wait event happens inside the same transaction,
                                    // so it commits or rolls back together with the state update.
                                    AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.WorkflowTriggeredAndWait, aMsg2);

                                    isCommit2 = true;
                                }
                                catch (System.Exception ex)
                                {
                                    err.SetError(ex.Message);
                                }
                                finally
                                {
                                    if (transactionStarted2)
                                    {
                                        Cntx.EndTransaction(isCommit2);
                                    }
                                }
                            }
                            else
                            {
                                // With no child left running, or no synchronisation type set, the
                                // step does not wait and only a plain triggered event is logged.
                                AddEventEntry(aStep.Reference, AlfaWorkflowEvent.Types.WorkflowTriggered, aMsg2);
                            }

                            break;
                        // AutoClosureSubworkflowSteps finds running child workflows whose parent
                        // step belongs to this workflow and auto-exits their current steps.
                        case AlfaWorkflowStepAction.Types.AutoClosureSubworkflowSteps:

                            var sql2 = new AlfaSql("Workflow", "");
                            sql2.Join = @"INNERJOIN WorkflowStep ON Workflow.ParentStep = WorkflowStep.RefStr";
                            // The join links each child workflow to its parent step, and the
                            // filter keeps children whose parent step's workflow matches this one
                            // and whose state is Running.
                            sql2.Where = @"(AND WorkflowStep.Workflow CONTAINS " + reference.ToSqlString() +
                            @" Workflow.State = '" + States.Running.ToString() + @"')";

                            // The collect flag is set before any child is exited and the collected
                            // mails are sent only after the loop, so mails from all children go
                            // out in one pass.
                            AlfaWorkflowManager.CollectEMails = true;

                            var workflows = ms.GetDataSet(sql2);
                            for (int aRow = 0; aRow < workflows.Count; aRow++)
                            {
                                // Each child is read by its reference and then passed to the
                                // manager's auto-exit routine.
                                AlfaWorkflow childWorkflow = ReadWorkflow(ms.Context, workflows[aRow].Reference);

                                AlfaWorkflowManager.AutoExitStep(ms, childWorkflow);
                            }

                            AlfaWorkflowManager.SendCollectedEMais(ms);

                            break;

                        // Three queries supply the To, CC and BCC recipients, each yielding row
                        // references plus the e-mail values found in those rows.
                        case AlfaWorkflowStepAction.Types.Notification:
                            AlfaDataSet recipientsDataSet = ExecuteQuery(action.Sql, aStep.Artifact, aStep);
                            AlfaRefArray recipients = recipientsDataSet.GetRowsReferences();
                            AlfaStrArray recipParams = recipientsDataSet.GetAllEmailValues();

                            AlfaDataSet recipientsDataSetCC = ExecuteQuery(action.CcSql, aStep.Artifact, aStep);
                            AlfaRefArray recipientsCC = recipientsDataSetCC.GetRowsReferences();
                            AlfaStrArray recipParamsCC = recipientsDataSetCC.GetAllEmailValues();

                            AlfaDataSet recipientsDataSetBCC = ExecuteQuery(action.BccSql, aStep.Artifact, aStep);
                            AlfaRefArray recipientsBCC = recipientsDataSetBCC.GetRowsReferences();
                            AlfaStrArray recipParamsBCC = recipientsDataSetBCC.GetAllEmailValues();

                            // Mail is built and sent only when the main query returned at least
                            // one recipient; CC and BCC results alone send nothing.
                            if (recipients.Count > 0)
                            {
                                AlfaReference refUserSender = ms.User.Reference;
                                // The current user is the sender, and the string argument, if one
                                // was given, is passed along with the action parameters.
                                EMailInfoArray emails = CreateNotifications(aStep, refUserSender, recipients, recipientsCC, recipientsBCC, email, action.Parameters, recipParams, recipParamsCC, recipParamsBCC);

                                SendEMails(emails);
                            }
                            break;
                        case AlfaWorkflowStepAction.Types.FinishWorkflow:
                            // Finishing and withdrawing act on the whole workflow, while stopping
                            // receives the current step; later actions in the list still run
                            // afterwards unless one of these throws.
                            FinishWorkflow();
                            break;
                        case AlfaWorkflowStepAction.Types.WithdrawWorkflow:
                            WithdrawWorkflow();
                            break;
                        case AlfaWorkflowStepAction.Types.StopWorkflow:
                            StopWorkflow(aStep);
                            break;
                        case AlfaWorkflowStepAction.Types.TriggerEvent:
                            // The action parameters name what is registered, with the step's
                            // artifact as its object and the current user and profile as the
                            // trigger.
                            var eDoc = action.Parameters;
                            var eArtifact = aStep.Artifact;
                            var eTempGuid = AlfaReference.Empty;
                            string eUser = ms.User.Name;
                            var aEvent = ms.EventManager.RegisterEvent(eDoc, eArtifact, eTempGuid, eTempGuid, null, "", new DateTime(), 0, false, EventTriggerTypes.BRIRITOR, eUser, ms.User.CurrentProfile.Name, null, null);
                            // The state is read back from the stored event. If it parses as
                            // EXECUTING the event is marked finished here; a state that fails to
                            // parse or has another value leaves it untouched.
                            var state = ms.GetStrValue(aEvent.Reference, "STATE").Datum;
                            var newState = EventStates.NONE;
                            if (Enum.TryParse(state, out newState) && newState == EventStates.EXECUTING)
                            {
                                FinishEvent(ms, aEvent.Reference);
                            }
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message names the step template and adds the exception text as the reason.
                string aMsg = string.Format(Tr.Translate("Cannot execute workflow step actions {0}."), aStep.Template.Name) + "\r\n" + Tr.Translate("Reason: ") + ex.Message;
                err.SetError(aMsg);
                return err;
            }

            // Reaching the end can still return an error state set by a script, sub-workflow state
            // update or trigger failure that did not stop the loop.
            return err;
        }

        /*************************************************************************************/
        private void FinishEvent(AlfaModelSource ms, AlfaReference eventRef)
        {
            // The event instance is loaded by reference and given the FINISHED state together with
            // a completion time.
            AlfaInstance inst = ms.GetInstance(eventRef);
            // The completion time is taken from the database's current date and time rather than
            // the local clock.
            var completionTime = AlfaSql.GetCurrentDbDateTime_AsDateTime(ms);
            inst.PutValue("STATE", EventStates.FINISHED);
            inst.PutValue("COMPLETION_TIME", completionTime);
        }

        /*************************************************************************************/
        private ErrorState GetExtendedActionTargetProperty(string aPath, AlfaWorkflowStep aStep, AlfaReference aSourceObject, ref AlfaReference resRef, ref AlfaProperty resProp)
        {
            // Errors are returned rather than thrown: every failure below raises an exception that
            // the catch at the end turns into the returned error state, and the two ref results
            // are set only on success.
            ErrorState err = new ErrorState();
            try
            {
                // A path needs a root name and at least one property, so "@BASE" alone is refused
                // while "@BASE.Note" names the Note property of the step artifact.
                string[] idList = aPath.Split('.');
                if (string.IsNullOrWhiteSpace(aPath) || idList.Length < 2)
                {
                    //last element cannot be alone, a complete path is needed for us to know the final property it has to get
                    throw new AlfaSolutionException(string.Format(Tr.Translate("A final property was not found in the statement {0}"), aPath));
                }

                AlfaReference currRef = AlfaReference.Empty;
                string sourceObjectParam = idList[0].ToUpperInvariant();
                // The root name is upper-cased and stripped of a leading @ or :, so "@base",
                // ":BASE" and "BASE" all select the same root.
                sourceObjectParam = sourceObjectParam.TrimStart('@', ':');
                // Seven roots are accepted: the step artifact, this workflow, the workflow
                // artifact, the current step, the previous step, the dispatch source and the
                // current user. Any other name throws.
                switch (sourceObjectParam)
                {
                    case "BASE":
                        currRef = aStep.Artifact;
                        break;
                    case "WORKFLOW":
                        currRef = reference;
                        break;
                    case "WORKFLOWBASE":
                        currRef = artifact;
                        break;
                    case "CURRENT_STEP":
                        currRef = aStep.Reference;
                        break;
                    case "PREVIOUS_STEP":
                        currRef = aStep.PreviousStep;
                        break;
                    case "SOURCE":
                        currRef = aSourceObject;
                        break;
                    case "CURRENT_USER":
                        currRef = Cntx.GetCurrentUser().Reference;
                        break;
                    default:
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Invalid parameter {0} in statement {1}"), sourceObjectParam, aPath));
                }

                // Each segment after the root is looked up on the class of the current reference;
                // every segment but the last must be a single reference, which is followed to
                // reach the next object.
                for (int i = 1; i < idList.Length; i++)
                {

                    // An empty reference cannot be followed, for example a SOURCE root when no
                    // reference was passed or a reference property with no value.
                    if (currRef.IsEmpty)
                    {
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Empty Reference {0} in Statement {1}"), sourceObjectParam, aPath));
                    }

                    // The class comes from the reference's class id, so the property is looked up
                    // on the object's actual class.
                    var cls = Cntx.FindClassById(currRef.ClassId);
                    if (cls == null)
                    {
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} not found in the statement {1}"), sourceObjectParam, aPath));
                    }
                    // A property name that the class does not know ends the resolution with an
                    // error naming that segment.
                    AlfaProperty prop = cls.GetProperty(idList[i]);
                    if (prop == null)
                    {
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Property {0} not found in statement {1}"), idList[i], aPath));
                    }
                    // Intermediate segments must be single references, since a reference array has
                    // no single object to follow.
                    if (i < idList.Length - 1)
                    {
                        if (prop.Type != AlfaValueType.Reference)
                        {
                            throw new AlfaSolutionException(string.Format(Tr.Translate("No reference property {0} is available in the statement {1}"), prop.Name, aPath));
                        }

                        // The next reference is read from the database by selecting that property
                        // of the current instance; an empty result means the instance is missing.
                        AlfaSelectSql sqlSola = new AlfaSelectSql(cls.Name, currRef, prop.Name);
                        var ds = Cntx.GetDataSet(sqlSola);
                        if (ds.Count == 0)
                        {
                            throw new AlfaSolutionException(string.Format(Tr.Translate("Instance {0} not found used in statement {1}"), prop.Name, aPath));
                        }
                        // REFSTR is read as a string and turned into a reference, while other
                        // reference properties are read as references.
                        if (prop.Name.Equals("REFSTR"))
                        {
                            currRef = new AlfaReference(ds.GetString(0, prop.Name));
                        }
                        else
                        {
                            currRef = ds.GetReference(0, prop.Name);
                        }
                        // Error messages for later segments name the property last followed rather
                        // than the root.
                        sourceObjectParam = prop.Name;
                    }
                    else
                    {
                        // Only the last segment sets the results: the reference of the object that
                        // owns the property and the property itself. For "@BASE.Customer.Name"
                        // these are the customer reference and its Name property.
                        resRef = currRef;
                        resProp = prop;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including the ones thrown above, is stored as an error, so
                // callers must check IsError before using the ref results.
                err.Set(ex, AppError.Error);
            }

            return err;
        }
    } // class AlfaWorkflow
} /* namespace AlfaCore */

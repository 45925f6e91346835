/*
 * Builds a three-level tree for a presentation object: the workflows in which a user is owner or
 * initiator, each with its open steps and the ID and Name of the linked objects. Outside admin
 * mode, it adds a second group listing the templates the current user can start. OnGetData turns
 * the context's Templates, States and Workflows values into OR clauses and runs two workflow
 * queries. It drops workflows whose template cannot be resolved or does not match the solution's
 * workspaces, then loads steps and objects. It also sets row categories that the actions read.
 * OnGetSelector narrows a class selector by stereotype, and OnExecuteAction withdraws the selected
 * workflows when the WithdrawWorkflows action runs.
 */
namespace ITPlanSolution
{
    using QuanoLix;
    using AlfaCore;
    using PrideRen;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    #region WF_UserWorkflows

    /// <summary>
    /// The same "PresentationObjectHandler" role string appears in the AlfaMethod attributes on the
    /// handler methods below.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class WF_UserWorkflows : AlfaSolutionPresentationObject
    {
        /// <summary>
        /// While false, OnGetData picks userRef again on every call instead of keeping the first
        /// choice.
        /// </summary>
        protected bool bInit;
        /// <summary>
        /// When false, OnGetData adds the "Start New Workflow" group of startable templates after
        /// the workflow group.
        /// </summary>
        protected bool bAdminMode;
        /// <summary>
        /// Holds the user whose workflows are listed. It is matched against Owner and Initiator in
        /// both workflow queries, against each step's sign-on and sign-off lists, and against the
        /// step Locker.
        /// </summary>
        protected AlfaReference userRef = AlfaReference.Empty;
        /// <summary>
        /// Refreshed from the context's "Templates" value on each OnGetData call. The start-new
        /// section reuses it, so an empty array means no template restriction there either.
        /// </summary>
        protected AlfaRefArray selTempls = new AlfaRefArray();
        /// <summary>
        /// Parsed from the comma-separated "States" context value; each entry becomes one State
        /// term in the workflow query.
        /// </summary>
        protected AlfaStrArray selStates = new AlfaStrArray();
        /// <summary>
        /// Parsed from the "Workflows" context value; each entry becomes one Name term in the
        /// workflow query.
        /// </summary>
        protected AlfaStrArray selWorkflows = new AlfaStrArray();

        public WF_UserWorkflows()
            : base()
        {
        }

        #region OnGetData

        /// <summary>
        /// Builds result_ds from scratch on each call and assigns it to anObject.DataSet only after
        /// every query and row has been produced.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any exception is stored in anObject.ErrorState instead of being thrown, and this
            // call then leaves anObject.DataSet unassigned.
            try
            {
                // Leaves NewReferences holding only workflow and workflow-template references
                // before the data is built.
                FilterNewReferences(anObject);

                if (!bInit)
                {
                    // A Person as base reference shows that person's workflows; any other base
                    // reference falls back to the logged-in user.
                    if (Cntx.IsA(anObject.BaseReference, "Person"))
                    {
                        userRef = anObject.BaseReference;
                    }
                    else
                    {
                        userRef = Cntx.GetCurrentUser().Reference;
                    }
                }

                // Loads every uncategorised template. These rows are compared with the selection
                // so that a selection covering all of them can be treated as no restriction.
                AlfaSql sql = new AlfaSql("WorkflowTemplate", "", "");
                sql.Where = "Category IS NULL";
                AlfaDataSet templs = Cntx.GetDataSet(sql);

                string filter_templs = "";
                selTempls = Cntx.GetRefArrayValue(anObject.ContextReference, "Templates");
                bool null_templates;
                // Compares only the counts. For example, 4 uncategorised templates and 4 selected
                // references count as a full selection.
                null_templates = selTempls.Count == 0 || selTempls.Count == templs.Count;
                // With nothing selected, filter_templs stays empty and the query is not narrowed
                // by template.
                if (selTempls.Count > 0)
                {
                    // Walks backwards so that RemoveAt does not shift rows that are still to be
                    // visited. Each kept template adds one CONTAINS term.
                    for (int i = templs.Count - 1; i >= 0; i--)
                    {
                        if (!selTempls.Contains(templs[i].Reference))
                        {
                            templs.Rows.RemoveAt(i);
                        }
                        else
                        {
                            filter_templs += "Template CONTAINS " + templs[i].Reference.ToSqlString() + " ";
                        }
                    }
                    // Inside this branch, null_templates means the selection count matched the
                    // template count. In that case, workflows whose Template is empty or null are
                    // kept as well.
                    if (null_templates)
                    {
                        // include workflows with no template
                        filter_templs += "Template CONTAINS " + AlfaReference.Empty.ToSqlString() + " ";
                        filter_templs += "Template IS NULL";
                    }
                    // Stays empty when no loaded template was selected. For two selected templates
                    // a and b, it becomes "(OR Template CONTAINS a Template CONTAINS b )".
                    if (filter_templs != "")
                    {
                        filter_templs = "(OR " + filter_templs + ")";
                    }
                }

                string tmp = Cntx.GetStrValue(anObject.ContextReference, "States", false);
                // Splits on commas, so "Running,Error" yields two states.
                selStates = new AlfaStrArray(tmp, ',');
                string filter_states = "";
                if (selStates.Count > 0)
                {
                    for (int i = 0; i < selStates.Count; i++)
                    {
                        // Doubling each single quote keeps a quote that is part of a state name
                        // inside the literal. "Running,Error" gives "(OR State = 'Running' State =
                        // 'Error' )".
                        filter_states += "State = '" + (selStates[i] ?? "").Replace("'", "''") + "' ";
                    }
                    filter_states = "(OR " + filter_states + ")";
                }

                tmp = Cntx.GetStrValue(anObject.ContextReference, "Workflows");
                selWorkflows = new AlfaStrArray();
                // The split of this text is left to AlfaStrArray.SetFromText, unlike States, which
                // uses an explicit comma separator.
                selWorkflows.SetFromText(tmp);
                string filter_workflows = "";
                if (selWorkflows.Count > 0)
                {
                    for (int i = 0; i < selWorkflows.Count; i++)
                    {
                        // Quotes are doubled as for states; each name gives a "Name ='…'" term
                        // joined under one OR.
                        filter_workflows += "Name ='" + (selWorkflows[i] ?? "").Replace("'", "''") + "' ";
                    }
                    filter_workflows = "(OR " + filter_workflows + ")";
                }

                // Holds three levels: a group row, then workflow or template rows, then step rows.
                // Column prefixes name the source, but step rows also write their dates and state
                // into the Workflow.* columns.
                AlfaDataSet result_ds = Cntx.CreateDataSet("", "");
                result_ds.IsTree = true;
                result_ds.AddColumn("Workflow.ID", AlfaValueType.String, true);
                result_ds.AddColumn("Workflow.Caption", AlfaValueType.String, true);
                result_ds.AddColumn("Workflow.Start", AlfaValueType.Date, true);
                result_ds.AddColumn("Workflow.End", AlfaValueType.Date, true);
                result_ds.AddColumn("Workflow.State", AlfaValueType.String, true);
                result_ds.AddColumn("Workflow.Artifact", AlfaValueType.Reference, true);

                result_ds.AddColumn("WorkflowStep.ID", AlfaValueType.String, true);
                result_ds.AddColumn("WorkflowStep.Name", AlfaValueType.String, true);
                result_ds.AddColumn("WorkflowStep.Caption", AlfaValueType.String, true);
                result_ds.AddColumn("WorkflowStep.Start", AlfaValueType.String, true);
                result_ds.AddColumn("WorkflowStep.End", AlfaValueType.String, true);
                result_ds.AddColumn("WorkflowStep.State", AlfaValueType.String, true);
                result_ds.AddColumn("WorkflowStep.Artifact", AlfaValueType.String, true);

                result_ds.AddColumn("Artifact.ID", AlfaValueType.String, true);
                result_ds.AddColumn("Artifact.Name", AlfaValueType.String, true);

                result_ds.AddColumn("Workflow.NewArtifact", AlfaValueType.Boolean, true);

                result_ds.Info = new AlfaDataSetInfo();
                result_ds.TreeInfoType = DSTreeInfoType.RowId;
                // Matches the three levels built below: group, workflow, step.
                result_ds.Info.TreeLevel = 3;
                // Row numbers are shown only when the view is not embedded in a content area.
                result_ds.Info.ShowRowNumbers = (anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded);
                // Column info is created for nine of the sixteen columns. The Workflow.Artifact,
                // Workflow.NewArtifact and most WorkflowStep.* columns get none here.
                result_ds.Info.CreateColInfo(SolTr.Translate("Workflow"), result_ds.GetColIndex("Workflow.Caption"), 100);
                result_ds.Info.CreateColInfo(SolTr.Translate("Workflow ID"), result_ds.GetColIndex("Workflow.ID"));
                result_ds.Info.CreateColInfo(SolTr.Translate("Current Workflow Step"), result_ds.GetColIndex("WorkflowStep.Caption"));
                result_ds.Info.CreateColInfo(SolTr.Translate("Workflow Step ID"), result_ds.GetColIndex("WorkflowStep.ID"));
                result_ds.Info.CreateColInfo(SolTr.Translate("Object ID"), result_ds.GetColIndex("Artifact.ID"));
                result_ds.Info.CreateColInfo(SolTr.Translate("Object Name"), result_ds.GetColIndex("Artifact.Name"));
                result_ds.Info.CreateColInfo(SolTr.Translate("Start Date"), result_ds.GetColIndex("Workflow.Start"));
                result_ds.Info.CreateColInfo(SolTr.Translate("End Date"), result_ds.GetColIndex("Workflow.End"));
                result_ds.Info.CreateColInfo(SolTr.Translate("Workflow State"), result_ds.GetColIndex("Workflow.State"));

                // Shared style for both group rows, the workflow group and the start-new group.
                AlfaDataSetRowInfo root_row_info = DSStyle.GetObjectGroupInfo(result_ds);

                AlfaSql wsql = new AlfaSql("Workflow", "", "");
                // Runs without the user-chosen filters, so its rows give the total count and the
                // set of workflows to exclude.
                wsql.Where = "(OR Owner CONTAINS " + userRef.ToSqlString() + " Initiator CONTAINS " + userRef.ToSqlString() + ")";
                AlfaDataSet workflowsWhereUser = Cntx.GetDataSet(wsql);

                AlfaRefArray wids = wids = workflowsWhereUser.GetRowsReferences();
                AlfaRefArray templatesIds = workflowsWhereUser.GetRowsReferences();

                // Workflows whose reference is missing from this dictionary are dropped by the
                // loop below.
                Dictionary<AlfaReference, AlfaWorkflow> workflows = AlfaWorkflow.ReadWorkflows(Cntx, wids);

                Dictionary<AlfaReference, AlfaReference> templateReferences = new Dictionary<AlfaReference, AlfaReference>();
                // Maps each workflow to its runtime template and collects those template
                // references, so all templates are read in one batch.
                foreach (KeyValuePair<AlfaReference, AlfaWorkflow> kv in workflows)
                {
                    AlfaReference wfId = kv.Key;
                    AlfaReference templateReference = kv.Value.GetRuntimeTemplateRef();
                    templateReferences[wfId] = templateReference;
                    templatesIds.Add(templateReference);
                }
                Dictionary<AlfaReference, AlfaWorkflowTemplate> peg = AlfaWorkflow.ReadWorkflowTemplates(Cntx, templatesIds);

                // Filter users workflows for only installed modules
                AlfaRefArray forRemove = new AlfaRefArray();
                // Applies four checks in order: the workflow was read, its template reference is
                // known, the template was read, and the template matches the solution's
                // workspaces. A failure on any check removes the row and records the workflow in
                // forRemove.
                for (int i = workflowsWhereUser.Count - 1; i >= 0; i--)
                {
                    AlfaReference wId = workflowsWhereUser.Rows[i].Reference;
                    AlfaWorkflow wfsi;
                    if (!workflows.TryGetValue(wId, out wfsi))
                    {
                        workflowsWhereUser.Rows.RemoveAt(i);
                        forRemove.Add(wId);
                        continue;
                    }
                    AlfaReference tRef;
                    if (!templateReferences.TryGetValue(wId, out tRef))
                    {
                        workflowsWhereUser.Rows.RemoveAt(i);
                        forRemove.Add(wId);
                        continue;
                    }
                    AlfaWorkflowTemplate awt;
                    if (!peg.TryGetValue(tRef, out awt))
                    {
                        workflowsWhereUser.Rows.RemoveAt(i);
                        forRemove.Add(wId);
                        continue;
                    }
                    if (!Cntx.ModelSource.Solution.IsMatchWorkspaces(awt))
                    {
                        workflowsWhereUser.Rows.RemoveAt(i);
                        forRemove.Add(wId);
                        continue;
                    }
                }

                // Total after the module checks but before the user filters; it is shown in
                // parentheses on the group caption.
                int count = workflowsWhereUser.Count;

                // Matches the 300-row cap set on the filtered query below.
                if (count > 300)
                {
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.CaptionBarString = " " + string.Format(SolTr.Translate("The first {0} results are displayed."), 300);
                }

                wsql = new AlfaSql("Workflow", "ID,Name,Caption,Start,End,State,Artifact", "Name,Start,End,State");
                // Empty filters add only spaces. With no filters chosen, the clause is just the
                // owner-or-initiator OR inside the AND.
                wsql.Where = "(AND (OR Owner CONTAINS " + userRef.ToSqlString() + " Initiator CONTAINS " + userRef.ToSqlString() + ")" + filter_states + " " + filter_templs + " " + filter_workflows + " )";
                wsql.MaxRecCount = 300;

                AlfaDataSet workflowsX = Cntx.GetDataSet(wsql);
                // The filtered query does not repeat the template and workspace checks, so the
                // rows they rejected are removed here by reference.
                for (int i = workflowsX.Count - 1; i >= 0; i--)
                {
                    AlfaReference rid = workflowsX.Rows[i].Reference;
                    if (forRemove.Contains(rid))
                    {
                        workflowsX.Rows.RemoveAt(i);
                    }
                }

                int count_to_show = workflowsX.Count;
                AlfaDataSetRow new_row = result_ds.AddEmptyRow();
                new_row.RowInfo = root_row_info;
                // Caption shows shown(total). For example, 12 filtered rows out of 40 give
                // "Workflows 12(40)", with the word translated.
                new_row.Values[result_ds.GetColIndex("Workflow.Caption")].Set(SolTr.Translate("Workflows") + " " + count_to_show.ToString() + "(" + count.ToString() + ")");

                AlfaRefArray wids2 = workflowsX.GetRowsReferences();
                // With no workflows left, steps and objects are not queried and the group row
                // keeps a count of 0.
                if (wids2.Count > 0)
                {
                    wsql = new AlfaSql("WorkflowStep", "ID,Workflow,Buttons,Caption,Name,Artifact,StartStep,SignOnUsers,SignOffUsers,Start,End,State,Locker", "Name,Start,End,State");
                    // CONTAINSOR matches steps that belong to any listed workflow, restricted to
                    // the open step states named in the OR.
                    wsql.Where = "(AND Workflow CONTAINSOR " + wids2.ToSqlString() + " " +
                        "(OR " +
                        "State = '" + AlfaWorkflowStep.States.Pending.ToString() + "' " +
                        "State = '" + AlfaWorkflowStep.States.Pending.ToString() + "' " +
                        "State = '" + AlfaWorkflowStep.States.Exiting.ToString() + "' " +
                        "State = '" + AlfaWorkflowStep.States.Exiting.ToString() + "' " +
                        "State = '" + AlfaWorkflowStep.States.Started.ToString() + "' " +
                        "State = '" + AlfaWorkflowStep.States.Withdrawn.ToString() + "' " +
                        "State = '" + AlfaWorkflowStep.States.Error.ToString() + "'" +
                        "))";
                    AlfaDataSet steps = Cntx.GetDataSet(wsql);
                    // Collects the objects of both the workflows and their steps and removes
                    // duplicates, so each object is loaded at most once.
                    AlfaRefArray artifactsIds = workflowsX.GetColumnRefArray(workflowsX.GetColIndex("Artifact"));
                    AlfaRefArray artifactsIds2 = steps.GetColumnRefArray(steps.GetColIndex("Artifact"));
                    artifactsIds.AddRange(artifactsIds2);
                    artifactsIds.RemoveDuplications();

                    AlfaRefArray aIdsWithIDAndName = new AlfaRefArray();
                    AlfaRefArray aIdsWithID = new AlfaRefArray();
                    AlfaRefArray aIdsWithName = new AlfaRefArray();
                    AlfaStrArray aClassesWithID = new AlfaStrArray();
                    AlfaStrArray aClassesWithName = new AlfaStrArray();
                    AlfaStrArray aClasses = new AlfaStrArray();

                    // Sorts objects by whether their class has an ID property, a Name property,
                    // both or neither. Class metadata is read once per class name; later objects
                    // of the same class reuse the result.
                    for (int n = artifactsIds.Count - 1; n >= 0; n--)
                    {
                        AlfaClass aClass = Cntx.FindClassById(artifactsIds[n].ClassId);
                        // An object whose class is unknown is not loaded, so its rows get no ID or
                        // Name.
                        if (aClass == null)
                        {
                            continue;
                        }
                        bool hasName = false, hasID = false;
                        if (!aClasses.Contains(aClass.Name)) // prevents multiple lockups of metamodel
                        {
                            aClasses.Add(aClass.Name);
                            AlfaStrArray propNames = aClass.GetGlobalPropertiesNames();
                            hasID = propNames.Contains("ID");
                            hasName = propNames.Contains("Name");
                            if (!hasName)
                            {
                                // aClassesWithName collects classes that lack Name, and
                                // aClassesWithID collects those that lack ID; the cached branch
                                // below inverts them back.
                                aClassesWithName.Add(aClass.Name);
                            }
                            if (!hasID)
                            {
                                aClassesWithID.Add(aClass.Name);
                            }
                        }
                        else
                        {
                            hasName = !aClassesWithName.Contains(aClass.Name);
                            hasID = !aClassesWithID.Contains(aClass.Name);
                        }
                        // Objects with neither property fall through all three branches and are
                        // never queried.
                        if (hasID && hasName)
                        {
                            aIdsWithIDAndName.Add(artifactsIds[n]);
                        }
                        else if (hasID)
                        {
                            aIdsWithID.Add(artifactsIds[n]);
                        }
                        else if (hasName)
                        {
                            aIdsWithName.Add(artifactsIds[n]);
                        }
                    }
                    // One query per group, each asking only for the columns that group's class
                    // has.
                    AlfaDataSet artifdsIDAndName = CommonUtil.GetDataSetEx(Cntx, aIdsWithIDAndName, "ID,Name", "Name");
                    AlfaDataSet artifdsID = CommonUtil.GetDataSetEx(Cntx, aIdsWithID, "ID", "");
                    AlfaDataSet artifdsName = CommonUtil.GetDataSetEx(Cntx, aIdsWithName, "Name", "Name");

                    for (int i = 0; i < workflowsX.Count; i++)
                    {
                        // The workflow state decides the Withdraw categories set inside the step
                        // loop.
                        string state = workflowsX.GetString(i, "State", false);

                        AlfaDataSetRow id_row = new_row.CreateSubRow();
                        id_row.Reference = workflowsX[i].Reference;
                        id_row.Values[result_ds.GetColIndex("Workflow.ID")].Set(workflowsX.GetString(i, "ID"));
                        id_row.Values[result_ds.GetColIndex("Workflow.Caption")].Set(workflowsX.GetString(i, "Caption"));
                        id_row.Values[result_ds.GetColIndex("Workflow.Start")].Set(workflowsX.GetDate(i, "Start"));
                        id_row.Values[result_ds.GetColIndex("Workflow.End")].Set(workflowsX.GetDate(i, "End"));
                        id_row.Values[result_ds.GetColIndex("Workflow.State")].Set(workflowsX.GetString(i, "State"));

                        AlfaReference art_ref = workflowsX.GetReference(i, "Artifact");
                        // Looks up the object in the both-properties set, then the Name-only set,
                        // then the ID-only set. An object lands in at most one set, so at most one
                        // lookup hits.
                        AlfaDataSetRow art_row2 = artifdsIDAndName.Rows.FindRowByReference(art_ref);
                        if (art_row2 != null)
                        {
                            id_row.Values[result_ds.GetColIndex("Artifact.ID")].Set(art_row2.GetString(artifdsIDAndName.GetColIndex("ID"), true));
                            id_row.Values[result_ds.GetColIndex("Artifact.Name")].Set(art_row2.GetString(artifdsIDAndName.GetColIndex("Name"), true));
                        }
                        else
                        {
                            art_row2 = artifdsName.Rows.FindRowByReference(art_ref);
                            if (art_row2 != null)
                            {
                                id_row.Values[result_ds.GetColIndex("Artifact.Name")].Set(art_row2.GetString(artifdsName.GetColIndex("Name"), true));
                            }
                            else
                            {
                                art_row2 = artifdsID.Rows.FindRowByReference(art_ref);
                                if (art_row2 != null)
                                {
                                    id_row.Values[result_ds.GetColIndex("Artifact.ID")].Set(art_row2.GetString(artifdsID.GetColIndex("ID"), true));
                                }
                            }
                        }

                        // Steps are attached by their Workflow value; a workflow with no open
                        // steps gets no step rows.
                        AlfaDataSetRowArray step_rows = steps.FindRowsByValue("Workflow", workflowsX[i].Reference);
                        for (int j = 0; j < step_rows.Count; j++)
                        {
                            AlfaReference iid = step_rows[j].Reference;
                            string aState = step_rows[j].GetString(steps.GetColIndex("State"), false);
                            AlfaDataSetRow tid_row = id_row.CreateSubRow();
                            tid_row.Reference = iid;
                            tid_row.Values[result_ds.GetColIndex("WorkflowStep.ID")].Set(step_rows[j].GetString(steps.GetColIndex("ID"), true));
                            tid_row.Values[result_ds.GetColIndex("WorkflowStep.Caption")].Set(step_rows[j].GetString(steps.GetColIndex("Caption"), true));
                            // Step dates and state go into the Workflow.* columns, so workflow and
                            // step rows share the same visible date and state columns.
                            tid_row.Values[result_ds.GetColIndex("Workflow.Start")].Set(step_rows[j].GetDate(steps.GetColIndex("Start")));
                            tid_row.Values[result_ds.GetColIndex("Workflow.End")].Set(step_rows[j].GetDate(steps.GetColIndex("End")));
                            tid_row.Values[result_ds.GetColIndex("Workflow.State")].Set(step_rows[j].GetString(steps.GetColIndex("State"), true));

                            AlfaStrArray cats = new AlfaStrArray();
                            AlfaRefArray sOn = step_rows[j].GetRefArray(steps.GetColIndex("SignOnUsers"));
                            AlfaRefArray sOff = step_rows[j].GetRefArray(steps.GetColIndex("SignOffUsers"));
                            // True only when the user has signed on to the step and has not yet
                            // signed off.
                            bool isStepInitForUser = sOn.Contains(userRef) && !sOff.Contains(userRef);

                            // Sets the workflow row's category once per step row, so a workflow
                            // without step rows gets none here. A Running workflow ends with
                            // "Withdraw" plus "WithdrawWorkflows", while Error or Withdrawn gives
                            // only "Withdraw".
                            if (state.Equals(AlfaWorkflow.States.Running.ToString())
                                || state.Equals(AlfaWorkflow.States.Error.ToString())
                                || state.Equals(AlfaWorkflow.States.Withdrawn.ToString()))
                            {
                                id_row.Category = "Withdraw";
                            }
                            if (state.Equals(AlfaWorkflow.States.Running.ToString()))
                            {
                                id_row.AddCategory("WithdrawWorkflows");
                            }

                            AlfaReference iLockerIid = step_rows[j].GetReference(steps.GetColIndex("Locker"));
                            // A non-empty Locker means the step is locked; when userRef holds the
                            // lock, the step row gets "OwnDirtyLock".
                            if (!iLockerIid.IsEmpty)
                            {
                                workflowsWhereUser[i].RowInfo = DSStyle.RedInfo;
                                TextAttributes ta = Cntx.ModelSource.GuiScheme.AppFont;
                                Font font = workflowsWhereUser.GetFont(ta.Name, ta.Size, FontStyle.Strikeout);
                                workflowsWhereUser[i].RowInfo.Font = font;
                                if (userRef.Equals(iLockerIid))
                                {
                                    cats.Add("OwnDirtyLock");
                                }
                            }

                            // Perform and Confirm are offered only on a pending step that is
                            // unlocked or locked by userRef and that the user has signed on to
                            // without signing off. Each is offered only when its flag is set in
                            // the step's Buttons value.
                            if (aState.Equals(AlfaWorkflowStep.States.Pending.ToString()))
                            {
                                if (iLockerIid.IsEmpty || iLockerIid.Equals(userRef))
                                {
                                    AlfaWorkflowStepTemplate.Buttons buttons = (AlfaWorkflowStepTemplate.Buttons)step_rows[j].GetInt(steps.GetColIndex("Buttons"));
                                    if (isStepInitForUser)
                                    {
                                        if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_PERFORM))
                                        {
                                            cats.Add("Perform");
                                        }
                                        if (buttons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_CONFIRM))
                                        {
                                            cats.Add("Confirm");
                                        }
                                    }
                                }
                            }

                            // The step row gets "Withdraw" under the same workflow states that
                            // gave its parent that category.
                            if (state.Equals(AlfaWorkflow.States.Running.ToString())
                                || state.Equals(AlfaWorkflow.States.Error.ToString())
                                || state.Equals(AlfaWorkflow.States.Withdrawn.ToString()))
                            {
                                cats.Add("Withdraw");
                            }
                            // Joins the collected categories, for example
                            // "OwnDirtyLock,Perform,Withdraw". The result is empty when no
                            // condition held.
                            tid_row.Category = cats.ToCommaString();

                            // The step's own object is resolved with the same three-set lookup
                            // used for the workflow row.
                            art_ref = step_rows[j].GetReference(steps.GetColIndex("Artifact"));
                            art_row2 = artifdsIDAndName.Rows.FindRowByReference(art_ref);
                            if (art_row2 != null)
                            {
                                tid_row.Values[result_ds.GetColIndex("Artifact.ID")].Set(art_row2.GetString(artifdsIDAndName.GetColIndex("ID"), true));
                                tid_row.Values[result_ds.GetColIndex("Artifact.Name")].Set(art_row2.GetString(artifdsIDAndName.GetColIndex("Name"), true));
                            }
                            else
                            {
                                art_row2 = artifdsName.Rows.FindRowByReference(art_ref);
                                if (art_row2 != null)
                                {
                                    tid_row.Values[result_ds.GetColIndex("Artifact.Name")].Set(art_row2.GetString(artifdsName.GetColIndex("Name"), true));
                                }
                                else
                                {
                                    art_row2 = artifdsID.Rows.FindRowByReference(art_ref);
                                    if (art_row2 != null)
                                    {
                                        tid_row.Values[result_ds.GetColIndex("Artifact.ID")].Set(art_row2.GetString(artifdsID.GetColIndex("ID"), true));
                                    }
                                }
                            }
                        }
                    }
                }

                // The start-new group lists templates of the logged-in user, not of userRef, even
                // when a Person is the base reference.
                if (!bAdminMode)
                {
                    new_row = result_ds.AddEmptyRow();
                    new_row.RowInfo = root_row_info;

                    AlfaWorkflowTemplateArray templates = AlfaWorkflowManager.GetUserWorkflowTemplates(Cntx.ModelSource, Cntx.GetCurrentUser(), MMUseCaseManager.UseCases.Unspecified);
                    count_to_show = 0;
                    count = 0;

                    for (int i = 0; i < templates.Count; i++)
                    {
                        AlfaWorkflowTemplate wfTemplate = templates[i];
                        // Templates that do not match the solution's workspaces are skipped before
                        // counting, so they appear in neither number.
                        if (!Cntx.ModelSource.Solution.IsMatchWorkspaces(wfTemplate))
                        {
                            continue;
                        }

                        // The total counts every start option before the selection filter, and a
                        // template allowing both kinds adds 2. Three such templates with one
                        // selected give "Start New Workflow 2(6)".
                        if (wfTemplate.CanStartForNewObject)
                        {
                            count++;
                        }
                        if (wfTemplate.CanStartForExistingObject)
                        {
                            count++;
                        }

                        // Here an empty selTempls means every matching template is listed.
                        if (selTempls.Count > 0 && !selTempls.Contains(wfTemplate.Reference))
                        {
                            continue;
                        }

                        string aS = wfTemplate.Caption;
                        Tr.TranslateMM(aS);
                        if (wfTemplate.CanStartForNewObject)
                        {
                            count_to_show++;
                            AlfaDataSetRow tid_row = new_row.CreateSubRow();
                            tid_row.Reference = wfTemplate.Reference;
                            // Both option rows carry the template reference; they are told apart
                            // by the Tag's AlfaWorkflowInfo, built with true for a new object and
                            // false for an existing one.
                            AlfaWorkflowInfo info = new AlfaWorkflowInfo(wfTemplate, true);
                            info.System = true;
                            tid_row.Tag = info;
                            string wfCaptionForNew = Tr.TranslateMM(wfTemplate.CaptionForNewObject);
                            tid_row.Values[result_ds.GetColIndex("Workflow.Caption")].Set(wfCaptionForNew);
                        }
                        if (wfTemplate.CanStartForExistingObject)
                        {
                            count_to_show++;
                            AlfaDataSetRow tid_row = new_row.CreateSubRow();
                            tid_row.Reference = wfTemplate.Reference;
                            AlfaWorkflowInfo info = new AlfaWorkflowInfo(wfTemplate, false);
                            info.System = true;
                            tid_row.Tag = info;
                            string wfCaptionForExisting = Tr.TranslateMM(wfTemplate.CaptionForExistingObject);
                            tid_row.Values[result_ds.GetColIndex("Workflow.Caption")].Set(wfCaptionForExisting);
                        }
                    }
                    new_row.Values[result_ds.GetColIndex("Workflow.Caption")].Set(SolTr.Translate("Start New Workflow") + " " + count_to_show.ToString() + "(" + count.ToString() + ")");
                }

                // Caption is the column that draws the tree; every level is then expanded.
                result_ds.SetTreeColumns("Workflow.Caption");
                result_ds.ExpandAllRows();

                anObject.DataSet = result_ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not skip the entry after a removed one.
        /// </summary>
        private void FilterNewReferences(AlfaPresentationObject anObject)
        {
            for (int i = anObject.NewReferences.Count - 1; i >= 0; i--)
            {
                AlfaReference aR = anObject.NewReferences[i];
                if (!Cntx.IsA(aR, "WorkflowTemplate") && !Cntx.IsA(aR, "Workflow"))
                {
                    anObject.NewReferences.RemoveAt(i);
                }
            }
        }

        #endregion OnGetData

        #region OnGetSelector

        /// <summary>
        /// Adds a stereotype restriction to the selector when the first selected row carries a
        /// workflow template in its Tag.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A presentation object that is not an AlfaPresentationDataSet makes this cast
                // throw; the catch below records it.
                AlfaPresentationDataSet apds = (AlfaPresentationDataSet)anObject;
                AlfaIntArray a_ = apds.DataSet.SelectedIndexes;
                // With nothing selected, the selector is left unchanged.
                if (a_.Count == 0)
                {
                    return;
                }

                AlfaDataSetRow row = apds.DataSet[a_[0]];
                if (!(row.Tag is AlfaWorkflowTemplate))
                {
                    return;
                }

                string st_class = ((AlfaWorkflowTemplate)row.Tag).StartBaseClass;
                string st_stereotype = "";
                // Splits StartBaseClass into the class name and, through the ref argument, its
                // stereotype. An empty stereotype adds no restriction.
                st_class = AlfaClass.ParseClassName(st_class, ref st_stereotype);
                if (st_stereotype != "")
                {
                    // The stereotype's single quotes are doubled so that it stays inside the SQL
                    // literal.
                    anInfo.SelectorInfo.AddClassSql(st_class, "Stereotype = '" + (st_stereotype ?? "").Replace("'", "''") + "'");
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        #endregion OnGetSelector

        #region OnExecuteAction

        /// <summary>
        /// Handles only "WithdrawWorkflows" itself; every other action name goes to the base
        /// handler.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "WithdrawWorkflows")
                {
                    // Checks the presentation object's selection, then takes the references from
                    // the dataset's own selection.
                    if (anObject.GetSelection().Count == 0)
                    {
                        return;
                    }

                    AlfaRefArray refs = ((AlfaPresentationDataSet)anObject).DataSet.GetSelection();
                    int count = 0;
                    for (int i = 0; i < refs.Count; i++)
                    {
                        // References for which ReadWorkflow returns null are skipped and not
                        // counted.
                        AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, refs[i]);
                        if (wf != null)
                        {
                            wf.WithdrawWorkflow();
                            count++;
                        }
                    }
                    // Reports how many were withdrawn. For example, 3 selected rows of which 2
                    // read as workflows give 2.
                    anInfo.Message = string.Format(SolTr.Translate("{0} workflow(s) have been withdrawn."), count);
                    anInfo.NextOperation = ButtonOperation.Message;
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                // Errors from reading or withdrawing are stored on the presentation object, and
                // the message is then not set.
                anObject.ErrorState.Set(e);
            }
        }

        #endregion OnExecuteAction
    }

    #endregion WF_UserWorkflows
}

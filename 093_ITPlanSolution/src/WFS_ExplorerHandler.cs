/*
 * Builds the workflow-activities explorer tree in one pass when the root node expands. For each
 * step state, and optionally each workflow caption, it queries the steps assigned to the current
 * user and to the persons the user stands in for, then adds one group node per state or caption
 * with a leaf per step. GetWorkflowActivitiesDS runs those queries, filters the rows, adds
 * artifact names, state and sortable due-date columns, and sorts them. CreateTreeGroup turns each
 * dataset into nodes with icons chosen by state and due date. Settings held in fields are reloaded
 * from user settings before any query runs, and a second entry point finds a node by a step
 * reference, loading children on demand.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;

namespace ITPlanSolution
{
    /// <summary>
    /// Two entry points are registered for the explorer: OnGetSubNodes builds the tree and picks
    /// the selection, and OnNavigateToNodeByPath locates a step node.
    /// </summary>
    [AlfaClass("ExplorerHandler")]
    public class WFS_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Starts as ByRemainDays but is overwritten from user settings on each GetExplorerSubNodes
        /// call when settings exist; both the root caption suffix and the row sort in
        /// GetWorkflowActivitiesDS read it.
        /// </summary>
        WFS_Explorer_SortModes _sortMode = WFS_Explorer_SortModes.ByRemainDays;
        /// <summary>
        /// These three labels are translated once when the type is initialised and are passed
        /// through SolTr.Translate again when the root caption is built.
        /// </summary>
        public static string ByStepName = SolTr.Translate("By Workflow Activity Caption");
        public static string ByRemainDays = SolTr.Translate("By Days Remaining for Workflow Activity");
        public static string ByObject = SolTr.Translate("By Object Targeted by Workflow Activity");
        /// <summary>
        /// When true, each state node gets one child group per workflow caption instead of holding
        /// the steps directly, which adds one level to the tree; GetCurrentRootNode_State and
        /// CreateTreeGroup depend on that depth.
        /// </summary>
        bool _groupByWFTCaption = false;
        bool _moveToNextOpenActivity = false;
        /// <summary>
        /// Keeps the root node's first text, so each rebuild appends the sort-mode suffix to the
        /// original text instead of stacking suffixes, e.g. "Activities" stays "Activities (By
        /// ...)" after any number of rebuilds.
        /// </summary>
        string caption = "";
        /// <summary>
        /// A temporary instance created once and reused as the reference of the "Start New
        /// Workflow" node; the selection check compares against its class id.
        /// </summary>
        AlfaReference tmpRef_CntxWFSExplorerNewWF;
        /// <summary>
        /// Starts at -1; the queries add the history-day filter only when the value is above zero,
        /// so -1 or 0 means no extra limit.
        /// </summary>
        int maxActiveWorkflowHistoryDays = -1;
        public WFS_ExplorerHandler()
        {
        }

        /// <summary>
        /// Builds the whole tree at level 0 and leaves deeper levels alone, because every group
        /// node is marked IsBuild and every leaf cannot have children. Any exception is stored in
        /// the explorer's ErrorState rather than thrown.
        /// </summary>
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                Cntx.ModelSource.Solution.TrackExplorerSelection("WFS_Explorer", "");

                // The root needs a reference, so an empty one is replaced by a temporary CntxDummy
                // instance.
                if (AlfaReference.IsNullOrEmpty(anExplorer.RootNode.Reference))
                {
                    anExplorer.RootNode.Reference = Cntx.CreateTmpInstance("CntxDummy").Reference;
                }



                if (AlfaReference.IsNullOrEmpty(tmpRef_CntxWFSExplorerNewWF))
                {
                    tmpRef_CntxWFSExplorerNewWF = Cntx.CreateTmpInstance("CntxWFSExplorerNewWF").Reference;
                }

                // Settings are read before any query or node is created because CreateTreeGroup
                // and GetWorkflowActivitiesDS read these fields; without a user or settings the
                // previous field values stay in effect.
                if (Cntx.ModelSource.User != null && Cntx.ModelSource.User.UserSettings != null)
                {
                    _groupByWFTCaption = Cntx.ModelSource.User.UserSettings.WFS_Explorer_GroupByWFTCaption;
                    _moveToNextOpenActivity = Cntx.ModelSource.User.UserSettings.WFS_MoveToNextOpenActivity;
                    _sortMode = Cntx.ModelSource.User.UserSettings.WFS_Explorer_SortMode;
                }

                AlfaExplorer exp = anExplorer as AlfaExplorer;
                if (aNode.Level == 0)
                {
                    // Only the first call captures the caption; later calls reuse it so the suffix
                    // below replaces rather than accumulates.
                    if (caption == "")
                        caption = aNode.Text;
                    switch (_sortMode)
                    {
                        case WFS_Explorer_SortModes.ByStepName:
                            aNode.Text = caption + " (" + SolTr.Translate(ByStepName) + ")";
                            break;
                        case WFS_Explorer_SortModes.ByRemainDays:
                            aNode.Text = caption + " (" + SolTr.Translate(ByRemainDays) + ")";
                            break;
                        case WFS_Explorer_SortModes.ByObject:
                            aNode.Text = caption + " (" + SolTr.Translate(ByObject) + ")";
                            break;
                    }

                    // The proxied persons plus the current user form the list that
                    // GetWorkflowActivitiesDS queries once per person; the proxy array is also
                    // passed along so the queries can restrict proxied persons to their
                    // sub-categories.
                    AlfaReference userRef = Cntx.GetCurrentUser().Reference;
                    AlfaPersonProxyArray userProxies = Cntx.RightsManager.Proxies.Get(AlfaPersonProxy.Categories.General, "", true);

                    AlfaRefArray wfPersons = userProxies.GetAllPersons();
                    wfPersons.Adjoin(userRef);

                    // A single empty caption means one pass per state with no caption filter,
                    // because GetWorkflowActivitiesDS skips the Workflow.Caption condition when
                    // the caption is empty.
                    String[] Captions = new String[1] { "" };
                    if (_groupByWFTCaption)
                    {
                        // When grouping, the captions come from all workflows, sorted, and each
                        // caption gets its own query per state; if no workflow exists the single
                        // empty caption stays.
                        AlfaDataSet dsCaption = GetWorkflowActivitiesCaption(userRef, userProxies, wfPersons);
                        if (dsCaption != null)
                        {
                            dsCaption.SortByColumn("Caption");
                            Captions = new String[dsCaption.Count];
                            for (int i = 0; i < dsCaption.Count; i++)
                            {
                                Captions[i] = dsCaption.GetString(i, "Caption");
                            }
                        }
                    }

                    // The two arrays are parallel: index i gives the state to query and its group
                    // label; index 0 must stay Pending because the open-activity handling below
                    // tests states[0].
                    AlfaWorkflowStep.States[] states = new AlfaWorkflowStep.States[6] { AlfaWorkflowStep.States.Pending, AlfaWorkflowStep.States.Confirmed, AlfaWorkflowStep.States.Canceled, AlfaWorkflowStep.States.Withdrawn, AlfaWorkflowStep.States.Refused, AlfaWorkflowStep.States.Expired };
                    String[] statesName = new String[6] { SolTr.Translate("Open Activities"), SolTr.Translate("Finished Activities"), SolTr.Translate("Cancelled Activities"), SolTr.Translate("Withdrawn Activities"), SolTr.Translate("Refused Activities"), SolTr.Translate("Expired Activities") };

                    // Also the fallback selection target: openActivitiesInitNode starts as this
                    // node and is replaced only when an open activity exists, so it stays null if
                    // the user can neither start workflows nor has open activities.
                    IAlfaExplNode mainGroupNode = null;
                    if (AlfaWorkflowManager.UserCanStartWorkflows(Cntx.ModelSource, Cntx.GetCurrentUser(), MMUseCaseManager.UseCases.Unspecified))
                    {
                        string txt = SolTr.Translate("Start New Workflow");
                        mainGroupNode = aNode.CreateNode(txt);
                        mainGroupNode.IsBuild = true;
                        mainGroupNode.CanHaveNodes = false;
                        mainGroupNode.Reference = tmpRef_CntxWFSExplorerNewWF;
                        mainGroupNode.Picture = "CreateWorkflow";
                    }

                    IAlfaExplNode openActivitiesInitNode;
                    openActivitiesInitNode = mainGroupNode;

                    AlfaDataSet dsWFA = null;

                    // The history limit is reloaded on every root build; if no options are
                    // returned, the value from an earlier call, or -1, remains.
                    SolutionOptions sOpt = SolutionOptionsManager.GetOptions(Cntx);

                    if (sOpt != null)
                        maxActiveWorkflowHistoryDays = sOpt.ActiveWorkflowHistory;

                    // Every per-state dataset is also appended to dsWFA, which later serves to
                    // check whether the selected node's reference is still among the listed steps.
                    for (int i = 0; i < states.Length; i++)
                    {
                        AlfaDataSet dsStateWFA = null;
                        AlfaExplNode state = null;
                        IAlfaExplNode stateActivities = null;
                        bool openInitNodeFound = false;
                        bool initParentFound = false;
                        // openInitNodeFound and initParentFound are declared per state, so each
                        // state starts fresh; stateActivities is created lazily only when some
                        // caption returns rows, so states without steps get no node.
                        for (int ca = 0; ca < Captions.Length; ca++)
                        {
                            if (ca == 0)
                                initParentFound = false;

                            dsStateWFA = GetWorkflowActivitiesDS(userRef, userProxies, wfPersons, states[i], Captions[ca]);
                            if (dsStateWFA != null)
                            {
                                // The first non-null dataset becomes dsWFA itself and later ones
                                // are appended to it.
                                if (dsWFA == null)
                                    dsWFA = dsStateWFA;
                                else
                                    dsWFA.AddDataSet(dsStateWFA);
                            }

                            // CreateTreeGroup returns null for a null or empty dataset, so state
                            // stays null and the handling below is skipped for that caption.
                            if (_groupByWFTCaption)
                            {
                                if (dsStateWFA != null)
                                {
                                    if (!initParentFound)
                                    {
                                        initParentFound = true;
                                        // The state parent node is created once per state,
                                        // before its first caption group.
                                        if (stateActivities == null)
                                        {
                                            stateActivities = aNode.CreateNode(statesName[i]);
                                            stateActivities.IsBuild = true;
                                        }
                                    }

                                    state = CreateTreeGroup(stateActivities, SolTr.Translate(Captions[ca]), dsStateWFA);
                                }
                            }
                            else
                                state = CreateTreeGroup(aNode, statesName[i], dsStateWFA);

                            // Only the Pending pass takes this branch. Its first non-empty group
                            // is expanded, receives the workflow-explorer root reference (on the
                            // state parent when grouped, which FindNodeByRef strips from paths),
                            // and its first step becomes the default selection.
                            if (states[0] == states[i])
                            {
                                if (state != null && !openInitNodeFound)
                                {
                                    openInitNodeFound = true;
                                    if (_groupByWFTCaption)
                                    {
                                        var n = (state.Parent as AlfaExplNode);
                                        n.IsExpanded = true;
                                        n.Reference = AlfaWorkflow.WF_EXPLORER_ROOT_REF;
                                    }
                                    else
                                    {
                                        state.Reference = AlfaWorkflow.WF_EXPLORER_ROOT_REF;
                                    }
                                    state.IsExpanded = true;
                                    // A non-null group always has at least one child, because
                                    // CreateTreeGroup creates one leaf per row of a non-empty
                                    // dataset.
                                    openActivitiesInitNode = state.Nodes[0] as AlfaExplNode;
                                }

                                // When grouped, every caption group under the open-activities node
                                // is expanded, not only the first.
                                if (_groupByWFTCaption && state != null)
                                {
                                    var n = (state.Parent as AlfaExplNode);
                                    for (int ix = 0; ix < n.Nodes.Count; ix++)
                                    {

                                        (n.Nodes[ix] as AlfaExplNode).IsExpanded = true;
                                    }
                                }
                            }
                            else if (state != null && !openInitNodeFound)
                            {
                                // Non-pending state groups get a reference of the form (0, 1 + i,
                                // 0), e.g. Finished Activities at i = 1 gets (0, 2, 0), giving
                                // each state node its own reference.
                                if (_groupByWFTCaption)
                                    (state.Parent as AlfaExplNode).Reference = new AlfaReference(0, 1 + i, 0);
                                else
                                    state.Reference = new AlfaReference(0, 1 + i, 0);
                            }
                        }
                    }




                    // Runs only when the user setting asks to move on. If the selected node sits
                    // under the Open Activities group but the first row of dsWFA matching its
                    // reference is stamped with a state other than Pending, the selection jumps to
                    // the first open activity; any exception here leaves the selection as is.
                    bool moveToFirstNotPendingWorkflow = false;
                    if (_moveToNextOpenActivity)
                    {
                        try
                        {
                            // The node returned is the selection's state group, found one or two
                            // levels up depending on caption grouping.
                            AlfaExplNode rootNode = GetCurrentRootNode_State(exp) as AlfaExplNode;
                            if (rootNode != null && rootNode.Text == statesName[0])
                            {
                                int i = dsWFA.Rows.IndexOf(exp.SelectedNode.Reference);
                                if (i > -1 && dsWFA.Columns.Contains("WFS_ParentNodeState") && dsWFA.GetString(i, "WFS_ParentNodeState") != states[0].ToString())
                                {
                                    exp.SelectedNode = openActivitiesInitNode as AlfaExplNode;
                                    exp.RestoreSelection = false;
                                    moveToFirstNotPendingWorkflow = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (!moveToFirstNotPendingWorkflow)
                    {
                        // Otherwise the selection is reset when nothing is selected, or when the
                        // selected reference is among no listed step rows and its class is not
                        // CntxWFSExplorerNewWF. That class covers the start node and, in grouped
                        // mode, the caption group nodes, so those selections are kept.
                        if (exp.SelectedNode == null || (dsWFA != null && dsWFA.Rows.IndexOf(exp.SelectedNode.Reference) == -1 && exp.SelectedNode.Reference.ClassId != Cntx.GetClassId("CntxWFSExplorerNewWF")))
                        {
                            exp.SelectedNode = openActivitiesInitNode as AlfaExplNode;
                            exp.RestoreSelection = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors go to the explorer's ErrorState with AppError.Error; the partly built
                // tree is left in place.
                anExplorer.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Returns the state group that holds the selected step: the grandparent when grouped by
        /// caption (step, caption group, state node), the parent otherwise. It returns null when
        /// nothing is selected, the selection is too shallow, or an exception occurs.
        /// </summary>
        private IAlfaExplNode GetCurrentRootNode_State(AlfaExplorer anExpl)
        {
            IAlfaExplNode rnode = null;
            try
            {
                if (anExpl.SelectedNode != null)
                {
                    if (this._groupByWFTCaption)
                    {
                        if (anExpl.SelectedNode.Parent != null && anExpl.SelectedNode.Parent.Parent != null)
                            rnode = anExpl.SelectedNode.Parent.Parent;
                    }
                    else if (anExpl.SelectedNode.Parent != null)
                        rnode = anExpl.SelectedNode.Parent;
                }
            }
            catch (Exception)
            {

            }
            return rnode;
        }

        /// <summary>
        /// Returns null for a null or empty dataset so callers create no empty groups; otherwise it
        /// adds one group node named aCategory with one leaf per row, keyed by the step reference.
        /// </summary>
        private AlfaExplNode CreateTreeGroup(IAlfaExplNode aParentNode, string aCategory, AlfaDataSet dsWF)
        {
            if (!AlfaDataSet.IsNullOrEmpty(dsWF))
            {
                var mainNodeGroup = aParentNode.CreateNode(aCategory);
                mainNodeGroup.IsBuild = true;
                for (int i = 0; i < dsWF.Count; i++)
                {
                    // In grouped mode each caption group gets a new temporary CntxWFSExplorerNewWF
                    // instance as its reference, set once on the first row.
                    if (_groupByWFTCaption && i == 0)
                    {
                        AlfaInstance tmpInst = Cntx.CreateTmpInstance("CntxWFSExplorerNewWF");
                        mainNodeGroup.Reference = tmpInst.Reference;
                    }
                    AlfaReference workflowRef = dsWF.GetReference(i, "WorkflowStep.Workflow");
                    AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, workflowRef);
                    // Each row loads its workflow to read the step's visualization info, so the
                    // cost grows with the number of rows.
                    var node = mainNodeGroup.CreateNode(dsWF[i].Reference);

                    node.Text = dsWF.GetString(i, "WorkflowStep.Caption");
                    WorkflowVisualizationInfo wfsInfo = wf.GetStepVisualization(dsWF[i].Reference);
                    // A step with no template, or one the view manager cannot find, opens the
                    // WorkflowStep web content; otherwise it opens the WFS_Performer graphic view.
                    if (string.IsNullOrEmpty(wfsInfo.StepTemplate) || Cntx.ModelSource.ViewManager.GetVisualizationItem(wfsInfo.StepTemplate) == null)
                    {
                        node.View = AlfaObjectDef.CreateViewLink(AlfaViewType.WebFile, Cntx.ModelSource.Solution.GetClassContentArea("WorkflowStep"));
                    }
                    else
                    {
                        node.View = AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, "WFS_Performer");
                    }

                    node.Comment = dsWF.GetString(i, "ArtifactName");

                    // The icon follows the step state string; any state not listed falls back to
                    // the plain activity icon.
                    string state = dsWF.GetString(i, "WorkflowStep.State", false);
                    if (state == "Pending")
                    {
                        // FormattedDate begins with yyyyMMdd, so its first eight characters hold
                        // the due day; undated steps carry the all-nines value set in
                        // GetWorkflowActivitiesDS.
                        string date = dsWF.GetString(i, "FormattedDate", false);
                        date = date.Substring(0, 8);
                        DateTime dtFirstDay = System.DateTime.Today;
                        DateTime dt = System.DateTime.Today;
                        dt = dt.AddDays(7);
                        string fd = dtFirstDay.ToString("yyyyMMdd");
                        string ld = dt.ToString("yyyyMMdd");
                        node.Picture2 = "WF_Activity";
                        // The "1" prefix is put on both sides, so the nine-digit numbers compare
                        // in the same order as the digits. A step due before today is past due;
                        // one due within the next six days gets the pending icon; one due exactly
                        // seven days ahead, later, or undated (199999999 exceeds both bounds)
                        // keeps WF_Activity.
                        if (int.Parse("1" + fd) > int.Parse("1" + date))
                            node.Picture2 = "WF_ActivityPastDue";
                        else if (int.Parse("1" + ld) > int.Parse("1" + date))
                            node.Picture2 = "WF_ActivityPending";
                    }
                    else if (state == "Confirmed")
                        node.Picture2 = "WF_ActivityCompleted";
                    else if (state == "Expired")
                        node.Picture2 = "WF_ActivityExpired";
                    else if (state == "Canceled")
                        node.Picture2 = "WF_ActivityCancelled";
                    else if (state == "Refused")
                        node.Picture2 = "WF_ActivityRefused";
                    else if (state == "Withdrawn")
                        node.Picture2 = "WF_ActivityWithdrawn";
                    else
                        node.Picture2 = "WF_Activity";


                    node.CanHaveNodes = false;
                }

                return mainNodeGroup as AlfaExplNode;
            }
            return null;
        }


        /// <summary>
        /// Runs one query per person in wfPersons for the given state and optional caption, removes
        /// rows by workspace, merges the results, and adds ArtifactName, WFS_ParentNodeState and
        /// FormattedDate columns before sorting by the current mode. It returns null when nothing
        /// remains.
        /// </summary>
        private AlfaDataSet GetWorkflowActivitiesDS(AlfaReference userRef, AlfaPersonProxyArray userProxies, AlfaRefArray wfPersons, AlfaWorkflowStep.States aState, string aCaption)
        {
            AlfaDataSet dsWFA = null;

            for (int u = 0; u < wfPersons.Count; u++)
            {
                // The current user's own query gets no workflow-name restriction; for a proxied
                // person the proxy's sub-categories limit the query to workflows with those names,
                // and an empty sub-category list means no limit.
                AlfaStrArray proxies = new AlfaStrArray();
                if (!wfPersons[u].Equals(userRef))
                {
                    proxies = userProxies.GetAllSubCategories(wfPersons[u]);
                }

                String whereWfSubCat = "";
                // Builds an OR group of Workflow.Name tests that is appended inside the AND group
                // at the end, e.g. two sub-categories give "(OR Workflow.Name = 'a' Workflow.Name
                // = 'b')".
                if (proxies.Count > 0)
                {
                    whereWfSubCat = "(OR ";
                    for (int pi = 0; pi < proxies.Count; pi++)
                    {
                        whereWfSubCat += " Workflow.Name = '" + EscapeAqlString(proxies[pi]) + "'";
                    }
                    whereWfSubCat += ")";
                }


                AlfaSql sql = null;
                // Each branch opens an "(AND ..." where clause whose conditions are separated by
                // spaces; the closing parenthesis is added after the switch together with the name
                // filter.
                switch (aState)
                {
                    // Open steps are those the person is signed on to but not signed off from, in
                    // a running workflow, with the step state Pending.
                    case AlfaWorkflowStep.States.Pending:
                        sql = new AlfaSql("WorkflowStep", "WorkflowStep.Name,WorkflowStep.Caption,WorkflowStep.DueDate,WorkflowStep.State,WorkflowStep.Artifact,WorkflowStep.Workflow", "WorkflowStep.DueDate");
                        sql.SetVersion5();
                        sql.Join = "InnerJoin Workflow ON Workflow.RefStr = WorkflowStep.Workflow";
                        sql.Where = "(AND WorkflowStep.SignOnUsers CONTAINS " + wfPersons[u].ToSqlString();
                        if (!string.IsNullOrEmpty(aCaption))
                        {
                            sql.Where = sql.Where + " Workflow.Caption = '" + EscapeAqlString(aCaption) + "' ";
                        }
                        sql.Where = sql.Where + " WorkflowStep.SignOffUsers NOT CONTAINS " + wfPersons[u].ToSqlString() + " Workflow.State LIKE 'Running'  WorkflowStep.State LIKE '" + aState.ToString() + "' ";

                        break;
                    // Finished steps need a sign-off by the person, an event whose actor is the
                    // person within the last month, and one of the listed event types.
                    case AlfaWorkflowStep.States.Confirmed:
                        sql = new AlfaSql("WorkflowStep", "WorkflowStep.Name,WorkflowStep.Caption,WorkflowStep.DueDate,WorkflowStep.State,WorkflowStep.Artifact,WorkflowStep.Workflow", "WorkflowStep.DueDate");
                        sql.SetVersion5();
                        sql.Join = "InnerJoin Workflow ON Workflow.RefStr = WorkflowStep.Workflow InnerJoin WorkflowEventTable ON WorkflowStep.RefStr = WorkflowEventTable.Step";
                        sql.Where = "(AND WorkflowStep.SignOnUsers CONTAINS " + wfPersons[u].ToSqlString();
                        if (!string.IsNullOrEmpty(aCaption))
                        {
                            sql.Where = sql.Where + " Workflow.Caption = '" + EscapeAqlString(aCaption) + "' ";
                        }
                        // With a history limit both time bounds apply, so the shorter window wins,
                        // e.g. 10 days restricts events to the last 10 days even though the month
                        // bound is wider.
                        if (maxActiveWorkflowHistoryDays > 0)
                        {
                            sql.Where = sql.Where + " WorkflowEventTable.TimeStamp >= " + AlfaSql.GetDateTimeSql(DateTime.Today.AddDays(-1 * maxActiveWorkflowHistoryDays), Cntx.ModelSource.DatabaseDriver);
                        }
                        sql.Where = sql.Where + " WorkflowStep.SignOffUsers CONTAINS " + wfPersons[u].ToSqlString() + " WorkflowEventTable.Actor CONTAINS " + wfPersons[u].ToSqlString() + " WorkflowEventTable.TimeStamp >= " + AlfaSql.GetDateTimeSql(DateTime.Today.AddMonths(-1), Cntx.ModelSource.DatabaseDriver) + " (OR WorkflowEventTable.Type LIKE '" + AlfaWorkflowEvent.Types.None + "' WorkflowEventTable.Type LIKE '" + AlfaWorkflowEvent.Types.StepCanceled + "' WorkflowEventTable.Type LIKE '" + AlfaWorkflowEvent.Types.StepDelegated + "' WorkflowEventTable.Type LIKE '" + AlfaWorkflowEvent.Types.WorkflowFinished + "' WorkflowEventTable.Type LIKE '" + AlfaWorkflowEvent.Types.StepRefused + "')";

                        break;
                    // Covers Canceled, Withdrawn, Refused and Expired. Events must lie within the
                    // last month, and Refused and Canceled also require the matching event type,
                    // while Withdrawn and Expired keep eType None and have no type filter.
                    default:
                        AlfaWorkflowEvent.Types eType = AlfaWorkflowEvent.Types.None;
                        if (aState == AlfaWorkflowStep.States.Refused)
                        {
                            eType = AlfaWorkflowEvent.Types.StepRefused;
                        }
                        else if (aState == AlfaWorkflowStep.States.Canceled)
                        {
                            eType = AlfaWorkflowEvent.Types.StepCanceled;
                        }
                        sql = new AlfaSql("WorkflowStep", "WorkflowStep.Name,WorkflowStep.Caption,WorkflowStep.DueDate,WorkflowStep.State,WorkflowStep.Artifact,WorkflowStep.Workflow", "WorkflowStep.DueDate");
                        sql.SetVersion5();
                        sql.Join = "InnerJoin WorkflowEventTable ON WorkflowStep.RefStr = WorkflowEventTable.Step";
                        // Workflow is joined only when a caption or workflow-name condition refers
                        // to its columns.
                        if (!string.IsNullOrEmpty(aCaption) || proxies.Count > 0)
                        {
                            sql.Join = sql.Join + " InnerJoin Workflow ON Workflow.RefStr = WorkflowStep.Workflow";
                        }
                        sql.Where = "(AND WorkflowStep.SignOnUsers CONTAINS " + wfPersons[u].ToSqlString();
                        if (!string.IsNullOrEmpty(aCaption))
                        {
                            sql.Where = sql.Where + " Workflow.Caption = '" + EscapeAqlString(aCaption) + "' ";
                        }
                        sql.Where = sql.Where + " WorkflowStep.State LIKE '" + aState.ToString() + "'  WorkflowEventTable.TimeStamp >= " + AlfaSql.GetDateTimeSql(DateTime.Today.AddMonths(-1), Cntx.ModelSource.DatabaseDriver);
                        // The history-day limit applies only to Refused and Expired here, on top
                        // of the one-month bound.
                        if ((aState == AlfaWorkflowStep.States.Refused || aState == AlfaWorkflowStep.States.Expired) && maxActiveWorkflowHistoryDays > 0)
                        {
                            sql.Where = sql.Where + " WorkflowEventTable.TimeStamp >= " + AlfaSql.GetDateTimeSql(DateTime.Today.AddDays(-1 * maxActiveWorkflowHistoryDays), Cntx.ModelSource.DatabaseDriver);
                        }
                        if (eType != AlfaWorkflowEvent.Types.None)
                        {
                            sql.Where = sql.Where + " WorkflowEventTable.Type LIKE '" + eType + "'";
                        }

                        break;
                }

                sql.Where = sql.Where + whereWfSubCat + ")";
                // Only the ByRemainDays mode requests ascending query order; the datasets are
                // sorted again after merging in any case.
                if (_sortMode == WFS_Explorer_SortModes.ByRemainDays)
                    sql.SortOrder = SqlSortOrder.Ascending;
                var ds = Cntx.GetDataSet(sql);


                // Iterates backwards so RemoveAt does not shift rows not yet visited; rows whose
                // workflow template fails IsMatchWorkspaces are dropped.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    AlfaReference workflowRef = ds.GetReference(i, "WorkflowStep.Workflow");
                    AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, workflowRef);
                    if (!Cntx.ModelSource.Solution.IsMatchWorkspaces(wf.Template, ""))
                    {
                        ds.Rows.RemoveAt(i);
                    }
                }



                if (dsWFA == null)
                    dsWFA = ds;
                else
                    dsWFA.AddDataSet(ds);
            }

            // A null or empty merged result returns null, which makes CreateTreeGroup skip the
            // group.
            if (AlfaDataSet.IsNullOrEmpty(dsWFA))
                return null;


            // Artifact references are grouped by class id so each class needs one extra query for
            // all of its artifacts.
            dsWFA.AddColumn("ArtifactName", AlfaValueType.String, false);

            IDictionaryEnumerator ien = dsWFA.GetColumnRefArray("WorkflowStep.Artifact").CreateHashByClassId().GetEnumerator();
            Hashtable values = new Hashtable();
            while (ien.MoveNext())
            {
                AlfaClass ac = Cntx.FindClassById((int)ien.Key);

                if (ac != null)
                {
                    AlfaClassSettings cs = Cntx.ModelSource.Solution.GetClassSettings(ac.Name, false);

                    // Properties default to Name and ID, are replaced by the class's
                    // ImageProperties, and both give way to FormatString when it splits into
                    // exactly two entries, a property list and a format.
                    AlfaStrArray props = new AlfaStrArray("Name,ID", ',');
                    string f = "";
                    if (cs != null && !string.IsNullOrEmpty(cs.ImageProperties))
                        props = new AlfaStrArray(cs.ImageProperties, ',');
                    if (cs != null && !string.IsNullOrEmpty(cs.FormatString))
                    {
                        var fs = new AlfaStrArray();
                        fs.Set(cs.FormatString);

                        if (fs.Count == 2)
                        {
                            props = new AlfaStrArray(fs[0], ',');
                            f = fs[1];
                        }
                    }


                    // Properties missing on the class are removed, and a class left with none gets
                    // no names, so its rows keep an empty ArtifactName.
                    for (int i = props.Count - 1; i >= 0; i--)
                    {
                        if (ac.GetProperty(props[i]) == null)
                        {
                            props.RemoveAt(i);
                        }
                    }
                    // The names built from the chosen properties are stored by artifact reference
                    // for the loop below.
                    if (props.Count != 0)
                    {
                        AlfaRefArray r = (AlfaRefArray)ien.Value;
                        AlfaSql sql2 = new AlfaSql(ac.Name, props.ToCommaString());
                        sql2.Where = "REFSTR IN " + r.ToString_AQL();

                        AlfaDataSet ds2 = Cntx.GetDataSet(sql2);
                        for (int i = 0; i < ds2.Count; i++)
                        {
                            var img = ds2.GetFormatImage(i, props, f);
                            if (!string.IsNullOrEmpty(img))
                                values[ds2[i].Reference] = img;
                        }
                    }
                }
            }


            // WFS_ParentNodeState records the queried state on every row; the
            // move-to-next-open-activity check compares it with Pending.
            dsWFA.AddColumn("WFS_ParentNodeState", AlfaValueType.String, false);
            dsWFA.AddColumn("FormattedDate", AlfaValueType.String, false);
            for (int i = 0; i < dsWFA.Count; i++)
            {
                dsWFA.PutValue(i, "WFS_ParentNodeState", aState.ToString());

                AlfaReference artifactRef = dsWFA.GetReference(i, "WorkflowStep.Artifact");
                string type = values[artifactRef] as string;
                if (!string.IsNullOrEmpty(type))
                {
                    dsWFA.PutValue(i, "ArtifactName", type);
                }
                // The 17-nines value stands for no usable due date; it is kept when formatting
                // fails or the date begins with 00010101, the date of DateTime's default value, so
                // such steps compare greater than any real formatted date.
                string dt = "99999999999999999";
                DateTime d1 = dsWFA.GetDate(i, "WorkflowStep.DueDate");
                try
                {
                    dt = d1.ToString("yyyyMMddHHmmsszzz");
                    if (dt.Substring(0, 8) == "00010101")
                    {
                        dt = "99999999999999999";
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
                    dt = "99999999999999999";
                }
                if (!string.IsNullOrEmpty(dt))
                {
                    dsWFA.PutValue(i, "FormattedDate", dt);
                }
            }

            // FormattedDate sorts chronologically as a string because it starts with year, month,
            // day, hour, minute and second in fixed width.
            switch (_sortMode)
            {
                case WFS_Explorer_SortModes.ByStepName:
                    dsWFA.SortByColumn("WorkflowStep.Caption");
                    break;
                case WFS_Explorer_SortModes.ByObject:
                    dsWFA.SortByColumn("ArtifactName");
                    break;
                case WFS_Explorer_SortModes.ByRemainDays:
                    dsWFA.SortByColumn("FormattedDate");
                    break;
                default:
                    dsWFA.Sort();
                    break;
            }

            return dsWFA;
        }


        /// <summary>
        /// Returns the distinct captions of all workflows in ascending order, or null when there
        /// are none; duplicates are removed again after the distinct query.
        /// </summary>
        private AlfaDataSet GetWorkflowActivitiesCaption(AlfaReference userRef, AlfaPersonProxyArray userProxies, AlfaRefArray wfPersons)
        {
            AlfaSql sql = null;

            sql = new AlfaSql("Workflow", "Caption", "");

            sql.Where = "";

            sql.Distinct = true;
            sql.SortOrder = SqlSortOrder.Ascending;
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            ds = ds.RemoveDuplications("Caption");

            if (AlfaDataSet.IsNullOrEmpty(ds))
                return null;

            return ds;
        }
        /// <summary>
        /// Wraps FindNodeByRef so that a failed lookup is reported through the explorer's
        /// ErrorState and null is returned instead of an exception.
        /// </summary>
        [AlfaMethod("ExplorerHandler", "OnNavigateToNodeByPath")]
        public AlfaExplNode OnNavigateToNodeByPath(IAlfaExplorer anExplorer, string aPath)
        {
            AlfaExplNode retNode = null;
            try
            {
                retNode = FindNodeByRef(anExplorer, aPath);
            }
            catch (Exception e)
            {
                anExplorer.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
            return retNode;
        }

        /// <summary>
        /// Strips the "ALFA_PATH:" prefix carrying the workflow-explorer root reference, leaving
        /// the step reference to search for; a found node has it and all its ancestors expanded.
        /// </summary>
        public AlfaExplNode FindNodeByRef(IAlfaExplorer anExplorer, string aPath)
        {

            string path = aPath.Replace("ALFA_PATH:" + AlfaWorkflow.WF_EXPLORER_ROOT_REF.ToString() + "|", "");
            AlfaExplNode retNode = NavigateToNodeByRefNode(anExplorer, path);
            if (retNode != null)
            {
                for (AlfaExplNode n = retNode; n != null; n = n.Parent as AlfaExplNode)
                {
                    n.IsExpanded = true;
                }
            }
            else
            {
                // When the step is not in the tree, its state is looked up only to word the error;
                // both outcomes log the message and throw AlfaSolutionException.
                string state = GetStepState(path);
                string message = string.Format(SolTr.Translate("The node has not been found in the Workflow Activities Explorer. The path is: {0}."), aPath);
                if (string.IsNullOrEmpty(state))
                {
                    LogHelper.WriteError(LogSubjects.Error, message);
                    throw new AlfaSolutionException(message);
                }
                else
                {
                    message = string.Format(SolTr.Translate("The workflow step state is '{0}'. The node has not been found in the Workflow Explorer."), state);
                    LogHelper.WriteError(LogSubjects.Error, message);
                    throw new AlfaSolutionException(message);
                }
            }
            return retNode;
        }

        /// <summary>
        /// Depth-first search that returns the first node, in pre-order, whose reference string
        /// equals aReference. A node without children has them loaded through the explorer first,
        /// so the search can expand unbuilt parts of the tree.
        /// </summary>
        private AlfaExplNode CheckNode(IAlfaExplorer anExplorer, AlfaExplNode aNode, string aReference)
        {
            if (((AlfaReference)aNode.Reference).ToString() == aReference)
            {
                return aNode;
            }
            else
            {
                if (!aNode.HasSubNodes)
                {
                    (anExplorer as AlfaExplorer).GetNodeChildren(aNode);
                }
                if (aNode.HasSubNodes)
                {
                    foreach (AlfaExplNode n in aNode.Nodes)
                    {
                        AlfaExplNode ni = CheckNode(anExplorer, n, aReference);
                        if (ni != null)
                        {
                            return ni;
                        }
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Loads the root's children when it has none yet, then searches each top-level node in
        /// order and returns the first match or null.
        /// </summary>
        private AlfaExplNode NavigateToNodeByRefNode(IAlfaExplorer anExplorer, string aReference)
        {
            AlfaExplNode root = anExplorer.RootNode as AlfaExplNode;
            AlfaExplNode retNode = null;
            if (!root.HasSubNodes)
            {
                ((AlfaExplorer)anExplorer).GetNodeChildren(root);
            }
            foreach (AlfaExplNode n in root.Nodes)
            {
                retNode = CheckNode(anExplorer, n, aReference);
                if (retNode != null)
                {
                    return retNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the State of the step whose Refstr matches, or null when no row is found.
        /// </summary>
        private string GetStepState(string aRef)
        {
            AlfaSql sql = new AlfaSql("WorkflowStep", "State", "");
            sql.Where = "Refstr = '" + EscapeAqlString(aRef) + "'";

            AlfaDataSet ds = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return null;
            return ds.GetString(0, "State", false);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted AQL literal; null is
        /// returned unchanged.
        /// </summary>
        private static string EscapeAqlString(string aValue)
        {
            return aValue == null ? aValue : aValue.Replace("'", "''");
        }
    }
}

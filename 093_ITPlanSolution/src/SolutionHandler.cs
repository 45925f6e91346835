/*
 * Counts a user's pending work (open assignments, pending workflow steps, collaborations or unread
 * collaboration posts, and today's meetings) and turns the counts into links on a personal info
 * topic, into PersonalInfoControlData entries for a view, or into static-text control definitions
 * for a presentation object. InitPersonalInfo fills a topic for the user in general, while
 * GetPersonalInfoStrings and GetPersonalInfoControls narrow the same checks to the object a view
 * shows and add wizard access validation messages. The collaboration and meeting helpers come in
 * two sets: one writes links to a topic, the other fills a PersonalInfoControlData or, when passed
 * null, returns an AlfaControlDef. TeamsCollaborationsActive picks between the Teams and the
 * classic collaboration queries. GetSolutionQueries separately gathers query XML stored on
 * indicator type computation rules and color rules into a folder tree of QueryInfo entries.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;

namespace ITPlanSolution
{
    /// <summary>
    /// This class is responsible for handling solutions and personal info.
    /// </summary>
    public class SolutionHandler : AlfaExecutable
    {
        #region Public API Methods

        /// <summary>
        /// Initializes the personal information topic for a user.
        /// </summary>
        /// <param name="userRef">User reference containing the person reference whose links are to be updated.</param>
        /// <param name="aTopic">The personal information topic to be updated.</param>
        public virtual void InitPersonalInfo(AlfaReference userRef, GPPersonalInfoTopic aTopic)
        {
            // Expert users get no links. The return comes before ClearLinks, so an expert's topic
            // keeps whatever links it already held instead of being emptied.
            if (Cntx.ModelSource.User.IsExpert)
            {
                return;
            }

            var app = (AlfaPresentationApp)Cntx.ModelSource.PresentationApp;
            GPPersonalInfoTopic newTopic = aTopic;

            // Links are cleared before any query runs, so each call rebuilds the topic from
            // scratch. If a later step throws, the topic holds only the links added before the
            // failure.
            newTopic.ClearLinks();
            // The outer catch only writes a debug line, so a failure in the assignment or workflow
            // checks ends the method quietly with a partly filled topic. The Teams steps have
            // their own catches so they can fail without skipping later checks.
            try
            {
                // Check open Assignments
                LogHelper.WriteDebug(LogSubjects.General, "InitPersonalInfo... Check Assignments");
                AlfaSql alfaSql = null;
                AlfaDataSet ds = null;
                // Proxies are read once here and reused for the workflow check below, which uses a
                // different proxy category.
                AlfaPersonProxyArray proxies = Cntx.RightsManager.Proxies;
                // Persons in the General proxy category are the people whose assignments the user
                // may see. The user's own reference is adjoined next so that the AssignedTo IN
                // list also covers the user.
                AlfaRefArray persons = proxies.Get(AlfaPersonProxy.Categories.General).GetAllPersons();
                persons.Adjoin(userRef);

                AlfaReleaseStatusManager statusMgr = new AlfaReleaseStatusManager();
                statusMgr.Init(Cntx.ModelSource);
                // The release status definition supplies the closed and approved status names.
                // When no definition exists for Assignment, cnt stays 0, ds stays null and no
                // assignment link is added.
                var statusDef = statusMgr.GetReleaseStatusDef("Assignment");

                int cnt = 0;
                if (statusDef != null)
                {
                    alfaSql = new AlfaSql("Assignment");
                    // The Where is in prefix form: (AND a b c d) requires all four conditions.
                    // Status must be set, differ from both the closed and the approved status, and
                    // AssignedTo must be one of the persons. Single quotes inside a status name
                    // are doubled, so a status Won't do is written as 'Won''t do'.
                    alfaSql.Where = "(AND Status IS NOT NULL Status NOT LIKE '" + statusDef.ClosedStatus.Replace("'", "''") + "' Status NOT LIKE '" + statusDef.ApprovedStatus.Replace("'", "''") + "' AssignedTo IN " + persons.ToString_AQL() + ")";
                    ds = Cntx.GetDataSet(alfaSql);
                    cnt = ds.Count;
                }
                // cnt can only be positive after the query ran, so ds is set whenever this branch
                // reads ds.Count below.
                if (cnt > 0)
                {
                    GPPersonalInfoLink link = newTopic.AddLink();
                    link.LinkType = GPPersonalInfoLink.PersLinkTyp.Assignment;
                    link.AppLinkType = GPAppLinkType.BusinessFunction;
                    // A non-empty custom string on the topic replaces the default caption. An
                    // empty string falls back to the translated default text.
                    if (newTopic.CustomStringAssignments != "")
                    {
                        link.Text = Tr.TranslateGP(newTopic.CustomStringAssignments, Cntx.ModelSource.MMCulture);
                    }
                    else
                    {
                        link.Text = SolTr.Translate("Open Assignments");
                    }
                    // The assignment link opens the Home_Start business function, and its value is
                    // the number of matching assignment rows.
                    link.BusinessFunction = "Home_Start";
                    link.Value = ds.Count.ToString();
                }

                // add MS Teams Meetings
                bool isTeamsCollaborationActive = TeamsCollaborationsActive();
                if (isTeamsCollaborationActive)
                {
                    // This try keeps a failing meeting query from reaching the outer catch, which
                    // would skip the workflow and collaboration checks that follow.
                    try
                    {
                        LogHelper.WriteDebug(LogSubjects.General, "InitPersonalInfo... Check MS Teams Meetings - CreateMSTeamsMeetingsLink");
                        CreateMSTeamsMeetingsLink(newTopic);
                    }
                    catch(Exception exc)
                    {
                        LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
                    }
                }

                // Check open Workflows
                LogHelper.WriteDebug(LogSubjects.General, "Check Workflows");
                // The Workflows proxy category can hold different persons from the General
                // category used for assignments, so the person list is rebuilt here.
                AlfaPersonProxyArray workflowProxies = proxies.Get(AlfaPersonProxy.Categories.Workflows);
                AlfaRefArray fullPersonList = workflowProxies.GetAllPersons();
                fullPersonList.Adjoin(userRef);
                // cnt is reset because it now accumulates the workflow step counts of every person
                // in the list.
                cnt = 0;
                // One query runs per person and the counts are summed. For the user plus two proxy
                // persons, three queries run, and a step that matches two of those persons is
                // counted once for each of them.
                for (int i = 0; i < fullPersonList.Count; i++)
                {
                    AlfaStrArray subCategories = new AlfaStrArray();
                    // Only proxy persons get subcategories. For the user's own reference the list
                    // stays empty, so no workflow name filter is applied to the user's steps.
                    if (!fullPersonList[i].Equals(userRef))
                    {
                        subCategories = workflowProxies.GetAllSubCategories(fullPersonList[i]); // also check the group rules
                    }

                    string subcat = "";
                    // With subcategories A and B, subcat becomes (OR  Workflow.Name = 'A'
                    // Workflow.Name = 'B'). With none, subcat stays empty and the person's steps
                    // in every running workflow are counted.
                    if (subCategories.Count > 0)
                    {
                        subcat = "(OR ";
                        for (int j = 0; j < subCategories.Count; j++)
                        {
                            // Quotes in workflow names are doubled the same way as in the status
                            // names above.
                            subcat = subcat + " Workflow.Name = '" + subCategories[j].Replace("'", "''") + "'";
                        }
                        subcat += ")";
                    }

                    alfaSql = new AlfaSql("WorkflowStep");
                    // The join to Workflow is needed because the workflow state and the
                    // subcategory names are columns of Workflow, not of WorkflowStep.
                    alfaSql.Join = "InnerJoin Workflow ON Workflow.RefStr = WorkflowStep.Workflow";
                    // A step counts when the person is among its sign-on users and not among its
                    // sign-off users, its workflow is running, the step itself is pending, and,
                    // for proxies, the workflow name matches a subcategory.
                    alfaSql.Where = "(AND WorkflowStep.SignOnUsers CONTAINS " + fullPersonList[i].ToSqlString() + " WorkflowStep.SignOffUsers NOT CONTAINS " + fullPersonList[i].ToSqlString() + " Workflow.State LIKE '" + AlfaWorkflow.States.Running + "' WorkflowStep.State LIKE '" + AlfaWorkflowStep.States.Pending + "' " + subcat + ")";
                    ds = Cntx.GetDataSet(alfaSql);
                    cnt += ds.Count;
                }
                if (cnt > 0)
                {
                    GPPersonalInfoLink link = newTopic.AddLink();
                    link.LinkType = GPPersonalInfoLink.PersLinkTyp.Workflow;
                    link.AppLinkType = GPAppLinkType.BusinessFunction;
                    if (newTopic.CustomStringWorkflows != "")
                    {
                        link.Text = Tr.TranslateGP(newTopic.CustomStringWorkflows, Cntx.ModelSource.MMCulture);
                    }
                    else
                    {
                        link.Text = SolTr.Translate("Open Workflow Activities");
                    }
                    // The business function is chosen in this order: the profile's own activities
                    // explorer if it is set, otherwise WFS_Explorer for workflow GUI version 2,
                    // otherwise WF_Activities.
                    WFGuiVersion wfGuiVer = Cntx.ModelSource.Solution.WFGuiVersion;
                    if (!string.IsNullOrEmpty(Cntx.ModelSource.User.CurrentProfile.WfActivitiesExplorer))
                    {
                        link.BusinessFunction = Cntx.ModelSource.User.CurrentProfile.WfActivitiesExplorer;
                    }
                    else
                    {
                        link.BusinessFunction = "WF_Activities";
                        if (wfGuiVer == WFGuiVersion.Version_2)
                        {
                            link.BusinessFunction = "WFS_Explorer";
                        }
                    }
                    // The link value is the summed count over all persons, not the count of the
                    // last query.
                    link.Value = cnt.ToString();
                }

                // add Teams Collaboration
                if (isTeamsCollaborationActive)
                {
                    try
                    {
                        LogHelper.WriteDebug(LogSubjects.General, "InitPersonalInfo... Check MS Teams Collaborations - CreateTeamsCollaborationsLink");
                        CreateTeamsCollaborationsLink(newTopic);
                    }
                    catch (Exception exc)
                    {
                        LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
                    }
                }
                else
                {
                    LogHelper.WriteDebug(LogSubjects.General, "InitPersonalInfo... Check Collaborations - CreateCollaborationsLink");
                    // The classic check has no try of its own, so its errors reach the outer
                    // catch. It is the last step, so no other check is skipped.
                    CreateCollaborationsLink(newTopic);
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, "InitPersonalInfo: " + exc.Message);
            }
        }

        /// <summary>
        /// Creates MS Teams Meetings link and adds it to the topic.
        /// </summary>
        /// <param name="topic">The topic to add the link to.</param>
        private void CreateMSTeamsMeetingsLink(GPPersonalInfoTopic topic)
        {
            int collaborationsCount = 0;

            // DateTime.Now keeps the time of day. The date form is used for timed meetings and the
            // date-time form for all-day meetings below.
            DateTime today = DateTime.Now;
            AlfaReference userRef = Cntx.ModelSource.User.Reference;

            // The first branch finds meetings the user attends. Attendee rows are joined to the
            // meeting by A_REF and to the person by matching the attendee email against the
            // person's email or Teams user id.
            string strSql = "SELECT T.REFSTR \r\n FROM TEAMSMEETING T, TEAMSMEETINGATTENDEES A, PERSON P \r\n WHERE A.A_REF = T.REFSTR \r\n";

            // Oracle drops the time part with TRUNC and other drivers with CONVERT(DATE, ...). The
            // start and end dates are therefore compared as whole days for meetings that are not
            // all-day.
            if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN TRUNC(T.STARTDATE)  AND TRUNC(T.ENDDATE) THEN 1 \r\n ";
            }
            else
            {                
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN CONVERT(DATE, T.STARTDATE) AND CONVERT(DATE,T.ENDDATE) THEN 1 \r\n ";
            }

            // The CASE gives 1 for a timed meeting whose date range covers today, 2 for an all-day
            // meeting whose start and end enclose the current date-time, and 0 otherwise. Only
            // rows with a value above 0 pass, so the two numbers merely mark which rule matched.
            strSql += "            WHEN T.ISALLDAY = 1 AND " + AlfaSql.GetDateTimeSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN T.STARTDATE AND T.ENDDATE THEN 2  \r\n" +
                        "             ELSE 0 END )> 0  \r\n ";

            strSql += " AND (P.EMAIL = A.EMAIL OR P.TEAMSUSERID = A.EMAIL) \r\n ";
            // Attendees who declined are left out, while a missing response still counts as
            // attending.
            strSql += " AND ( A.RESPONSESTATUS IS NULL OR RESPONSESTATUS != 'declined') \r\n ";
            // The PERSON row is pinned to the current user, so attendee rows of other people never
            // match.
            strSql += " AND P.REFSTR = '" + userRef.ToString() + "'  \r\n ";
            // The second branch finds meetings the user organizes, matching the organizer against
            // the person's email or Teams id. The WHERE 1 = 1 lets the following clauses all start
            // with AND.
            strSql += " UNION SELECT T.REFSTR \r\n FROM TEAMSMEETING T, PERSON P \r\n WHERE 1 = 1 \r\n";

            if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN TRUNC(T.STARTDATE)  AND TRUNC(T.ENDDATE) THEN 1 \r\n ";
            }
            else
            {                
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN CONVERT(DATE, T.STARTDATE) AND CONVERT(DATE,T.ENDDATE) THEN 1 \r\n ";
            }

            strSql += "            WHEN T.ISALLDAY = 1 AND " + AlfaSql.GetDateTimeSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN T.STARTDATE AND T.ENDDATE THEN 2  \r\n" +
                        "             ELSE 0 END )> 0  \r\n ";

            strSql += " AND ( P.EMAIL = T.ORGANIZER OR P.TEAMSUSERID = T.ORGANIZER ) \r\n ";
            strSql += " AND P.REFSTR = '" + userRef.ToString() + "'  \r\n ";

            // The statement is raw SQL run through the model source rather than an AlfaSql, which
            // is why the date handling depends on the database driver.
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);

            if (!(AlfaDataSet.IsNullOrEmpty(ds)))
            {
                // A meeting the user both attends and organizes comes back from both branches. The
                // reference list is deduplicated so that meeting is counted once.
                AlfaRefArray refList = ds.GetColumnRefArray("REFSTR");
                refList.RemoveDuplications();
                collaborationsCount = refList.Count;
            }

            if (collaborationsCount > 0)
            {
                GPPersonalInfoLink link = topic.AddLink();
                link.LinkType = GPPersonalInfoLink.PersLinkTyp.TeamsMeeting;
                // The meeting link opens a graphic view rather than a business function.
                link.AppLinkType = GPAppLinkType.GraphicView;
                link.GraphicView = "USER_MS_MyTeamsMeetings";
                if (topic.CustomStringMSTeamMeeting != "")
                {
                    link.Text = Tr.TranslateGP(topic.CustomStringMSTeamMeeting, Cntx.ModelSource.MMCulture);
                }
                else
                {
                    link.Text = SolTr.Translate("Today's MS Teams Meetings");
                }
                link.Value = collaborationsCount.ToString();
            }
        }

        /// <summary>
        /// Creates Teams Collaborations link and adds it to the topic.
        /// </summary>
        /// <param name="topic">The topic to add the link to.</param>
        private void CreateTeamsCollaborationsLink(GPPersonalInfoTopic topic)
        {
            int collaborationsCount = 0;

            AlfaReference userRef = Cntx.ModelSource.User.Reference;
            // There are three unioned branches, each limited to running collaborations: posts
            // where the user is related through Users, posts where the user is owner, and every
            // post of a collaboration in which the user has posted at least once. Each branch
            // drops posts that have a ReadByUsers relation to the user, so the result is the
            // user's unread posts.
            string strSql = "SELECT P.REFSTR FROM RELATIONS R, TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P \r\n" +
                                    " WHERE P.COLLABORATION = C.REFSTR AND R.FROMREF = C.REFSTR AND C.STATUS = N'Running' AND R.PROPERTY = N'Users' AND R.TOREF = '" + userRef.ToString() + "'" +
                                    "\r\n AND NOT EXISTS (SELECT 1 FROM RELATIONS R1 WHERE R1.PROPERTY = N'ReadByUsers' AND R1.FROMREF = P.REFSTR AND R1.TOREF = '" + userRef.ToString() + "') \r\n" +
                                    " UNION \r\n" +
                                    " SELECT P.REFSTR FROM TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P \r\n" +
                                    " WHERE P.COLLABORATION = C.REFSTR AND C.STATUS = N'Running' AND C.OWNER = '" + userRef.ToString() + "' \r\n" +
                                    " AND NOT EXISTS (SELECT 1 FROM RELATIONS R1 WHERE R1.PROPERTY = N'ReadByUsers' AND R1.FROMREF = P.REFSTR AND R1.TOREF = '" + userRef.ToString() + "') \r\n" +
                                    " UNION \r\n" +
                                    " SELECT P1.REFSTR FROM TEAMSCOLLABORATIONPOST P, TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P1  \r\n" +
                                    " WHERE P.COLLABORATION = P1.COLLABORATION AND P.COLLABORATION = C.REFSTR AND C.STATUS = N'Running' AND P.POSTUSER = '" + userRef.ToString() + "' " +
                                    "AND NOT EXISTS (SELECT 1 FROM RELATIONS R1 WHERE R1.PROPERTY = N'ReadByUsers' AND R1.FROMREF = P1.REFSTR AND R1.TOREF = '" + userRef.ToString() + "') \r\n";


            // The statement is raw SQL run through the model source; the user reference is
            // embedded as a quoted string in every branch.
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);
            if (!(AlfaDataSet.IsNullOrEmpty(ds)))
            {
                AlfaRefArray refList = ds.GetColumnRefArray("REFSTR");
                // A post reached through more than one branch is counted once, so the value is the
                // number of distinct unread posts.
                refList.RemoveDuplications();
                collaborationsCount = refList.Count;
            }

            if (collaborationsCount > 0)
            {
                GPPersonalInfoLink link = topic.AddLink();
                // Teams posts reuse the Collaboration link type but open the
                // USER_TeamsCollaborations graphic view instead of the classic explorer.
                link.LinkType = GPPersonalInfoLink.PersLinkTyp.Collaboration;
                link.AppLinkType = GPAppLinkType.GraphicView;
                link.GraphicView = "USER_TeamsCollaborations";
                if (topic.CustomStringCollaborations != "")
                {
                    link.Text = Tr.TranslateGP(topic.CustomStringCollaborations, Cntx.ModelSource.MMCulture);
                }
                else
                {
                    link.Text = SolTr.Translate("Unread MS Teams Collaboration Posts");
                }
                link.Value = collaborationsCount.ToString();
            }
        }

        /// <summary>
        /// Creates Collaborations link and adds it to the topic.
        /// </summary>
        /// <param name="topic">The topic to add the link to.</param>
        private void CreateCollaborationsLink(GPPersonalInfoTopic topic)
        {
            // The user comes from Cntx.GetCurrentUser() here, while the Teams variants read
            // Cntx.ModelSource.User.
            AlfaReference userRef = Cntx.GetCurrentUser().Reference;
            AlfaClass sysclass = Cntx.FindClassByName("Collaboration");
            // When no class named Collaboration exists, nothing is queried and no link is added.
            if (sysclass != null)
            {
                // The placeholders are filled in order: {0} is the class id, {1} the user
                // reference, {2} the class table. FROMREF LIKE '{0}-%' keeps only relations whose
                // source reference starts with the class id and a hyphen; for class id 42 the
                // pattern is '42-%'. The union adds collaborations the user owns, so the count
                // covers collaborations, not posts.
                string strSql = "SELECT DISTINCT R.FROMREF REFSTR FROM RELATIONS R INNER JOIN {2} C ON C.REFSTR = R.FROMREF AND C.STATUS = N'Running'\r\n" +
                    "WHERE R.FROMREF LIKE '{0}-%' AND R.PROPERTY = N'Users' AND R.TOREF = '{1}'\r\n" +
                    "UNION\r\n" +
                    "SELECT REFSTR FROM {2} C WHERE C.STATUS = N'Running' AND OWNER = '{1}'";
                strSql = string.Format(strSql, sysclass.Id, userRef, sysclass.DBTableName);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);
                // Unlike the Teams variant there is no separate count check; a non-empty result
                // always yields a link.
                if (!(AlfaDataSet.IsNullOrEmpty(ds)))
                {
                    AlfaRefArray refList = ds.GetColumnRefArray("REFSTR");
                    // A collaboration the user both belongs to and owns comes from both branches
                    // and is counted once after deduplication.
                    refList.RemoveDuplications();

                    GPPersonalInfoLink link = topic.AddLink();
                    link.LinkType = GPPersonalInfoLink.PersLinkTyp.Collaboration;
                    link.AppLinkType = GPAppLinkType.BusinessFunction;
                    link.BusinessFunction = "CLBR_Explorer";
                    if (topic.CustomStringCollaborations != "")
                    {
                        link.Text = Tr.TranslateGP(topic.CustomStringCollaborations, Cntx.ModelSource.MMCulture);
                    }
                    else
                    {
                        link.Text = SolTr.Translate("Open Collaborations");
                    }
                    link.Value = refList.Count.ToString();
                }
            }
        }

        /// <summary>
        /// Checks if Teams Collaborations are active.
        /// </summary>
        /// <returns>True if Teams Collaborations are active; otherwise, false.</returns>
        private bool TeamsCollaborationsActive()
        {
            // The configuration is read on each call. Both public entry points call this once and
            // reuse the result.
            AlfaMSTeamsConfiguration msConfig = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource);
            return msConfig.TeamsCollaborationEnabled;
        }

        /// <summary>
        /// Gets personal information strings for a view.
        /// </summary>
        /// <param name="aView">The view to get information for.</param>
        /// <param name="bAssigments">Flag indicating whether to include assignments.</param>
        /// <param name="bWorkflows">Flag indicating whether to include workflows.</param>
        /// <param name="bWizardValidations">Flag indicating whether to include wizard validations.</param>
        /// <param name="bCollaborations">Flag indicating whether to include collaborations.</param>
        /// <param name="bTeamsMeetings">Flag indicating whether to include teams meetings.</param>
        /// <param name="outputData">Output parameter containing the personal information control data.</param>
        public void GetPersonalInfoStrings(AlfaView aView, bool bAssigments, bool bWorkflows, bool bWizardValidations, bool bCollaborations, bool bTeamsMeetings, out PersonalInfoControlData outputData)
        {
            // outputData is assigned first so the out parameter has a value on every path,
            // including the early return. Entries for checks that are off or find nothing stay
            // unset.
            outputData = new PersonalInfoControlData();

            // Only object views have a base object to check against.
            if (aView == null || aView.ObjectView == null || aView.ViewType != AlfaViewType.ObjectView)
            {
                return;
            }

            AlfaReference userRef = Cntx.ModelSource.User.Reference;
            AlfaReference aRef = aView.BaseReference;
            // The assignment and workflow checks need both the user and the viewed object, but the
            // wizard and collaboration checks below run even when either reference is empty.
            if (!userRef.IsEmpty && !aRef.IsEmpty)
            {
                // Check open Assignments                                
                if (bAssigments)
                {
                    AlfaReleaseStatusManager statusMgr = new AlfaReleaseStatusManager();
                    statusMgr.Init(Cntx.ModelSource);
                    var statusDef = statusMgr.GetReleaseStatusDef("Assignment");
                    if (statusDef != null)
                    {
                        AlfaSql alfaSql = new AlfaSql("Assignment");
                        // Unlike InitPersonalInfo, only the closed status is excluded, so approved
                        // assignments still count. Assignments must be assigned to the user alone
                        // (no proxies) and belong to the viewed object.
                        alfaSql.Where = "(AND Status NOT LIKE '" + statusDef.ClosedStatus.Replace("'", "''") + "' AssignedTo Contains " + userRef.ToSqlString() +
                            " BelongsTo Contains " + aRef.ToSqlString() + ")";
                        AlfaDataSet ds = Cntx.GetDataSet(alfaSql);
                        if (!(AlfaDataSet.IsNullOrEmpty(ds)))
                        {
                            // The format string is translated first and the count inserted
                            // afterwards. With 3 rows the English text reads 3 Open Assignments.
                            string caption = string.Format(SolTr.Translate("{0} Open Assignments"), ds.Count);
                            string viewType = "GraphicView";
                            string viewName = "ObjectAssignments";

                            outputData.assignments = new PersonalInfoObjectData();
                            outputData.assignments.message = caption;
                            outputData.assignments.viewtype = viewType;
                            outputData.assignments.viewname = viewName;
                        }
                    }
                }

                // Check open Workflows
                if (bWorkflows)
                {
                    AlfaSql alfaSql = new AlfaSql("WorkflowStep");
                    alfaSql.Join = "InnerJoin Workflow ON Workflow.RefStr = WorkflowStep.Workflow";
                    // Steps are restricted to those whose Artifact holds the viewed object,
                    // besides the same running workflow and pending step conditions used in
                    // InitPersonalInfo.
                    alfaSql.Where = "(AND WorkflowStep.SignOnUsers CONTAINSOR " + userRef.ToSqlString() + " WorkflowStep.SignOffUsers NOT CONTAINSOR " + userRef.ToSqlString() +
                        " Workflow.State LIKE '" + AlfaWorkflow.States.Running + "' WorkflowStep.State LIKE '" + AlfaWorkflowStep.States.Pending + "' WorkflowStep.Artifact CONTAINS " + aRef.ToSqlString() + ")";
                    AlfaDataSet ds = Cntx.GetDataSet(alfaSql);
                    if (!(AlfaDataSet.IsNullOrEmpty(ds)))
                    {
                        string caption = string.Format(SolTr.Translate("{0} Open Workflow Activities"), ds.Count);
                        string viewType = "GraphicView";
                        string viewName = "ObjectAssociatedWorkflows";
                        // For workflow GUI version 2 the target is the WFS_Explorer business
                        // function instead of the ObjectAssociatedWorkflows graphic view.
                        if (Cntx.ModelSource.Solution.WFGuiVersion == WFGuiVersion.Version_2)
                        {
                            viewType = "BusinessFunction";
                            viewName = "WFS_Explorer";
                        }

                        outputData.workflows = new PersonalInfoObjectData();
                        outputData.workflows.message = caption;
                        outputData.workflows.viewtype = viewType;
                        outputData.workflows.viewname = viewName;
                    }
                }
            }

            if (bWizardValidations)
            {
                // check wizard by access validations
                PrideRen.EventMessageArray validations = ValidateObjectByAccess(aView.BaseReference);
                // The list is created whenever the flag is set, so callers get an empty list
                // rather than null when there are no messages.
                outputData.wizardvalidations = new List<PersonalInfoObjectData>();

                if (validations != null && validations.Count > 0)
                {
                    for (int i = 0; i < validations.Count; i++)
                    {
                        EventMessage mes = validations[i];

                        string pic = "";
                        // Stop maps to the Warning2 icon, Warning to Warning1 and Info to Info.
                        // Any other message type keeps an empty icon name.
                        switch (mes.MessageType)
                        {
                            case PrideRen.MessageType.Stop: pic = "Warning2"; break;
                            case PrideRen.MessageType.Warning: pic = "Warning1"; break;
                            case PrideRen.MessageType.Info: pic = "Info"; break;
                        }

                        PersonalInfoObjectData infoData = new PersonalInfoObjectData();
                        // Messages are translated here with Tr.TranslateMM, while
                        // GetPersonalInfoControls stores the raw message text.
                        infoData.message = Tr.TranslateMM(mes.Message);
                        infoData.icon = pic;
                        outputData.wizardvalidations.Add(infoData);
                    }
                }
            }

            // check parameters
            bool bHasCollabButton = false;
            bool bHasMeetingButton = false;

            // Collaboration and meeting entries are offered only when the ProfileToolBar control's
            // presentation object has a visible button with the matching name.
            AlfaPresentationObject presObject = null;
            if (aView.Controls != null)
            {
                AlfaControl alco = aView.Controls.Find("ProfileToolBar");
                if (alco != null)
                {
                    presObject = alco.PresentationObject;
                    if (presObject != null)
                    {
                        AlfaButton collabButton = presObject.FindButtonByName("OpenCollaboration");
                        bHasCollabButton = collabButton != null && collabButton.Visible;

                        AlfaButton meetingButton = presObject.FindButtonByName("OpenCalendarEvents");
                        bHasMeetingButton = meetingButton != null && meetingButton.Visible;
                    }
                }
            }

            // check Collaborations
            bool teamsCollaboration = TeamsCollaborationsActive();
            // Both the caller's flag and a visible collaboration button are required. Any query
            // error is logged and leaves the collaborations entry unset.
            if (bCollaborations && bHasCollabButton)
            {
                try
                {
                    if (teamsCollaboration)
                    {

                        // The Teams variant counts unread posts on collaborations about this
                        // object, and the classic variant counts open collaborations about it.
                        CreateTeamsCollaborationsLink(outputData, aRef);
                    }
                    else
                    {
                        CreateCollaborationsLink(outputData, aRef);
                    }
                }
                catch (Exception exc)
                {
                    LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
                }
            }

            // check MS Teams Meetings
            if (bTeamsMeetings && teamsCollaboration && bHasMeetingButton)
            {
                try
                {
                    CreateMSTeamsMeetingsLink(outputData, aRef);
                }
                catch (Exception exc)
                {
                    LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
                }
            }
        }

        /// <summary>
        /// Creates MS Teams Meetings link and adds it to the output data.
        /// </summary>
        /// <param name="outputData">The personal information control data to add the link to.</param>
        /// <param name="artifact">The artifact reference to use for the link.</param>
        /// <returns>The created AlfaControlDef if outputData is null; otherwise, null.</returns>
        private AlfaControlDef CreateMSTeamsMeetingsLink(PersonalInfoControlData outputData, AlfaReference artifact)
        {
            // An artifact whose class id is unknown to the model produces nothing, before any SQL
            // is built.
            if (Cntx.ModelSource.FindClassById(artifact.ClassId) == null)
            {
                return null;
            }

            DateTime today = DateTime.Now;
            AlfaReference userRef = Cntx.ModelSource.User.Reference;

            // The query matches the topic version above, but both branches are also limited to
            // meetings whose ARTIFACT is the given object.
            string strSql = "SELECT T.REFSTR \r\n FROM TEAMSMEETING T, TEAMSMEETINGATTENDEES A, PERSON P \r\n WHERE A.A_REF = T.REFSTR AND T.ARTIFACT = '" + artifact.ToString() + "' \r\n";

            if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN TRUNC(T.STARTDATE)  AND TRUNC(T.ENDDATE) THEN 1 \r\n ";
            }
            else
            {                
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN CONVERT(DATE, T.STARTDATE) AND CONVERT(DATE,T.ENDDATE) THEN 1 \r\n ";
            }

            strSql += "            WHEN T.ISALLDAY = 1 AND " + AlfaSql.GetDateTimeSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN T.STARTDATE AND T.ENDDATE THEN 2  \r\n" +
                        "             ELSE 0 END )> 0  \r\n ";

            strSql += " AND (P.EMAIL = A.EMAIL OR P.TEAMSUSERID = A.EMAIL) \r\n ";
            strSql += " AND ( A.RESPONSESTATUS IS NULL OR RESPONSESTATUS != 'declined') \r\n ";
            strSql += " AND P.REFSTR = '" + userRef.ToString() + "'  \r\n ";
            strSql += " UNION SELECT T.REFSTR \r\n FROM TEAMSMEETING T, PERSON P \r\n WHERE T.ARTIFACT = '" + artifact.ToString() + "'  \r\n";

            if (Cntx.ModelSource.DatabaseDriver == AlfaDbDriverType.Oracle)
            {
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN TRUNC(T.STARTDATE)  AND TRUNC(T.ENDDATE) THEN 1 \r\n ";
            }
            else
            {                
                strSql += " AND (CASE WHEN (T.ISALLDAY IS NULL OR T.ISALLDAY = 0) AND " + AlfaSql.GetDateSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN CONVERT(DATE, T.STARTDATE) AND CONVERT(DATE,T.ENDDATE) THEN 1 \r\n ";
            }

            strSql += "            WHEN T.ISALLDAY = 1 AND " + AlfaSql.GetDateTimeSql(today, Cntx.ModelSource.DatabaseDriver) + " BETWEEN T.STARTDATE AND T.ENDDATE THEN 2  \r\n" +
                        "             ELSE 0 END )> 0  \r\n ";

            strSql += " AND ( P.EMAIL = T.ORGANIZER OR P.TEAMSUSERID = T.ORGANIZER ) \r\n ";
            strSql += " AND P.REFSTR = '" + userRef.ToString() + "'  \r\n ";

            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);

            // The count here is the number of rows returned by the union, with no reference
            // deduplication step.
            if (!(AlfaDataSet.IsNullOrEmpty(ds)))
            {
                string caption = string.Format(SolTr.Translate("{0} Today's MS Teams Meetings"), ds.Count);
                // outputData selects the mode. When it is set, the meetings entry is filled and
                // null is returned; when it is null, a static text control definition is returned
                // for GetPersonalInfoControls.
                if (outputData != null)
                {
                    outputData.teamsmeetings = new PersonalInfoObjectData();
                    outputData.teamsmeetings.message = caption;
                    outputData.teamsmeetings.icon = "TeamsIntegration_CalendarEvent";
                }
                else
                {
                    return new AlfaControlDef()
                    {
                        Name = "linkMSTeamsMeetings",
                        Caption = caption,
                        Type = "StaticText",
                        Picture = "TeamsCollaborationPanel",
                        InsertBreakAfter = true
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Creates Teams Collaborations link and adds it to the output data.
        /// </summary>
        /// <param name="outputData">The personal information control data to add the link to.</param>
        /// <param name="artifact">The artifact reference to use for the link.</param>
        /// <returns>The created AlfaControlDef if outputData is null; otherwise, null.</returns>
        private AlfaControlDef CreateTeamsCollaborationsLink(PersonalInfoControlData outputData, AlfaReference artifact)
        {
            AlfaReference userRef = Cntx.ModelSource.User.Reference;
            // No query runs without a current user reference.
            if (AlfaReference.IsNullOrEmpty(userRef))
            {
                return null;
            }
            // An artifact whose class is unknown to the model yields null, as in the meetings
            // variant.
            if (Cntx.ModelSource.FindClassById(artifact.ClassId) == null)
            {
                return null;
            }
            // There are the same three unread-post branches as in the topic version, each also
            // limited to collaborations whose ARTIFACT is the given object.
            string strSql = "SELECT P.REFSTR FROM RELATIONS R, TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P \r\n" +
                    $" WHERE P.COLLABORATION = C.REFSTR AND R.FROMREF = C.REFSTR AND C.STATUS = N'Running' AND R.PROPERTY = N'Users' AND C.ARTIFACT = '{artifact.ToString()}' AND R.TOREF = '{userRef.ToString()}'" +
                    "\r\n AND NOT EXISTS (SELECT 1 FROM RELATIONS R1 WHERE R1.PROPERTY = N'ReadByUsers' AND R1.FROMREF = P.REFSTR AND R1.TOREF = '" + userRef.ToString() + "') \r\n" +
                    " UNION \r\n" +
        " SELECT P.REFSTR FROM TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P \r\n" +
                    $" WHERE P.COLLABORATION = C.REFSTR AND C.STATUS = N'Running' AND C.ARTIFACT = '{artifact.ToString()}' AND C.OWNER = '{userRef.ToString()}' \r\n" +
                    $" AND NOT EXISTS (SELECT 1 FROM RELATIONS R1 WHERE R1.PROPERTY = N'ReadByUsers' AND R1.FROMREF = P.REFSTR AND R1.TOREF = '{userRef.ToString()}') \r\n" +
                    " UNION \r\n" +
                    " SELECT P1.REFSTR FROM TEAMSCOLLABORATIONPOST P, TEAMSCOLLABORATION C, TEAMSCOLLABORATIONPOST P1  \r\n" +
                    $" WHERE P.COLLABORATION = P1.COLLABORATION AND P.COLLABORATION = C.REFSTR AND C.STATUS = N'Running' AND C.ARTIFACT = '{artifact.ToString()}' AND P.POSTUSER = '{userRef.ToString()}'" +
                    " AND NOT EXISTS (SELECT 1 FROM RELATIONS R1 WHERE R1.PROPERTY = N'ReadByUsers' AND R1.FROMREF = P1.REFSTR AND R1.TOREF = '" + userRef.ToString() + "') \r\n";

            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);
            if (!(AlfaDataSet.IsNullOrEmpty(ds)))
            {
                AlfaRefArray refList = ds.GetColumnRefArray("REFSTR");
                refList.RemoveDuplications();
                // The count is taken after deduplication, so a post reached through two branches
                // appears once in the caption.
                string caption = string.Format(SolTr.Translate("{0} Unread MS Teams Collaboration Posts"), refList.Count);
                // As in the meetings helper, a non-null outputData is filled and null returned,
                // while null outputData makes the method return a control definition named
                // linkCollaboration.
                if (outputData != null)
                {
                    outputData.collaborations = new PersonalInfoObjectData();
                    outputData.collaborations.message = caption;
                    outputData.collaborations.icon = "TeamsCollaborationPanel";
                }
            else
            {
                    return new AlfaControlDef()
                    {
                        Name = "linkCollaboration",
                        Caption = caption,
                        Type = "StaticText",
                        Picture = "TeamsCollaborationPanel",
                        InsertBreakAfter = true
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Creates Collaborations link and adds it to the output data.
        /// </summary>
        /// <param name="outputData">The personal information control data to add the link to.</param>
        /// <param name="artifact">The artifact reference to use for the link.</param>
        /// <returns>The created AlfaControlDef if outputData is null; otherwise, null.</returns>
        private AlfaControlDef CreateCollaborationsLink(PersonalInfoControlData outputData, AlfaReference artifact)
        {
            AlfaReference userRef = Cntx.GetCurrentUser().Reference;
            AlfaClass sysclass = Cntx.FindClassByName("Collaboration");
            if (sysclass != null)
            {
                // The artifact is concatenated into the template before string.Format fills {0} to
                // {2}, so only the class id, user reference and table name pass through Format.
                string strSql = "SELECT DISTINCT R.FROMREF REFSTR FROM RELATIONS R INNER JOIN {2} C ON C.REFSTR = R.FROMREF AND C.STATUS = N'Running'\r\n" +
                    "WHERE R.FROMREF LIKE '{0}-%' AND R.PROPERTY = N'Users' AND R.TOREF = '{1}' AND C.ARTIFACT ='" + artifact.ToString() + "' \r\n" +
                    "UNION\r\n" +
                    "SELECT REFSTR FROM {2} C WHERE C.STATUS = N'Running' AND OWNER = '{1}' AND C.ARTIFACT ='" + artifact.ToString() + "' ";
                strSql = string.Format(strSql, sysclass.Id, userRef, sysclass.DBTableName);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(strSql);
                // Any returned row produces an entry; the caption shows the number of distinct
                // collaborations.
                if (!(AlfaDataSet.IsNullOrEmpty(ds)))
                {
                    AlfaRefArray refList = ds.GetColumnRefArray("REFSTR");
                    refList.RemoveDuplications();

                    string caption = string.Format(SolTr.Translate("{0} Open Collaborations"), refList.Count);
                    // A non-null outputData gets the collaborations entry with the Collaboration
                    // icon; a null one makes the method return the control definition instead.
                    if (outputData != null)
                    {
                        outputData.collaborations = new PersonalInfoObjectData();
                        outputData.collaborations.message = caption;
                        outputData.collaborations.icon = "Collaboration";
                    }
                    else
                    {
                        return new AlfaControlDef()
                        {
                            Name = "linkCollaboration",
                            Caption = caption,
                            Type = "StaticText",
                            Picture = "Collaboration",
                            InsertBreakAfter = true
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets personal information controls for a presentation object.
        /// </summary>
        /// <param name="aPresObject">The presentation object to get controls for.</param>
        /// <param name="tmp">The collection the control definitions are added to.</param>
        public void GetPersonalInfoControls(AlfaPresentationObject aPresObject, AlfaControlDefArray tmp)
        {
            // Only object views get controls; other views leave the array untouched.
            var aView = aPresObject.View;
            if (aView == null || aView.ObjectView == null || aView.ViewType != AlfaViewType.ObjectView)
            {
                return;
            }

            // Assignment and workflow buttons are looked up on the object view's content root, not
            // on the presentation object.
            var aButton = aView.ObjectView.ContentRoot;
            // Expert users get no controls at all, including validations and collaboration links.
            if (Cntx.ModelSource.User.IsExpert)
            {
                return;
            }

            AlfaReference userRef = Cntx.ModelSource.User.Reference;
            AlfaReference aRef = aPresObject.BaseReference;
            // iTabIndex increases with each control added, so tab order follows insertion order.
            // For example, an assignment link gets 0, a workflow link 1 and the first validation
            // message 2.
            int iTabIndex = 0;
            if (aButton != null && !userRef.IsEmpty && !aRef.IsEmpty)
            {
                // Check open Assignments                                
                var assignBtn = aButton.FindButtonByName("ObjectAssignments");
                // The assignment link appears only if the object view shows a visible
                // ObjectAssignments button, so its link never points to a view the user cannot
                // reach.
                if (assignBtn != null && assignBtn.Visible)
                {
                    AlfaReleaseStatusManager statusMgr = new AlfaReleaseStatusManager();
                    statusMgr.Init(Cntx.ModelSource);
                    var statusDef = statusMgr.GetReleaseStatusDef("Assignment");
                    if (statusDef != null)
                    {
                        AlfaSql alfaSql = new AlfaSql("Assignment");
                        // Here only the closed status is excluded, and the assignment must be
                        // assigned to the user and belong to the viewed object.
                        alfaSql.Where = "(AND Status NOT LIKE '" + statusDef.ClosedStatus.Replace("'", "''") + "'" +
                            " AssignedTo Contains " + userRef.ToSqlString() + " BelongsTo Contains " + aRef.ToSqlString() + ")";
                        AlfaDataSet ds = Cntx.GetDataSet(alfaSql);
                        if (!(AlfaDataSet.IsNullOrEmpty(ds)))
                        {
                            string caption = string.Format(SolTr.Translate("{0} Open Assignments"), ds.Count);

                            AlfaControlDef linkAssigCtrlDef = new AlfaControlDef();
                            linkAssigCtrlDef.Name = "linkAssignment";
                            linkAssigCtrlDef.Caption = caption;
                            linkAssigCtrlDef.TabIndex = iTabIndex++;
                            linkAssigCtrlDef.Type = "StaticText";
                            linkAssigCtrlDef.SubType = "Anchor";
                            // The Source string has the form type:name, which tells the anchor
                            // what to open.
                            linkAssigCtrlDef.Source = "GraphicView:ObjectAssignments";
                            linkAssigCtrlDef.InsertBreakAfter = true;
                            tmp.Add(linkAssigCtrlDef);
                        }
                    }
                }
                // Check open Workflows
                assignBtn = aButton.FindButtonByName("ObjectAssociatedWorkflows");
                // The workflow link requires a visible ObjectAssociatedWorkflows button on the
                // content root.
                if (assignBtn != null && assignBtn.Visible)
                {
                    AlfaSql alfaSql = new AlfaSql("WorkflowStep");
                    alfaSql.Join = "InnerJoin Workflow ON Workflow.RefStr = WorkflowStep.Workflow";
                    alfaSql.Where = "(AND WorkflowStep.SignOnUsers CONTAINSOR " + userRef.ToSqlString() + " WorkflowStep.SignOffUsers NOT CONTAINSOR " + userRef.ToSqlString() +
                        " Workflow.State LIKE '" + AlfaWorkflow.States.Running + "' WorkflowStep.State LIKE '" + AlfaWorkflowStep.States.Pending + "' WorkflowStep.Artifact CONTAINS " + aRef.ToSqlString() + ")";
                    AlfaDataSet ds = Cntx.GetDataSet(alfaSql);
                    if (!(AlfaDataSet.IsNullOrEmpty(ds)))
                    {
                        string caption = string.Format(SolTr.Translate("{0} Open Workflow Activities"), ds.Count);

                        AlfaControlDef linkWFCtrlDef = new AlfaControlDef();
                        linkWFCtrlDef.Name = "linkWF";
                        linkWFCtrlDef.Caption = caption;
                        linkWFCtrlDef.TabIndex = iTabIndex++;
                        linkWFCtrlDef.Type = "StaticText";
                        linkWFCtrlDef.SubType = "Anchor";
                        linkWFCtrlDef.Source = "GraphicView:ObjectAssignments";
                        linkWFCtrlDef.InsertBreakAfter = true;
                        // The final Source depends on the workflow GUI version: the WFS_Explorer
                        // business function for version 2, otherwise the ObjectAssociatedWorkflows
                        // graphic view.
                        if (Cntx.ModelSource.Solution.WFGuiVersion == WFGuiVersion.Version_2)
                        {
                            linkWFCtrlDef.Source = "BusinessFunction:WFS_Explorer";
                        }
                        else
                        {
                            linkWFCtrlDef.Source = "GraphicView:ObjectAssociatedWorkflows";
                        }
                        tmp.Add(linkWFCtrlDef);
                    }
                }
            }

            // check wizard by access validations
            if (Cntx.ModelSource.Solution.ValidateObjectsByAccess == ValidateObjectsByAccess.Yes)
            {
                // The presentation object overload is used, which needs an enabled, visible
                // wizard-create or edit button before it validates.
                PrideRen.EventMessageArray validations = ValidateObjectByAccess(aPresObject);

                if (validations != null && validations.Count > 0)
                {
                    for (int i = 0; i < validations.Count; i++)
                    {
                        EventMessage mes = validations[i];

                        string pic = "";
                        switch (mes.MessageType)
                        {
                            case PrideRen.MessageType.Stop: pic = "Warning2"; break;
                            case PrideRen.MessageType.Warning: pic = "Warning1"; break;
                            case PrideRen.MessageType.Info: pic = "Info"; break;
                        }

                        AlfaControlDef linkWFCheckCtrlDef = new AlfaControlDef();
                        linkWFCheckCtrlDef.Name = "linkWizardCheck";
                        // The caption is the raw message text, and the icon follows the same Stop,
                        // Warning and Info mapping as the strings variant.
                        linkWFCheckCtrlDef.Caption = mes.Message;
                        linkWFCheckCtrlDef.TabIndex = iTabIndex++;
                        linkWFCheckCtrlDef.Type = "StaticText";
                        linkWFCheckCtrlDef.Picture = pic;
                        linkWFCheckCtrlDef.InsertBreakAfter = true;
                        tmp.Add(linkWFCheckCtrlDef);
                    }
                }
            }

            // check Collaborations
            bool teamsCollaboration = TeamsCollaborationsActive();
            // The try covers both Teams and classic link creation, so a failing query is logged
            // and the controls added so far remain in the array.
            try
            {
                bool bHasCollabButton = false;
                bool bHasMeetingButton = false;
                // Buttons are looked up on the presentation object itself, and only their presence
                // is checked, not their visibility.
                if (aPresObject.FindButtonByName("OpenCollaboration") != null)
                {
                    bHasCollabButton = true;
                }

                if (aPresObject.FindButtonByName("OpenCalendarEvents") != null)
                {
                    bHasMeetingButton = true;
                }

                if (teamsCollaboration)
                {
                    if (bHasCollabButton)
                    {
                        // Passing null outputData makes the helper return a control definition
                        // instead of filling data. A null result means nothing to show, and no tab
                        // index is used.
                        AlfaControlDef testUi = CreateTeamsCollaborationsLink(null, aRef);
                        if (testUi != null)
                        {
                            testUi.TabIndex = iTabIndex++;
                            tmp.Add(testUi);
                        }
                    }

                    // Add Teams link
                    if (bHasMeetingButton)
                    {
                        // The meeting link is added only when Teams collaboration is on and the
                        // presentation object has an OpenCalendarEvents button.
                        AlfaControlDef meetingLink = CreateMSTeamsMeetingsLink(null, aRef);
                        if (meetingLink != null)
                        {
                            meetingLink.TabIndex = iTabIndex++;
                            tmp.Add(meetingLink);
                        }
                    }
                }
                else
                {
                    // Without Teams collaboration there is no meeting link, only the classic
                    // collaboration link.
                    if (bHasCollabButton)
                    {
                        AlfaControlDef linkCollab = CreateCollaborationsLink(null, aRef);
                        if (linkCollab != null)
                        {
                            linkCollab.TabIndex = iTabIndex++;
                            tmp.Add(linkCollab);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
            }
        }

        #endregion Public API Methods

        #region Private Methods

        /// <summary>
        /// Validates an object by access using the object's presentation object.
        /// </summary>
        /// <param name="aPresObject">The presentation object to validate.</param>
        /// <returns>An EventMessageArray containing validation messages, or null if validation cannot be performed.</returns>
        private PrideRen.EventMessageArray ValidateObjectByAccess(AlfaPresentationObject aPresObject)
        {
            // Without a loadable instance there is nothing to validate, and null means no
            // messages.
            AlfaInstance anInstance = Cntx.GetInstance(aPresObject.BaseReference);
            if (anInstance == null)
                return null;

            AlfaButtonArray allChildren = new AlfaButtonArray();
            // The root button's end children are collected into a flat list that is searched in
            // order.
            aPresObject.RootButton.GetEndChildren(allChildren);
            AlfaButton hasWizButton = null;
            string wizardName = "";

            // The first button in list order whose operation is WizardCreate or Edit wins.
            // WizardCreate supplies the wizard name from its View; Edit leaves the name empty.
            // With the order Edit, WizardCreate, the Edit button is chosen and the loop stops.
            for (int i = 0; i < allChildren.Count; i++)
            {
                if (allChildren[i].Operation == ButtonOperation.WizardCreate)
                {
                    hasWizButton = allChildren[i];
                    wizardName = hasWizButton.View;
                    break;
                }
                else if (allChildren[i].Operation == ButtonOperation.Edit)
                {
                    hasWizButton = allChildren[i];
                    break;
                }
            }
            // Validation runs only when the chosen button is present, enabled and visible, so
            // objects the user cannot edit produce no messages.
            if (hasWizButton == null || !hasWizButton.Enabled || !hasWizButton.Visible)
            {
                return null;
            }

            string className = anInstance.ClassAndStereotypeName;
            // Without a wizard named on the button, the wizard assigned to the instance's class
            // and stereotype name is used.
            if (wizardName == "")
            {
                //check  if there's a wizard defined for this class
                wizardName = Cntx.ModelSource.Solution.GetClassWizard(className);
            }
            // With no wizard found either way, no validation runs.
            if (wizardName == "")
            {
                return null;
            }
            AlfaWizardDef aWizardDef = Cntx.ModelSource.ViewManager.GetWizardDef(wizardName);
            if (aWizardDef == null)
            {
                return null;
            }
            
            // A temporary wizard with fresh global variables is built from the definition only to
            // run the access validation; it is never shown.
            AlfaWizard aWizard = new AlfaWizard(Cntx.ModelSource, new AlfaGlobalVars("Wizard_Tmp"), "Wizard_1");
            aWizard.Init_Ex(aWizardDef);

            PrideRen.EventMessageArray validations = null;
            try
            {
                // Any exception from the validation is logged and yields null, so the panel
                // shows no messages.
                validations = aWizard.ValidateObjectByAccess(anInstance);
            }
            catch (Exception exc)
            {
                LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
            }
            return validations;
        }

        /// <summary>
        /// Validates an object by access using the object's reference.
        /// </summary>
        /// <param name="aRef">The reference of the object to validate.</param>
        /// <returns>An EventMessageArray containing validation messages, or null if validation cannot be performed.</returns>
        private PrideRen.EventMessageArray ValidateObjectByAccess(AlfaReference aRef)
        {
            // Unlike the presentation object overload, no button has to be present or enabled; any
            // loadable instance with a class wizard is validated.
            AlfaInstance anInstance = Cntx.GetInstance(aRef);
            if (anInstance == null)
            {
                return null;
            }

            string className = anInstance.ClassAndStereotypeName;
            // The wizard always comes from the class and stereotype name, since there is no button
            // to name one.
            string wizardName = Cntx.ModelSource.Solution.GetClassWizard(className);
            if (wizardName == "")
            {
                return null;
            }
            AlfaWizardDef aWizardDef = Cntx.ModelSource.ViewManager.GetWizardDef(wizardName);
            if (aWizardDef == null)
            {
                return null;
            }

            // The temporary wizard is set up the same way as in the other overload.
            AlfaWizard aWizard = new AlfaWizard(Cntx.ModelSource, new AlfaGlobalVars("Wizard_Tmp"), "Wizard_1");
            aWizard.Init_Ex(aWizardDef);

            PrideRen.EventMessageArray validations = null;
            // Exceptions from the validation are logged and yield null, so callers show no
            // messages.
            try
            {
                validations = aWizard.ValidateObjectByAccess(anInstance);
            }
            catch (Exception exc)
            {
                LogHelper.WriteError(LogSubjects.General, exc.Message, exc);
            }
            return validations;
        }

        #endregion

        #region Solution Queries

        /// <summary>
        /// Gets solution queries and populates the query info object array.
        /// </summary>
        /// <param name="anArray">The query info object array to populate.</param>
        public void GetSolutionQueries(QueryInfoObjectArray anArray)
        {
            // The indicator type folder is added first and the color rule folder second. Each
            // folder is added even when it has no children.
            FindAlfaSqlInIndicatorTypes(anArray);
            FindAlfaSqlInColorRules(anArray);
        }

        /// <summary>
        /// Finds AlfaSQL queries in indicator types and adds them to the query info object array.
        /// </summary>
        /// <param name="anArray">The query info object array to add results to.</param>
        private void FindAlfaSqlInIndicatorTypes(QueryInfoObjectArray anArray)
        {
            // The folder is the top node; evaluation/indicator type nodes are added under it, and
            // query entries under those.
            QueryInfoObject aFolder = new QueryInfoObject();
            aFolder.Name = "IndicatorTypes";
            aFolder.Caption = SolTr.Translate("Indicator Types");
            aFolder.State = QueryInfo.ErrorCodes.None;

            // The rows are expected grouped by evaluation type reference, indicator type reference
            // and rule name, because the grouping below only merges consecutive rows with the same
            // pair.
            AlfaSql alfaSql = new AlfaSql("IndicatorTypeComputationRule", "EvaluationType.Name,IndicatorType.Name,IndicatorTypeComputationRule.Name,IndicatorTypeComputationRule.Queries,EvaluationType.REFSTR,IndicatorType.REFSTR", "EvaluationType.REFSTR,IndicatorType.REFSTR,IndicatorTypeComputationRule.Name");
            alfaSql.Join = " InnerJoin IndicatorType ON IndicatorTypeComputationRule.BaseIndicatorType = IndicatorType.REFSTR\r\n InnerJoin EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
            // Rules without stored queries are left out in the database rather than in the loop.
            alfaSql.Where = "IndicatorTypeComputationRule.Queries IS NOT NULL";
            AlfaDataSet ds = Cntx.GetDataSet(alfaSql);
            string prevEvaluationType = "";
            string prevIndicatorType = "";
            QueryInfoObject anEvalInfo = null;
            for (int i = 0; i < ds.Count; i++)
            {
                string strQuery = ds.GetString(i, "IndicatorTypeComputationRule.Queries");
                // Empty query text and text that yields no XML navigator are skipped without an
                // entry.
                if (strQuery != "")
                {
                    System.Xml.XPath.XPathNavigator navigator = AlfaXMLUtils.GetNavigator(strQuery);
                    if (navigator != null)
                    {
                        XmlNodeArray arrNodes = new XmlNodeArray();
                        // Every Query attribute found in the rule's XML is collected; rules with
                        // none start no group.
                        AlfaXMLUtils.FindAttributeQueries(navigator, "Query", arrNodes);
                        if (arrNodes.Count > 0)
                        {
                            string curEvaluationType = ds.GetString(i, "EvaluationType.REFSTR");
                            string curIndicatorType = ds.GetString(i, "IndicatorType.REFSTR");
                            // A new group node starts whenever the pair of evaluation type and
                            // indicator type changes. Rows (E1, I1), (E1, I1), (E1, I2) give two
                            // nodes, the first holding the queries of both of its rules.
                            if (anEvalInfo == null || curEvaluationType != prevEvaluationType || curIndicatorType != prevIndicatorType)
                            {
                                prevEvaluationType = curEvaluationType;
                                prevIndicatorType = curIndicatorType;
                                string evaluationType = ds.GetString(i, "EvaluationType.Name");
                                string indicatorType = ds.GetString(i, "IndicatorType.Name");
                                anEvalInfo = new QueryInfoObject();
                                // The group node is owned by the indicator type, while each query
                                // below is owned by the rule row.
                                anEvalInfo.Owner = new AlfaReference(curIndicatorType);
                                anEvalInfo.Name = evaluationType + " : " + indicatorType;
                                aFolder.AddChildInfo(anEvalInfo);
                            }
                            string rulename = ds.GetString(i, "IndicatorTypeComputationRule.Name");
                            AlfaReference owner = ds[i].Reference;
                            for (int j = 0; j < arrNodes.Count; j++)
                            {
                                System.Xml.XmlNode aQueryNode = arrNodes[j];
                                QueryInfo aQuery = new QueryInfo();
                                aQuery.Owner = owner;

                                // A non-empty caption path gets a ": " prefix. Rule R1 with path
                                // Filter gives R1 Query : Filter, and an empty path gives R1 Query
                                // followed by a space.
                                string caption = AlfaXMLUtils.GetCaptionPath(aQueryNode, aQuery.Path);
                                if (caption != "")
                                {
                                    caption = ": " + caption;
                                }
                                aQuery.Caption = rulename + " Query " + caption;
                                aQuery.OwnerType = QueryInfo.OwnerTypes.Unknown;
                                // The stored query text is the value of the XML attribute node.
                                aQuery.Query = aQueryNode.Value;
                                anEvalInfo.AddChildInfo(aQuery);
                            }
                        }
                    }
                }
            }
            // The folder is added even when no rule had queries.
            anArray.Add(aFolder);
        }

        /// <summary>
        /// Finds AlfaSQL queries in color rules and adds them to the query info object array.
        /// </summary>
        /// <param name="anArray">The query info object array to add results to.</param>
        private void FindAlfaSqlInColorRules(QueryInfoObjectArray anArray)
        {
            // The color rule tree has one more level than the indicator tree: folder, then rule
            // group, then rule, then query.
            QueryInfoObject aFolder = new QueryInfoObject();
            aFolder.Name = "ColorRules";
            aFolder.Caption = Tr.Translate("Color Rules");
            aFolder.State = QueryInfo.ErrorCodes.None;

            AlfaSql alfaSql = new AlfaSql("ColorRule", "ColorRuleGroup.Name,ColorRule.Name,ColorRule.Queries,ColorRuleGroup.REFSTR,ColorRule.REFSTR", "ColorRuleGroup.REFSTR,,ColorRule.REFSTR");
            // A left join keeps rules that belong to no group; their group name is empty and is
            // replaced by Unassigned below.
            alfaSql.Join = " LeftJoin ColorRuleGroup ON ColorRule.Group = ColorRuleGroup.REFSTR";
            alfaSql.Where = "ColorRule.Queries IS NOT NULL";
            AlfaDataSet ds = Cntx.GetDataSet(alfaSql);
            string prevColorRuleGroup = "";
            string prevColorRule = "";
            QueryInfoObject anColorRuleGroupInfo = null;
            QueryInfoObject anColorRuleInfo = null;
            for (int i = 0; i < ds.Count; i++)
            {
                string strQuery = ds.GetString(i, "ColorRule.Queries");
                if (strQuery != "")
                {
                    System.Xml.XPath.XPathNavigator navigator = AlfaXMLUtils.GetNavigator(strQuery);
                    if (navigator != null)
                    {
                        XmlNodeArray arrNodes = new XmlNodeArray();
                        AlfaXMLUtils.FindAttributeQueries(navigator, "Query", arrNodes);
                        if (arrNodes.Count > 0)
                        {
                            string strCurrentColorRuleGroup = ds.GetString(i, "ColorRuleGroup.REFSTR");
                            string strCurrentColorRule = ds.GetString(i, "ColorRule.REFSTR");
                            string colorRuleGroupName = ds.GetString(i, "ColorRuleGroup.Name");
                            // Rules without a group are shown under a translated Unassigned name,
                            // while the owner is built from the empty group reference.
                            if (colorRuleGroupName == "")
                            {
                                colorRuleGroupName = SolTr.Translate("Unassigned");
                            }
                            string ColorRuleName = ds.GetString(i, "ColorRule.Name");
                            // A new group node starts when the group reference changes between
                            // consecutive rows, so rows of one group must arrive together.
                            if (anColorRuleGroupInfo == null || strCurrentColorRuleGroup != prevColorRuleGroup)
                            {
                                prevColorRuleGroup = strCurrentColorRuleGroup;
                                anColorRuleGroupInfo = new QueryInfoObject();
                                anColorRuleGroupInfo.Owner = new AlfaReference(strCurrentColorRuleGroup);
                                anColorRuleGroupInfo.Name = colorRuleGroupName;
                                aFolder.AddChildInfo(anColorRuleGroupInfo);
                            }

                            if (anColorRuleGroupInfo != null)
                            {
                                // A new rule node starts when the rule reference changes; a rule
                                // with several rows keeps one node.
                                if (anColorRuleInfo == null || strCurrentColorRule != prevColorRule)
                                {
                                    prevColorRule = strCurrentColorRule;
                                    anColorRuleInfo = new QueryInfoObject();
                                    anColorRuleInfo.Owner = new AlfaReference(strCurrentColorRule);
                                    anColorRuleInfo.Name = ColorRuleName;
                                    anColorRuleGroupInfo.AddChildInfo(anColorRuleInfo);
                                }
                            }
                            if (anColorRuleGroupInfo != null && anColorRuleInfo != null)
                            {
                                // Each query is owned by the color rule row, not by the group.
                                AlfaReference owner = ds[i].Reference;
                                for (int j = 0; j < arrNodes.Count; j++)
                                {
                                    System.Xml.XmlNode aQueryNode = arrNodes[j];
                                    QueryInfo aQuery = new QueryInfo();
                                    aQuery.Owner = owner;

                                    // A non-empty caption path gets a ": " prefix, so a path
                                    // Filter gives Query : Filter. Unlike indicator queries, the
                                    // rule name is not in the caption because the rule node
                                    // already shows it.
                                    string caption = AlfaXMLUtils.GetCaptionPath(aQueryNode, aQuery.Path);
                                    if (caption != "")
                                    {
                                        caption = ": " + caption;
                                    }
                                    aQuery.Caption = "Query " + caption;
                                    aQuery.OwnerType = QueryInfo.OwnerTypes.Unknown;
                                    aQuery.Query = aQueryNode.Value;
                                    anColorRuleInfo.AddChildInfo(aQuery);
                                }
                            }
                        }
                    }
                }
            }
            // The color rule folder is added even when no rule had queries.
            anArray.Add(aFolder);
        }
        #endregion
    }
}

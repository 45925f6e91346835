/*
 * Shows skill requests of one organizational unit, or of every unit in an organization group, as a
 * Gantt diagram. OnGetData reads the filters from the context into fields and resolves the
 * organization references. It then builds a leveled, grouped dataset of requests, plus a
 * person-ordered dataset when a person filter is set. CreateGantt walks the level-0 organization
 * rows and hands the rows below to nested builders; each builder consumes rows of its own level
 * and returns the index of the first shallower row. The context fields, skm and skillColors are
 * shared state, so ReadGanttContext must run before the queries and skm must be created before any
 * bar is colored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ORG_RequestedSkillCapacity : ObjectsTimeSchedule
    {
        /// <summary>
        /// When true, GetWhereStatement adds a term that keeps only requests whose CapacityPlanned
        /// is null or 0.
        /// </summary>
        protected bool bHideCapacityPlannedRequests;
        /// <summary>
        /// Recreated on every OnGetData call; supplies the background color of each request bar
        /// from the skill name.
        /// </summary>
        protected SkillManager skm;

        /// <summary>
        /// Time step read from the context and passed on to CreateDefaultGanttDiagram.
        /// </summary>
        protected string step = "";
        /// <summary>
        /// DateTime.MinValue means no lower bound; otherwise the where clauses keep requests ending
        /// on or after it. endDate works the same way as the upper bound.
        /// </summary>
        protected DateTime startDate = DateTime.MinValue;
        protected DateTime endDate = DateTime.MinValue;
        /// <summary>
        /// Both filters are read from the context; a non-empty personFilter is what makes OnGetData
        /// also build the person dataset.
        /// </summary>
        protected string skillFilter = "";
        protected string personFilter = "";
        /// <summary>
        /// Maps a skill display name to the first bar color used for it; filled while bars are
        /// created and read to build the legend, cleared on each OnGetData.
        /// </summary>
        protected Dictionary<string, Color> skillColors = new Dictionary<string, Color>();
        public ORG_RequestedSkillCapacity()
        {
        }

        /// <summary>
        /// Entry point for filling the diagram; any exception is stored on the presentation
        /// object's ErrorState instead of being rethrown.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                anObject.CaptionBarString = "";

                // Must run before the queries, because GetWhereStatement and
                // GetPersonWhereStatement read the fields it sets.
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                // Cleared before querying, so an early return on no data leaves no diagram from an
                // earlier call.
                anObject.GanttDiagram = null;

                skm = new SkillManager(Cntx);
                skm.InitColors();
                skillColors.Clear();

                // For any class other than the two handled, orgRefs stays empty, GetSkillRequests
                // returns null and the method returns without drawing.
                AlfaRefArray orgRefs = new AlfaRefArray();
                string className = Cntx.GetClassName(anObject.BaseReference);
                switch (className)
                {
                    case "OrgaUnit":
                        orgRefs.Add(anObject.BaseReference);
                        break;
                    case "OrganizationGroup":
                        // An organization group replaces the empty array with its list of
                        // organizations.
                        orgRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Organizations");
                        break;
                }

                // Returns with the diagram still null when nothing is found; GetSkillRequests may
                // have put an explanation in the caption bar.
                AlfaDataSet dsReq = GetSkillRequests(anObject, orgRefs);
                if (AlfaDataSet.IsNullOrEmpty(dsReq))
                {
                    return;
                }
                // Stays null without a person filter, and CreateGantt then adds no person rows.
                AlfaDataSet dsPersonReq = null;
                if (!string.IsNullOrEmpty(personFilter))
                {
                    dsPersonReq = GetPersonRequests(anObject, orgRefs);
                }
                CreateGantt(anObject, SolTr.Translate("Skill Request"), dsReq, dsPersonReq);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Only the action named AssignCapacity is checked, by SkillRequest.CheckCapacityWizard;
        /// all other actions pass through untouched.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AssignCapacity")
                {
                    SkillRequest.CheckCapacityWizard(Cntx, anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        #region Implementation

        /// <summary>
        /// Copies the time window, filters and hide flag from the context object into fields before
        /// the base class reads its own settings.
        /// </summary>
        protected override void ReadGanttContext(AlfaPresentationObject anObject)
        {
            step = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
            startDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
            endDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
            skillFilter = Cntx.GetStrValue(anObject.ContextReference, "SkillFilter");
            personFilter = Cntx.GetStrValue(anObject.ContextReference, "PersonFilter");
            bHideCapacityPlannedRequests = Cntx.GetBoolValue(anObject.ContextReference, "HideCapacityPlannedRequests");
            base.ReadGanttContext(anObject);
        }

        /// <summary>
        /// Builds the rows under each organization: person rows from dsPersonReq first, then skill
        /// rows from dsReq, then the legend. Exceptions are stored on the presentation object.
        /// </summary>
        protected void CreateGantt(AlfaPresentationGanttDiagram anObject, string aCaption, AlfaDataSet dsReq, AlfaDataSet dsPersonReq)
        {
            try
            {
                anObject.GanttDiagram = null;
                // Creates a fresh diagram on anObject; every CreateRow call below goes through
                // anObject.GanttDiagram.
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, aCaption, step);
                dsReq.Info = new AlfaDataSetInfo();
                // Gives the CapacityPlanned column a translated, centered header in the dataset
                // info bound to the presentation.
                dsReq.Info.CreateColInfo(SolTr.Translate("Capacity Is Planned"), dsReq.GetColIndex("SkillRequest.CapacityPlanned")).Alignment = HorizontalAlignment.Center;
                anObject.DataSet = dsReq;

                // Maps an organization reference to the index of its level-0 row in dsPersonReq;
                // GetPersonRequests stores it in the dataset's Tag.
                Dictionary<AlfaReference, int> personIndexHash = null;
                if (dsPersonReq != null)
                {
                    personIndexHash = dsPersonReq.Tag as Dictionary<AlfaReference, int>;
                }

                for (int i = 0; i < dsReq.Count; i++)
                {
                    // Only level-0 rows start an organization. Deeper rows are consumed by the
                    // nested builders; the outer loop still visits them but skips them because
                    // their level is not 0.
                    if (dsReq[i].Level == 0)
                    {
                        string orgName = dsReq.GetString(i, "Name");
                        string stereoType = dsReq.GetString(i, "Stereotype");
                        AlfaRefImage image = new AlfaRefImage(dsReq[i].Reference, orgName);
                        AlfaGanttDiagramRow orgRow = anObject.GanttDiagram.CreateRow(image);
                        orgRow.DSRowIndex = i;
                        // Row style is chosen from both the reference and the organization's
                        // stereotype.
                        objectColors.SetGanttRowStyle(orgRow, image.Reference, stereoType);
                        int personIndex;
                        // The person rows are read from dsPersonReq starting after the stored
                        // personIndex, because the person dataset has its own row order.
                        if (personIndexHash != null && personIndexHash.TryGetValue(image.Reference, out personIndex))
                        {
                            CreatePersonRows(orgRow, dsPersonReq, personIndex + 1);
                        }
                        // Skill rows start at the row after the organization. Because they are
                        // added after the person rows, person rows appear first under each
                        // organization.
                        CreateSkillRows(orgRow, dsReq, i + 1);
                    }
                }

                AdjustDiagramBeginEnd(anObject);

                if (bShowEnterpriseMilestones)
                {
                    CreateEnterpriseMilestones(anObject);
                }

                // One legend rectangle per distinct skill name that received a bar, with the color
                // recorded when its first bar was made.
                AlfaPOLegend leg = anObject.CreateLegend();
                AlfaPOLegendGroup skillGroup = leg.CreateGroup(SolTr.Translate("Skills"));
                foreach (string skillName in skillColors.Keys)
                {
                    Color clr = skillColors[skillName];
                    skillGroup.CreateRectangle(skillName, clr);
                }
                CreateMilestoneLegendGroup(leg);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// Consumes person-dataset rows from aProcIndex until the next level-0 row (next
        /// organization). Level 1 makes a person row; deeper rows go to CreatePersonItems. Example
        /// levels 0,1,2,3,3,1,2,3,0 from index 1: person at 1, items return 5, person at 5, items
        /// return 8, stop at 8.
        /// </summary>
        private int CreatePersonRows(AlfaGanttDiagramRow anOrgRow
                                    , AlfaDataSet dsReq
                                    , int aProcIndex)
        {
            AlfaGanttDiagramRow personRow = null;
            while (aProcIndex < dsReq.Count)
            {
                if (dsReq[aProcIndex].Level < 1)
                {
                    break;
                }
                if (dsReq[aProcIndex].Level == 1)
                {
                    string personName = dsReq.GetString(aProcIndex, "Person.Name");
                    AlfaRefImage image = new AlfaRefImage(dsReq[aProcIndex].Reference, personName);
                    personRow = anOrgRow.CreateRow(image);
                    personRow.DSRowIndex = aProcIndex;
                    objectColors.SetGanttRowStyle(personRow, image.Reference);
                    aProcIndex++;
                }
                else if (dsReq[aProcIndex].Level > 1 && personRow != null)
                {
                    // CreatePersonItems returns the index of the first row above level 2, so the
                    // loop continues at the next person or stops at the next organization.
                    aProcIndex = CreatePersonItems(personRow, dsReq, aProcIndex);
                }
            }
            return aProcIndex;
        }

        /// <summary>
        /// Puts every request of a person on the person's own row as bars. Level-2 skill rows
        /// create no row; they only set the skill names used to color the following level-3 request
        /// bars.
        /// </summary>
        private int CreatePersonItems(AlfaGanttDiagramRow aPersonRow
                                    , AlfaDataSet dsReq
                                    , int aProcIndex)
        {
            AlfaGanttDiagramRow skillRow = null;
            string skillName = "";
            string skillNativeName = "";
            while (aProcIndex < dsReq.Count)
            {
                if (dsReq[aProcIndex].Level < 2)
                {
                    break;
                }
                if (dsReq[aProcIndex].Level == 2)
                {
                    skillName = dsReq.GetString(aProcIndex, "Skill.Name");
                    // The value read with false is what the skill manager is asked for a color,
                    // while skillName is the legend key.
                    skillNativeName = dsReq.GetString(aProcIndex, "Skill.Name", false);
                    // No separate skill row: bars of all skills share the person row and differ
                    // only in color.
                    skillRow = aPersonRow;
                    aProcIndex++;
                }
                else if (dsReq[aProcIndex].Level > 2 && skillRow != null)
                {
                    // These locals shadow the startDate and endDate fields within this block.
                    DateTime startDate = dsReq.GetDate(aProcIndex, "SkillRequest.StartDate");
                    DateTime endDate = dsReq.GetDate(aProcIndex, "SkillRequest.EndDate");
                    AlfaRefImage image = new AlfaRefImage(dsReq[aProcIndex].Reference, "");
                    AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, image, startDate, endDate);
                    item.Color = skm.GetSkillBackColor(Cntx, skillNativeName);
                    // The first color stored for a name stays; later bars of the same skill do not
                    // change the legend.
                    if (!skillColors.ContainsKey(skillName))
                    {
                        skillColors.Add(skillName, item.Color);
                    }
                    skillRow.Items.Add(item);
                    aProcIndex++;
                }
            }
            return aProcIndex;
        }

        /// <summary>
        /// Consumes rows under one organization until the next level-0 row. Level 1 creates a skill
        /// row, and deeper rows are handed to CreateProjectRows together with that skill's names.
        /// </summary>
        private int CreateSkillRows(AlfaGanttDiagramRow anOrgRow
                                    , AlfaDataSet dsReq
                                    , int aProcIndex)
        {
            AlfaGanttDiagramRow skillRow = null;
            string skillName = "";
            string skillNativeName = "";
            while (aProcIndex < dsReq.Count)
            {
                if (dsReq[aProcIndex].Level < 1)
                {
                    break;
                }
                if (dsReq[aProcIndex].Level == 1)
                {
                    skillName = dsReq.GetString(aProcIndex, "Name");
                    skillNativeName = dsReq.GetString(aProcIndex, "Name", false);
                    AlfaRefImage image = new AlfaRefImage(dsReq[aProcIndex].Reference, skillName);
                    skillRow = anOrgRow.CreateRow(image);
                    skillRow.DSRowIndex = aProcIndex;
                    objectColors.SetGanttRowStyle(skillRow, image.Reference);
                    aProcIndex++;
                }
                else if (dsReq[aProcIndex].Level > 1 && skillRow != null)
                {
                    // Both skill names travel down so that the request bars, two levels deeper,
                    // can be colored and recorded for the legend.
                    aProcIndex = CreateProjectRows(skillRow
                                                    , dsReq
                                                    , aProcIndex
                                                    , skillNativeName
                                                    , skillName);
                }
            }
            return aProcIndex;
        }

        /// <summary>
        /// Level-2 rows are projects, or requestors from the second query in GetSkillRequests. Each
        /// gets a row styled by its stereotype, and level-3 rows below it go to
        /// CreateSkillRequestRows. Returns the first row above level 2.
        /// </summary>
        private int CreateProjectRows(AlfaGanttDiagramRow aParentRow
                                    , AlfaDataSet dsReq
                                    , int aProcIndex
                                    , string aSkillNativeName
                                    , string aSkillName)
        {
            AlfaGanttDiagramRow projectRow = null;
            while (aProcIndex < dsReq.Count)
            {
                if (dsReq[aProcIndex].Level < 2)
                {
                    break;
                }
                if (dsReq[aProcIndex].Level == 2)
                {
                    string projectName = dsReq.GetString(aProcIndex, "Name");
                    string projectStereotype = dsReq.GetString(aProcIndex, "Stereotype");
                    AlfaRefImage image = new AlfaRefImage(dsReq[aProcIndex].Reference, projectName);

                    projectRow = aParentRow.CreateRow(image);
                    projectRow.DSRowIndex = aProcIndex;
                    objectColors.SetGanttRowStyle(projectRow, image.Reference, projectStereotype);

                    aProcIndex++;
                }
                else if (dsReq[aProcIndex].Level > 2 && projectRow != null)
                {
                    aProcIndex = CreateSkillRequestRows(projectRow
                                                        , dsReq
                                                        , aProcIndex
                                                        , aSkillNativeName
                                                        , aSkillName);
                }
            }
            return aProcIndex;
        }

        /// <summary>
        /// Each level-3 row becomes its own request row with one bar spanning the request dates.
        /// The break leaves aProcIndex on the first row above level 3, which is the value returned;
        /// rows deeper than 3 are passed over.
        /// </summary>
        private int CreateSkillRequestRows(AlfaGanttDiagramRow aParentRow
                                            , AlfaDataSet dsReq
                                            , int aProcIndex
                                            , string aSkillNativeName
                                            , string aSkillName)
        {
            for (; aProcIndex < dsReq.Count; aProcIndex++)
            {
                if (dsReq[aProcIndex].Level < 3)
                {
                    break;
                }
                if (dsReq[aProcIndex].Level == 3)
                {
                    string requestName = dsReq.GetString(aProcIndex, "Name");
                    AlfaRefImage image = new AlfaRefImage(dsReq[aProcIndex].Reference, requestName);
                    AlfaGanttDiagramRow skillRequestRow = aParentRow.CreateRow(image);
                    skillRequestRow.DSRowIndex = aProcIndex;
                    objectColors.SetGanttRowStyle(skillRequestRow, image.Reference);

                    DateTime startDate = dsReq.GetDate(aProcIndex, "SkillRequest.StartDate");
                    DateTime endDate = dsReq.GetDate(aProcIndex, "SkillRequest.EndDate");
                    // The bar keeps the request reference but has empty text; the request name is
                    // already shown on the row itself.
                    image = new AlfaRefImage(image.Reference, "");
                    AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, image, startDate, endDate);
                    item.Color = skm.GetSkillBackColor(Cntx, aSkillNativeName);
                    if (!skillColors.ContainsKey(aSkillName))
                    {
                        skillColors.Add(aSkillName, item.Color);
                    }
                    skillRequestRow.Items.Add(item);
                }
            }
            return aProcIndex;
        }

        /// <summary>
        /// Builds a prefix-notation condition whose terms are all wrapped in one (AND ...). With
        /// bProject, it keeps project requests whose stereotype and status match the approved
        /// status; otherwise it keeps requests that have a Requestor.
        /// </summary>
        protected string GetWhereStatement(bool bProject, AlfaRefArray orgRefs)
        {
            AlfaDbDriverType driverType = Cntx.ModelSource.DB.DriverType;
            StringBuilder sbWhere = new StringBuilder();
            if (bProject)
            {
                // If no Project class is found, no project term is added, and only the shared
                // terms below filter the result.
                AlfaClass projectClass = Cntx.FindClassByName("Project");
                if (projectClass != null)
                {
                    sbWhere.Append(" Project.Type = 'Project'");
                    AlfaStrArray activeStereos = new AlfaStrArray();
                    foreach (AlfaStereotype stereoType in projectClass.Stereotypes)
                    {
                        activeStereos.Add(stereoType.Name);
                    }
                    if (activeStereos.Count > 0)
                    {
                        // One (AND stereotype status) pair per Project stereotype, joined by OR.
                        // For stereotypes A and B: (OR (AND Project.Stereotype='A'
                        // Project.Status=approvedA) (AND Project.Stereotype='B'
                        // Project.Status=approvedB)).
                        sbWhere.Append(" (OR ");
                        foreach (string stereoType in activeStereos)
                        {
                            // The approved status is looked up per stereotype under the key
                            // "Project:" plus the stereotype name.
                            string approvedStatus = Cntx.ReleaseStatusManager.GetApprovedStatus("Project:" + stereoType);
                            sbWhere.Append(" (AND Project.Stereotype = '" + AlfaSql.GetSqlString(stereoType) + "' Project.Status = '" + AlfaSql.GetSqlString(approvedStatus) + "')");
                        }
                        sbWhere.Append(")");
                    }
                }
            }
            else
            {
                sbWhere.Append(" SkillRequest.Requestor IS NOT NULL");
            }
            if (orgRefs.Count > 0)
            {
                // Matches requests whose Organization is any of the given references; both callers
                // already return early when orgRefs is empty.
                sbWhere.Append(" SkillRequest.Organization ContainsOR " + orgRefs.ToSqlString());
            }
            // hide no requests
            sbWhere.Append(" (AND SkillRequest.Count IS NOT NULL SkillRequest.Count <> 0)");
            // StartDate, EndDate
            if (endDate != DateTime.MinValue)
            {
                // Together with the next term this keeps requests that overlap the window. With a
                // window of days 10–20, a request on days 5–12 passes both terms, while days 21–25
                // fails StartDate <= 20.
                sbWhere.Append(" (AND SkillRequest.StartDate IS NOT NULL SkillRequest.StartDate <= " + AlfaSql.GetDateSql(endDate, driverType) + ")");
            }
            if (startDate != DateTime.MinValue)
            {
                sbWhere.Append(" (AND SkillRequest.EndDate IS NOT NULL SkillRequest.EndDate >= " + AlfaSql.GetDateSql(startDate, driverType) + ")");
            }
            // skill filter
            if (skillFilter != "")
            {
                // The filter is converted with the search manager's AutoWildCard setting, then
                // escaped by GetSqlString before it is placed in quotes.
                sbWhere.Append(" Skill.Name like '" + AlfaSql.GetSqlString(CustomReportExecutor.GetStringAQLParamValue(skillFilter, Cntx.ModelSource.SearchManager.AutoWildCard)) + "'");
            }
            if (bHideCapacityPlannedRequests)
            {
                // A null CapacityPlanned counts as not planned, so those requests stay visible.
                sbWhere.Append(" (OR SkillRequest.CapacityPlanned IS NULL SkillRequest.CapacityPlanned = 0)");
            }
            return "(AND " + sbWhere.ToString() + " )";
        }

        /// <summary>
        /// Uses the same count and date-overlap terms as GetWhereStatement, but has no project,
        /// requestor, skill or capacity-planned terms, and filters on the person name instead.
        /// </summary>
        protected string GetPersonWhereStatement(AlfaRefArray orgRefs)
        {
            AlfaDbDriverType driverType = Cntx.ModelSource.DB.DriverType;
            StringBuilder sbWhere = new StringBuilder();
            if (orgRefs.Count > 0)
            {
                sbWhere.Append(" SkillRequest.Organization ContainsOR " + orgRefs.ToSqlString());
            }
            // hide no requests
            sbWhere.Append(" (AND SkillRequest.Count IS NOT NULL SkillRequest.Count <> 0)");
            // StartDate, EndDate
            if (endDate != DateTime.MinValue)
            {
                sbWhere.Append(" (AND SkillRequest.StartDate IS NOT NULL SkillRequest.StartDate <= " + AlfaSql.GetDateSql(endDate, driverType) + ")");
            }
            if (startDate != DateTime.MinValue)
            {
                sbWhere.Append(" (AND SkillRequest.EndDate IS NOT NULL SkillRequest.EndDate >= " + AlfaSql.GetDateSql(startDate, driverType) + ")");
            }
            // person filter
            if (personFilter != "")
            {
                sbWhere.Append(" Person.Name like '" + AlfaSql.GetSqlString(CustomReportExecutor.GetStringAQLParamValue(personFilter, Cntx.ModelSource.SearchManager.AutoWildCard)) + "'");
            }
            return "(AND " + sbWhere.ToString() + " )";
        }

        /// <summary>
        /// Collects requests per person working in the organizations, through Staff membership. The
        /// first query follows SkillRequest.Person, the second follows assigned capacity records,
        /// and both results are merged. Grouping gives levels organization 0, person 1, skill 2,
        /// request 3, the order CreatePersonRows and CreatePersonItems expect.
        /// </summary>
        protected virtual AlfaDataSet GetPersonRequests(AlfaPresentationGanttDiagram anObject
                                                        , AlfaRefArray orgRefs)
        {
            if (orgRefs.Count == 0)
            {
                return null;
            }

            AlfaDataSet dsApprove = null;
            AlfaSql sql = null;
            sql = new AlfaSql("OrgaUnit"
                , "OrgaUnit.REFSTR,Skill.REFSTR,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,Person.REFSTR,Person.Name,Person.FirstName"
                , "OrgaUnit.REFSTR,Person.REFSTR,Skill.REFSTR,SkillRequest.REFSTR");
            sql.Join = "INNERJOIN Staff ON Staff.Organization = OrgaUnit.REFSTR\r\n" +
                        "INNERJOIN Person ON Staff.Person = Person.REFSTR\r\n" +
                        "INNERJOIN SkillRequest ON SkillRequest.Person = Person.REFSTR\r\n" +
                        "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
            sql.Where = GetPersonWhereStatement(orgRefs);
            dsApprove = Cntx.GetDataSet(sql);

            sql = new AlfaSql("OrgaUnit"
                , "OrgaUnit.REFSTR,Skill.REFSTR,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,Person.REFSTR,Person.Name,Person.FirstName"
                , "OrgaUnit.REFSTR,Person.REFSTR,Skill.REFSTR,SkillRequest.REFSTR");
            sql.Join = "INNERJOIN Staff ON Staff.Organization = OrgaUnit.REFSTR\r\n" +
                        "INNERJOIN Person ON Staff.Person = Person.REFSTR\r\n" +
                        "INNERJOIN SkillRequestAssignedCapacity ON SkillRequestAssignedCapacity.Person = Person.REFSTR\r\n" +
                        "INNERJOIN SkillRequest ON SkillRequestAssignedCapacity.SkillRequest = SkillRequest.REFSTR\r\n" +
                        "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
            sql.Where = GetPersonWhereStatement(orgRefs);
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            // If only one query returns rows, that result is used as is. If both do, the second is
            // appended and the whole set is sorted again before grouping.
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                if (AlfaDataSet.IsNullOrEmpty(dsApprove))
                {
                    dsApprove = ds;
                }
                else
                {
                    dsApprove.AddDataSet(ds);
                    dsApprove.Sort();
                }
            }
            if (AlfaDataSet.IsNullOrEmpty(dsApprove))
            {
                return null;
            }
            // Joins first name into Person.Name, which CreatePersonRows reads as the row label.
            dsApprove.JoinColumns("Person.Name,Person.FirstName", "Person.Name");
            // Each GroupByEx call groups child rows under a parent column at the level given by
            // the last argument.
            dsApprove.GroupByEx("OrgaUnit.REFSTR", "Person.REFSTR", "OrgaUnit", 0);
            dsApprove.GroupByEx("Person.REFSTR", "Skill.REFSTR", "Person", 1);
            dsApprove.GroupByEx("Skill.REFSTR", "SkillRequest.REFSTR", "Skill", 2);
            dsApprove.ExpandAllRows();

            // Keeps the first level-0 index for each organization; CreateGantt starts reading
            // persons at that index plus one.
            Dictionary<AlfaReference, int> personIndexHash = new Dictionary<AlfaReference, int>();
            for (int i = 0; i < dsApprove.Count; i++)
            {
                if (dsApprove[i].Level == 0)
                {
                    AlfaReference orgRef = dsApprove[i].Reference;
                    if (!personIndexHash.ContainsKey(orgRef))
                    {
                        personIndexHash[orgRef] = i;
                    }
                }
            }
            // The map travels in Tag so CreateGantt can find it without another parameter.
            dsApprove.Tag = personIndexHash;
            return dsApprove;
        }


        /// <summary>
        /// Returns requests grouped as organization 0, skill 1, project or requestor 2, request 3.
        /// It merges project-bound requests with requestor-bound ones, and returns null with an
        /// error set on the object if an exception occurs.
        /// </summary>
        protected virtual AlfaDataSet GetSkillRequests(AlfaPresentationGanttDiagram anObject
                                                        , AlfaRefArray orgRefs)
        {
            try
            {
                anObject.CaptionBarString = "";

                // No organizations gives null without a caption message.
                if (orgRefs.Count == 0)
                {
                    return null;
                }

                AlfaDataSet dsApprove = null;
                AlfaSql sql = null;
                sql = new AlfaSql("OrgaUnit"
                    , "OrgaUnit.REFSTR,OrgaUnit.Name,OrgaUnit.Stereotype,Skill.REFSTR,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,SkillRequest.Count,SkillRequest.CapacityPlanned,Project.REFSTR,Project.Name,Project.Stereotype,Project.Status"
                    , "OrgaUnit.Name,OrgaUnit.REFSTR,Skill.Name,Skill.REFSTR,Project.Name,Project.REFSTR");
                sql.Join = "INNERJOIN SkillRequest ON SkillRequest.Organization = OrgaUnit.REFSTR\r\n" +
                            "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\n" +
                            "INNERJOIN Project ON SkillRequest.Project = Project.REFSTR";
                sql.Where = GetWhereStatement(true, orgRefs);
                dsApprove = Cntx.GetDataSet(sql);

                // The second query has no Project join; its Requestor column is later renamed to
                // Project.REFSTR so both results share one layout.
                sql = new AlfaSql("OrgaUnit"
                    , "OrgaUnit.REFSTR,OrgaUnit.Name,OrgaUnit.Stereotype,Skill.REFSTR,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,SkillRequest.Count,SkillRequest.CapacityPlanned,SkillRequest.Requestor"
                    , "OrgaUnit.Name,OrgaUnit.REFSTR,Skill.Name,Skill.REFSTR,SkillRequest.Requestor");
                sql.Join = "INNERJOIN SkillRequest ON SkillRequest.Organization = OrgaUnit.REFSTR\r\n" +
                            "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
                sql.Where = GetWhereStatement(false, orgRefs);
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    ds.RenameColumn("SkillRequest.Requestor", "Project.REFSTR");
                    // Name, stereotype and status columns are added so the requestor rows match
                    // the first query's columns; they are filled from the requestors' reference
                    // images below.
                    ds.AddColumn("Project.Name", AlfaValueType.String, false);
                    ds.AddColumn("Project.Stereotype", AlfaValueType.String, false);
                    ds.AddColumn("Project.Status", AlfaValueType.String, false);
                    RefHashArray projectRefIndexHash = new RefHashArray(ds.GetColumnRefArray("Project.REFSTR"));
                    // Images of all requestor references are fetched in one call.
                    AlfaDataSet dsProjects = Cntx.ModelSource.GetRefImagesDataSet(projectRefIndexHash.RefArray, " ");
                    Dictionary<AlfaReference, Tuple<string, string>> projectInfos = new Dictionary<AlfaReference, Tuple<string, string>>();
                    for (int j = 0; j < dsProjects.Count; j++)
                    {
                        AlfaReference projectRef = dsProjects[j].Reference;
                        // The name comes from the first column of the image row; the stereotype
                        // name comes from the class that owns the reference, and stays empty if
                        // that class is not found.
                        string name = dsProjects[j].GetString(0, true);
                        string stereotype = "";
                        AlfaClass cls = Cntx.FindClassById(projectRef.ClassId);
                        if (cls != null)
                        {
                            stereotype = cls.GetStereotypeName(dsProjects[j].Stereotype);
                        }
                        projectInfos[projectRef] = new Tuple<string, string>(name, stereotype);
                    }

                    int projectRefColIndex = ds.GetColIndex("Project.REFSTR");
                    int projectNameColIndex = ds.GetColIndex("Project.Name");
                    int projectStereotypeColIndex = ds.GetColIndex("Project.Stereotype");
                    for (int j = 0; j < ds.Count; j++)
                    {
                        AlfaReference projectRef = ds[j].GetReference(projectRefColIndex);
                        Tuple<string, string> projectInfo;
                        // Rows whose requestor has no image entry, or whose name or stereotype is
                        // empty, keep the added columns as they were created.
                        if (projectInfos.TryGetValue(projectRef, out projectInfo))
                        {
                            if (!string.IsNullOrEmpty(projectInfo.Item1))
                            {
                                ds[j][projectNameColIndex].Set(projectInfo.Item1);
                            }
                            if (!string.IsNullOrEmpty(projectInfo.Item2))
                            {
                                ds[j][projectStereotypeColIndex].Set(projectInfo.Item2);
                            }
                        }
                    }
                    if (AlfaDataSet.IsNullOrEmpty(dsApprove))
                    {
                        dsApprove = ds;
                    }
                    else
                    {
                        dsApprove.AddDataSet(ds);
                        dsApprove.Sort();
                    }
                }
                if (AlfaDataSet.IsNullOrEmpty(dsApprove))
                {
                    // Explains in the caption bar why no diagram is shown.
                    anObject.CaptionBarString = SolTr.Translate("No skill requests have been found for the approved projects or architecture artifacts.");
                    return null;
                }

                AlfaStrArray capacityTypes = SkillRequest.GetCapacityTypes();
                Hashtable typeHash = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
                // Replaces the raw request type values with their display texts from the capacity
                // type table.
                dsApprove.TranslateColumnContents(dsApprove.GetColIndex("SkillRequest.Type"), capacityTypes, typeHash);
                // The grouping levels match the builders: CreateSkillRows reads level 1,
                // CreateProjectRows level 2 and CreateSkillRequestRows level 3.
                dsApprove.GroupByEx("OrgaUnit.REFSTR", "Skill.REFSTR", "OrgaUnit", 0);
                dsApprove.GroupByEx("Skill.REFSTR", "Project.REFSTR", "Skill", 1);
                dsApprove.GroupByEx("Project.REFSTR", "SkillRequest.REFSTR", "Project", 2);
                // The organization name becomes Name. The JoinColumns calls fold each level's own
                // label into Name, which every builder reads; a request label joins type and count
                // with a space.
                dsApprove.RenameColumn("OrgaUnit.Name", "Name");
                dsApprove.ExpandAllRows();
                dsApprove.JoinColumns("Name,Skill.Name", "Name");
                dsApprove.JoinColumns("Name,Project.Name", "Name");
                dsApprove.JoinColumns("Name,SkillRequest.Type,SkillRequest.Count", "Name", " ");
                dsApprove.RenameColumn("OrgaUnit.Stereotype", "Stereotype");
                // Folds the project stereotype into Stereotype, the column CreateGantt and
                // CreateProjectRows read for row styling.
                dsApprove.JoinColumns("Stereotype,Project.Stereotype", "Stereotype");
                return dsApprove;
            }
            catch(Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
                return null;
            }
        }
        #endregion
    }
}

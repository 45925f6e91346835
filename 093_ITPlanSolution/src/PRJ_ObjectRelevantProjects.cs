/*
 * Lists the projects linked through ProjectArch to the presented object, narrowed by filters held
 * in the context instance. OnGetData copies the ShowOnlyMyObjects flag into a field, builds one
 * Project query from the Project class entry's show and sort lists plus the context filters, and
 * can intersect the result with the projects of a second object. OnExecuteAction flips flags in
 * the context and refreshes it, so the next OnGetData sees the new state. Add and detach actions
 * pass the work to ProjectManager.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_ObjectRelevantProjects : ObjectRelationDataSet
    {
        /// <summary>
        /// Filled by SetButtonCheckStates at the start of each OnGetData and read later in the same
        /// call.
        /// </summary>
        private bool bShowOnlyMyObs;

        public PRJ_ObjectRelevantProjects()
            : base()
        {
        }

        #region Getdata

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);

                // This call must come before the filter is built, because the only-my-objects term
                // reads the field it sets.
                SetButtonCheckStates(anObject);

                AlfaClassEntry xProjClsEntry = vx.Entries.Find("Project");
                // Without a Project entry the method returns without assigning anObject.DataSet.
                if (xProjClsEntry is null)
                {
                    return;
                }

                AlfaSql xProjectSQL = new AlfaSql(xProjClsEntry.ClassName, "", "");
                xProjectSQL.SetVersion5();

                string xJoin = "";
                string xWhere = "";

                AlfaStrArray xStrArr = new AlfaStrArray(xProjClsEntry.ShowProps, ',');
                AlfaClass xProjCls = Cntx.ModelSource.FindClassByName("Project");

                // The loop walks backwards so RemoveAt does not shift entries still to be visited.
                // Unqualified names get the Project prefix, and qualified names are kept only when
                // their text starts with Project; e.g. Name,Owner.Name,Project.ID becomes
                // Project.Name,Project.ID.
                for (int i = xStrArr.Count - 1; i >= 0; i--)
                {
                    if (xStrArr[i].IndexOf(".") == -1)
                    {
                        xStrArr[i] = "Project." + xStrArr[i];
                    }
                    else if (xStrArr[i].IndexOf("Project") != 0)
                    {
                        xStrArr.RemoveAt(i);
                    }
                }

                xProjectSQL.Join = xJoin;

                AlfaStrArray xSrtArr = new AlfaStrArray(xProjClsEntry.SortProps, ",");

                // An unqualified sort name is kept, prefixed, only when that prefixed name is in
                // the show list, and qualified sort names pass unchanged; with show list
                // Project.Name,Project.ID, the sort list Name,Budget becomes Project.Name.
                for (int i = xSrtArr.Count - 1; i >= 0; i--)
                {
                    if (xSrtArr[i].IndexOf(".") == -1)
                    {
                        string xPrefixedSort = "Project." + xSrtArr[i];

                        if (xStrArr.IndexOf(xPrefixedSort) == -1)
                        {
                            xSrtArr.RemoveAt(i);
                        }
                        else
                        {
                            xSrtArr[i] = xPrefixedSort;
                        }
                    }
                }

                // The trimmed lists are written back onto the class entry, so later calls start
                // from prefixed names; those contain a dot and start with Project, so both loops
                // keep them as they are.
                xProjClsEntry.ShowProps = xStrArr.ToCommaString();
                xProjClsEntry.SortProps = xSrtArr.ToCommaString();
                xProjectSQL.Show = xProjClsEntry.ShowProps;
                xProjectSQL.Sort = xSrtArr.ToCommaString();

                // Terms are collected in the query engine's prefix notation and later wrapped in
                // one (AND ...) group, with each ( OR ...) group listing alternatives. This type
                // term also keeps xWhere from being empty.
                xWhere = " Project.Type = 'Project' ";

                // The name or ID text gets the search manager's automatic wildcard and goes
                // through GetSqlString, then is matched against both Name and ID.
                string xNameOrID = Cntx.GetStrValue(anObject.ContextReference, "NameOrID");

                xNameOrID = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(xNameOrID);

                xNameOrID = AlfaSql.GetSqlString(xNameOrID);

                if (xNameOrID != "")
                {
                    xWhere += " ( OR ";

                    xWhere += " Project.Name like '" + xNameOrID + "'";
                    xWhere += " Project.ID like '" + xNameOrID + "'";
                    xWhere += " ) ";
                }

                string xSet = Cntx.GetStrValue(anObject.ContextReference, "StatusSet");

                AlfaStrArray xArr = new AlfaStrArray();

                xArr.SetFromText(xSet);

                // Each StatusSet entry becomes one alternative of an OR group; an empty set adds
                // no status term.
                if (xArr.Count > 0)
                {
                    xWhere += " ( OR ";

                    for (int i = 0; i < xArr.Count; i++)
                    {
                        xWhere += " Project.Status like '" + AlfaSql.GetSqlString(xArr[i]) + "'";
                    }

                    xWhere += " ) ";
                }

                AlfaRefArray xRoleTyps = Cntx.GetRefArrayValue(anObject.ContextReference, "RoleTypeSet");
                AlfaReference xResp = Cntx.GetRefValue(anObject.ContextReference, "RoleResponsible");

                // The role filter needs at least one role type and a responsible; if either is
                // missing, no role join or term is added. Role and RoleType are joined first
                // because the responsible join refers to the PRJPRole alias.
                if (xRoleTyps.Count > 0 && (!xResp.IsEmpty))
                {
                    xProjectSQL.Join += "\r\nInnerJoin Role AS PRJPRole ON PRJPRole.Object = Project.REFSTR ";
                    xProjectSQL.Join += "\r\nInnerJoin RoleType AS RoleTypeSet ON RoleTypeSet.RefStr=PRJPRole.RoleType ";

                    // The class of the responsible reference picks whether Person or OrgaUnit is
                    // joined under the RoleResponsible alias.
                    if (xResp.ClassId == Cntx.GetClassId("Person"))
                    {
                        xProjectSQL.Join += "\r\nInnerJoin Person AS RoleResponsible ON PRJPRole.Responsible= RoleResponsible.RefStr ";
                    }
                    else if (xResp.ClassId == Cntx.GetClassId("OrgaUnit"))
                    {
                        xProjectSQL.Join += "\r\nInnerJoin OrgaUnit AS RoleResponsible ON PRJPRole.Responsible= RoleResponsible.RefStr ";
                    }

                    xWhere += " (OR ";

                    // Each role type yields an AND pair of that type and the responsible, and the
                    // pairs are alternatives, so a project matches when the responsible holds any
                    // listed role type on it.
                    for (int i = 0; i < xRoleTyps.Count; i++)
                    {
                        xWhere += " (AND ";
                        xWhere += " RoleTypeSet.RefStr like '" + xRoleTyps[i] + "'";
                        xWhere += " RoleResponsible.RefStr like '" + xResp + "'";
                        xWhere += " ) ";
                    }

                    xWhere += " ) ";
                }

                if (bShowOnlyMyObs)
                {
                    AlfaUser? xUsr = Cntx.GetCurrentUser();

                    // With no current user the only-my-objects flag adds no term.
                    if (xUsr != null)
                    {
                        xWhere += " Project.ResponsibleUser CONTAINS '" + xUsr.Reference + "'";
                    }
                }

                // This join and term are added on every call and tie each result row to the
                // presented object.
                xProjectSQL.Join += "\r\nINNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
                xWhere += " ProjectArch.Object CONTAINS '" + anObject.BaseReference + "'";

                // xNameOrID is reused for the date search mode. A term is added only with a mode
                // and a date other than DateTime.MinValue, and only when the mode matches one of
                // the six phrases below, ignoring case.
                xNameOrID = Cntx.GetStrValue(anObject.ContextReference, "DateSrchMode");
                DateTime xDT = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                if (xNameOrID != "" && xDT != DateTime.MinValue)
                {
                    string xDateSql = Cntx.GetDateSqlString(xDT);
                    if (xNameOrID.Equals("Start date before", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xWhere += " Project.StartDate < '" + xDateSql + "' ";
                    }
                    else if (xNameOrID.Equals("Start date after", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xWhere += " Project.StartDate > '" + xDateSql + "' ";
                    }
                    else if (xNameOrID.Equals("End date before", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xWhere += " Project.EndDate < '" + xDateSql + "' ";
                    }
                    else if (xNameOrID.Equals("End date after", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xWhere += " Project.EndDate > '" + xDateSql + "' ";
                    }
                    else if (xNameOrID.Equals("Creation date before", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xWhere += " Project.CREATION_DATE < '" + xDateSql + "' ";
                    }
                    else if (xNameOrID.Equals("Creation date after", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xWhere += " Project.CREATION_DATE > '" + xDateSql + "' ";
                    }
                }

                if (xWhere != "")
                {
                    xProjectSQL.Where = "(AND " + xWhere + " )";
                }

                xProjectSQL.UniqueRows = true;
                xProjectSQL.Mandates = Cntx.UserMandateMask;
                // The query is restricted to unique rows and to the current user's mandate mask.
                AlfaDataSet xRs = Cntx.GetDataSet(xProjectSQL);

                AlfaReference xObj = Cntx.GetRefValue(anObject.ContextReference, "AffectedObject");

                // With an AffectedObject set, a second query finds the projects linked to that
                // object, and first-query rows whose reference is missing from it are removed,
                // leaving projects linked to both objects. The loop runs backwards so removals
                // skip no rows.
                if (!xObj.IsEmpty)
                {
                    xProjectSQL = new AlfaSql("Project", "");
                    xProjectSQL.Join += "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
                    xProjectSQL.Where = "ProjectArch.Object CONTAINS '" + xObj + "'";

                    AlfaDataSet xRs2 = Cntx.GetDataSet(xProjectSQL);

                    for (Int32 i = xRs.Count - 1; i >= 0; i--)
                    {
                        if (xRs2.Rows.IndexOf(xRs[i].Reference) == -1)
                        {
                            xRs.Rows.RemoveAt(i);
                        }
                    }
                }

                anObject.DataSet = xRs;
                vx.CreateDataSetInfo(anObject.DataSet, null);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        #endregion

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only AddProject is handled; the presented object and the chosen references go to
                // ProjectManager, and other action names do nothing.
                if (anInfo.Name is "AddProject")
                {
                    ProjectManager xPrjMgr = new ProjectManager(Cntx);
                    xPrjMgr.AssignAffectedArchitectureObjectToProjects(anObject.BaseReference, anInfo.RefBlock);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only DetachProject is handled; the chosen project reference and the presented
                // object go to ProjectManager.
                if (anInfo.Name is "DetachProject")
                {
                    ProjectManager xPrjMgr = new ProjectManager(Cntx);
                    xPrjMgr.RemoveObjectAffectedArchitecture(anInfo.Reference, anObject.BaseReference);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base handler runs outside the try block, so its exceptions are not caught here.
            base.OnExecuteAction(anObject, anInfo);

            try
            {
                switch (anInfo.Name)
                {
                    case "ShowOnlyMyObjects":
                        // Each toggle stores the inverse of the button's current check state in
                        // the context and refreshes the context instance; SetButtonCheckStates
                        // reads the stored value on the next OnGetData.
                        Cntx.PutValue(anObject.ContextReference, "ShowOnlyMyObjects", !anObject.GetButtonCheckState("ShowOnlyMyObjects"));
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowRetiredObjects":
                        Cntx.PutValue(anObject.ContextReference, "ShowRetiredObjects", !anObject.GetButtonCheckState("ShowRetiredObjects"));
                        anObject.View.UpdateContextInstance();
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Copies the context flag into bShowOnlyMyObs and onto the button, so the button and the
        /// filter agree within one OnGetData call.
        /// </summary>
        private void SetButtonCheckStates(AlfaPresentationObject anObject)
        {
            bShowOnlyMyObs = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyMyObjects");

            anObject.SetButtonCheckState("ShowOnlyMyObjects", bShowOnlyMyObs);
        }
    }
}

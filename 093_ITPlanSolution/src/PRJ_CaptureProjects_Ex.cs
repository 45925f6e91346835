/*
 * Lists the projects of one stereotype for a presentation view, building each where clause in the
 * framework's parenthesized prefix form from filter values on the context instance. OnInitObject
 * creates the ProjectManager that later handlers rely on. OnGetData resolves the stereotype,
 * relabels buttons, picks a query by the class of the Authorization reference, filters, expands
 * into a tree, labels and sorts. The stereotype field it sets is read later by the add and
 * selector handlers and by UpdateButtonsDef. Template and copy actions hand references through the
 * object's Globals to OnAfterEdit, which removes them.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_CaptureProjects_Ex : ObjectRelationDataSet
    {
        /// <summary>
        /// Created once in OnInitObject. OnGetData, CreateChildDataSets and the add and duplicate
        /// handlers call it without a null check, so they depend on initialization having
        /// succeeded.
        /// </summary>
        protected ProjectManager mngr;
        /// <summary>
        /// Holds the stereotype resolved by the most recent OnGetData. UpdateButtonsDef, the filter
        /// by architecture element, OnAddInstance and OnGetSelector all read it.
        /// </summary>
        protected ProjectStereotype stereotype;

        public PRJ_CaptureProjects_Ex()
        {
            bAllowClipboard = false;
            bAllowConfig = true;
        }
        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);

            try
            {
                // If creating or initializing the manager throws, the error goes to the object's
                // error state and mngr may stay unset.
                mngr = new ProjectManager(Cntx);
                mngr.Init();                   
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first so that any early return below, such as a missing or unknown
                // stereotype, leaves the view with no data instead of the previous result.
                anObject.DataSet = null;

                ReadDefinition(anObject);

                AlfaReference authorization = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
                string strStereotype = Cntx.GetStrValue(anObject.ContextReference, "Stereotype");
                if (strStereotype == "")
                    return;

                // A stereotype name that the manager cannot resolve also ends the load with no
                // data set.
                stereotype = mngr.GetStereotype(strStereotype);
                if (stereotype == null)
                    return;

                // The escaped form is used only inside quoted literals of the where clauses; the
                // raw name is kept for the manager lookup and SetTreeDepth.
                string sqlStereotype = AlfaSql.GetSqlString(strStereotype);

                // Must follow the stereotype lookup because every button caption and class name is
                // built from the stereotype field.
                UpdateButtonsDef(anObject);

                AlfaDataSet ds = null;

                string showProps = vx.GetClassShowProps("Project");

                string aSearchStr = Cntx.GetStrValue(anObject.ContextReference, "SearchString").Trim();
                string statusesStr = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
                AlfaStrArray statuses = new AlfaStrArray();
                // The statuses arrive as one text value; empty entries left by splitting are
                // removed so that AddFilter emits no blank Status comparison.
                statuses.SetFromText(statusesStr);
                statuses.Remove("");

                string dateSearchMode = Cntx.GetStrValue(anObject.ContextReference, "DateSearchMode");
                DateTime date = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");

                // The class of the Authorization reference selects the query: a person restricts
                // to projects where that user is responsible, class zero selects the deputy or
                // unrestricted branch, and a user group restricts by responsible groups. Each
                // branch that runs replaces ds.
                if (authorization.ClassId == Cntx.GetClassId("Person"))
                {
                    AlfaSql sql = new AlfaSql("Project", showProps, "");
                    // The clause is left open after the last term so that AddFilter can append
                    // more conditions inside the same AND before the closing parenthesis is added.
                    sql.Where = "(AND Stereotype = '" + sqlStereotype + "' ResponsibleUser Contains '" + authorization + "' Type = 'Project' ";

                    AddFilter(sql, aSearchStr, statuses, dateSearchMode, date);
                    
                    sql.Where += ")";
                    sql.Mandates = Cntx.UserMandateMask;

                    ds = Cntx.GetDataSet(sql);
                }

                if (authorization.ClassId == 0)
                {                    
                    // A reference with class zero but a nonzero instance id is treated as a
                    // request for the current user's deputy assignments; a fully zero reference
                    // lists every project of the stereotype.
                    if (authorization.InstanceId != 0)
                    {
                        // The incoming reference is replaced by the current user, so only projects
                        // where that user is entered as deputy are considered.
                        authorization = Cntx.GetCurrentUser().Reference;

                        AlfaSql deputiesSql = new AlfaSql("Deputy", "Object");
                        deputiesSql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Project") + "' Deputy Contains '" + authorization + "')";

                        ds = Cntx.GetDataSet(deputiesSql);

                        // The deputy rows give the project references; duplicates are dropped
                        // because one project can have several deputy records for the same user.
                        AlfaRefArray refArr = ds.GetColumnRefArray("Object");
                        refArr.RemoveDuplications();
                        if (refArr.Count == 0)
                        {
                            // With no deputy assignments, one placeholder reference keeps the
                            // select list from being empty before the stereotype and filter
                            // conditions are applied.
                            refArr.Add(new AlfaReference(0, 1)); // dummy
                        }

                        // This select form restricts the query to the listed references, so the
                        // stereotype, type and filter conditions only narrow the deputy's
                        // projects.
                        AlfaSelectSql sql = new AlfaSelectSql("Project", refArr, showProps, "");
                        sql.Where = "(AND Stereotype = '" + sqlStereotype + "' " + "Type = 'Project' ";

                        AddFilter(sql, aSearchStr, statuses, dateSearchMode, date);

                        sql.Where += ")";
                        sql.Mandates = Cntx.UserMandateMask;

                        ds = Cntx.GetDataSet(sql);
                    }
                    else
                    {
                        AlfaSql sql = new AlfaSql("Project", showProps, "");
                        sql.Where = "(AND Stereotype = '" + sqlStereotype + "' Type = 'Project'"; // no responsible users filter
                        
                        AddFilter(sql, aSearchStr, statuses, dateSearchMode, date);

                        sql.Where += ")";
                        sql.Mandates = Cntx.UserMandateMask;

                        ds = Cntx.GetDataSet(sql);
                    }
                }

                if ( authorization.ClassId == Cntx.GetClassId("UserGroup") )
                {
                    AlfaRefArray arr = new AlfaRefArray(authorization);
                    // With rights inheritance on, the single group is widened to the user's
                    // virtual groups, and CONTAINSOR below matches a project that names any of
                    // them.
                    if (Cntx.GetBoolValue(anObject.ContextReference, "RightsInheritence"))
                    {
                        arr = Cntx.RightsManager.GetUserVirtualUserGroups(arr);
                    }

                    AlfaSql sql = new AlfaSql("Project", showProps, "");
                    sql.Where = "(AND Stereotype = '" + sqlStereotype + "' ResponsibleUserGroups CONTAINSOR '" + arr.ToCommaString() + "' Type = 'Project' ";

                    AddFilter(sql, aSearchStr, statuses, dateSearchMode, date);

                    sql.Where += ")";
                    sql.Mandates = Cntx.UserMandateMask;

                    ds = Cntx.GetDataSet(sql);                    
                }

                // architecture element mode
                AlfaReference archItem = Cntx.GetRefValue(anObject.ContextReference, "ArchitectureElement");
                // Runs before child rows are added, so only the top-level projects returned by the
                // query are tested against the architecture element.
                if (!archItem.IsEmpty)
                {
                    FilterResultByArchitectureElement(ds, archItem);
                }

                AlfaClass aClass = Cntx.FindClassByName("Project");

                // Fixed column count comes from the view definition; column captions and widths
                // are added below only for columns that map to a property of Project.
                ds.Info = new AlfaDataSetInfo
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };

                for (int i = 0; i < ds.Columns.Count; ++i)
                {
                    AlfaProperty prop = aClass.GetProperty(ds.Columns[i]);
                    if (prop != null)
                    {
                        int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                        ds.Info.CreateColInfo(Cntx.GetPropertyCaption(aClass, prop, true), i, width);
                    }
                }
                // The Name column carries the tree indentation once child rows are attached.
                ds.SetTreeColumns("Name");

                // Child projects are loaded only when the stereotype asks for expansion; each
                // top-level row then recurses through following stereotypes in
                // CreateChildDataSets.
                if(stereotype.RDS_Expand)
                {
                    for(int i = 0; i < ds.Count; i++)
                    {
                        CreateChildDataSets(ds, ds[i], showProps, "", new ProjectStereotypeArray(stereotype));
                    }
                }

                // Called after expansion so the tree depth matches the chain of stereotypes that
                // expand.
                SetTreeDepth(ds, mngr, strStereotype);

                for(int i=0; i<ds.Count; i++)
                {
                    // Only top-level rows get the stereotype name as category, which matches the
                    // ApplyToCategory set on the Edit buttons so those buttons act on top-level
                    // rows.
                    if(ds[i].Level == 0)
                    {
                        ds[i].Category = stereotype.Name;
                    }
                }

                // Sorting by every column happens after the tree is built.
                ds.SortColumns.Set(ds.Columns);  // sort by all columns
                ds.Sort();                

                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        /// <summary>
        /// Adds one tree level per consecutive stereotype in the chain whose RDS_Expand holds,
        /// stopping at the first that does not or when no next stereotypes exist, then subtracts
        /// one. Example: the first two stereotypes expand and the third does not, so TreeLevel
        /// rises by two and then falls by one for a net gain of one.
        /// </summary>
        protected void SetTreeDepth(AlfaDataSet ds, ProjectManager mngr, string aStereotype)
        {
            ProjectStereotypeArray stereotypes = new ProjectStereotypeArray(mngr.GetStereotype(aStereotype));
            while (stereotypes != null)
            {
                if (!stereotypes.RDS_Expand()) 
                    break;

                ds.Info.TreeLevel++;      
                stereotypes = mngr.GetNextStereotypes(stereotypes);
            }
            ds.Info.TreeLevel--;
        }

        private void AddFilter(AlfaSql sql, string aSearchStr, AlfaStrArray statuses, string dateSearchMode, DateTime date)
        {
            // Appends terms to a where clause still open inside an AND, so each condition joins
            // the surrounding AND. An empty search text, an empty status list or a missing date
            // adds nothing.
            if (aSearchStr != "")
            {
                // Wildcards are added by the search manager before escaping; the same pattern is
                // matched against Name, Number and ID, any one of which is enough.
                aSearchStr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(aSearchStr);
                string sqlSearchStr = AlfaSql.GetSqlString(aSearchStr);
                sql.Where += "(OR Name like '" + sqlSearchStr + "' Number like '" + sqlSearchStr + "' ID like '" + sqlSearchStr + "') ";
            }

            if (statuses.Count > 0)
            {
                // Statuses are OR-ed. Example: Open and Closed give (OR Status = 'Open' Status =
                // 'Closed').
                sql.Where += "(OR";

                for(int i=0; i<statuses.Count; i++)
                {
                    sql.Where += " Status = '" + AlfaSql.GetSqlString(statuses[i]) + "'";
                }
                sql.Where += ")";
            }

            // A date condition needs both a mode and a real date; DateTime.MinValue marks an unset
            // date. A mode text matching none of the cases below adds no condition.
            if (dateSearchMode != "" && date != DateTime.MinValue)
            {
                string sqlDate = Cntx.GetDateSqlString(date);

                switch(dateSearchMode)
                {
                    case "Start date before":
                        sql.Where += " StartDate < '" + sqlDate + "' ";
                        break;
                    case "Start date after":
                        sql.Where += " StartDate > '" + sqlDate + "' ";
                        break;
                    case "End date before":
                        sql.Where += " EndDate < '" + sqlDate + "' ";
                        break;
                    case "End date after":
                        sql.Where += " EndDate > '" + sqlDate + "' ";
                        break;
                    case "Creation date before":
                        sql.Where += " CREATION_DATE < '" + sqlDate + "' ";
                        break;
                    case "Creation date after":
                        sql.Where += " CREATION_DATE > '" + sqlDate + "' ";
                        break;
                }
            }
        }

        protected void FilterResultByArchitectureElement(AlfaDataSet ds, AlfaReference element)
        {
            // A reference whose class name cannot be resolved leaves the data set unchanged.
            if (Cntx.GetClassName(element) == "")
            { 
                return;
            }

            // find all projects that have ArchitectureMapping Input set to current architecture element.
            AlfaSql sql = new AlfaSql("Project", "");
            sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
            // Matches projects of the current stereotype that carry an Input mapping row pointing
            // to the element; these are the only rows kept in ds.
            sql.Where = "(AND Project.Type = 'Project' Project.Stereotype = '" + AlfaSql.GetSqlString(stereotype.Name) + "' ProjectArch.Type = 'Input' ProjectArch.Object CONTAINS '" + element + "')";
            AlfaDataSet projDs = Cntx.GetDataSet(sql);

            // find which project row do not match current architecture element
            // exclude rows, set result filter
            for(int i=ds.Count-1; i>=0; i--)
            {
                // The loop runs from the last row down so RemoveAt does not shift rows that have
                // not yet been checked.
                if(projDs.Rows.IndexOf(ds[i].Reference) == -1)
                {
                    ds.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Relabels the known project buttons for the current stereotype: each found button gets
        /// class Project:&lt;stereotype name&gt; and a caption built from the translated stereotype
        /// caption. Buttons not present in the view are skipped.
        /// </summary>
        protected virtual void UpdateButtonsDef(AlfaPresentationObject anObject)
        {
            AlfaButton butt = anObject.FindButtonByName("Edit");
            if (butt != null)
            {
                butt.ClassName = "Project:" + stereotype.Name;
                butt.Caption = SolTr.Translate("Edit") + " " + Tr.TranslateMM(stereotype.Caption) + "...";
                // Binding to the stereotype as category ties these edit buttons to the top-level
                // rows labelled with that category in OnGetData.
                butt.ApplyToCategory = stereotype.Name;
            }

            butt = anObject.FindButtonByName("SimpleEdit");
            if (butt != null)
            {
                butt.ClassName = "Project:" + stereotype.Name;
                butt.Caption = SolTr.Translate("Edit") + " " + Tr.TranslateMM(stereotype.Caption) + "...";
                butt.ApplyToCategory = stereotype.Name;
            }

            butt = anObject.FindButtonByName("CreateProject");
            if (butt != null)
            {
                butt.ClassName = "Project:" + stereotype.Name;
                butt.Caption = string.Format(SolTr.Translate("Create New {0} ..."), Tr.TranslateMM(stereotype.Caption));
            }

            butt = anObject.FindButtonByName("CreateProjectSimple");
            if (butt != null)
            {
                butt.ClassName = "Project:" + stereotype.Name;
                butt.Caption = string.Format(SolTr.Translate("Create New {0} ..."), Tr.TranslateMM(stereotype.Caption));
            }

            butt = anObject.FindButtonByName("CreateProjectFromTemplate");
            if (butt != null)
            {
                butt.ClassName = "Project:" + stereotype.Name;
                butt.Caption = string.Format(SolTr.Translate("Create New {0} Based on Project Template..."), Tr.TranslateMM(stereotype.Caption));
            }

            butt = anObject.FindButtonByName("CreateProjectAsCopy");
            if (butt != null)
            {
                butt.ClassName = "Project:" + stereotype.Name;
                butt.Caption = string.Format(SolTr.Translate("Create New {0} as Copy..."), Tr.TranslateMM(stereotype.Caption));
                // This selector, together with the :STEREOTYPE parameter set in OnGetSelector,
                // supplies the source project to copy.
                butt.ObjectSelector = "StandardSelector:PRJ_Stereotype_SelectorDef";
            }

            butt = anObject.FindButtonByName("ImportSingleProjectFile");
            UpdateButtonProperties(butt, stereotype.Name, string.Format(SolTr.Translate("Import {0} from MS Project File..."), Tr.TranslateMM(stereotype.Caption)));
            butt = anObject.FindButtonByName("ImportMultipleProjectFile");
            UpdateButtonProperties(butt, stereotype.Name, string.Format(SolTr.Translate("Import Multiple {0} from MS Project File as ZIP Archive..."), Tr.TranslateMM(stereotype.CaptionPlural)));
            butt = anObject.FindButtonByName("ImportFromMicrosoftProjectServer");
            UpdateButtonProperties(butt, stereotype.Name, string.Format(SolTr.Translate("Import {0} from MS Project Server..."), Tr.TranslateMM(stereotype.Caption)));
            butt = anObject.FindButtonByName("ExportSelectedProjectAsMPP");
            UpdateButtonProperties(butt, stereotype.Name, string.Format(SolTr.Translate("Export Selected {0} as MS Project File..."), Tr.TranslateMM(stereotype.Caption)));
        }

        /// <summary>
        /// Shared helper for the import and export buttons; a null button is ignored so views
        /// lacking the button still load.
        /// </summary>
        private void UpdateButtonProperties(AlfaButton aProjectButton, string oStrSterotpes, string sButtonCaption)
        {
            if (aProjectButton == null)
                return;
            aProjectButton.ClassName = $"Project:{oStrSterotpes}";
            aProjectButton.Caption = sButtonCaption;
        }

        /// <summary>
        /// Loads the direct children of one row by its Parent reference and attaches them under
        /// that row, then recurses into each child only while the next stereotypes in the chain
        /// also expand. The stereotype chain advances one step per level.
        /// </summary>
        protected virtual void CreateChildDataSets(AlfaDataSet ds, AlfaDataSetRow aRow, string aShowProps, string aSortProps, ProjectStereotypeArray stereotypes)
        {
            ProjectStereotypeArray nextStereotypes = mngr.GetNextStereotypes(stereotypes);

            AlfaSql sql = new AlfaSql("Project", aShowProps, aSortProps);
            sql.Where = "Parent CONTAINS '" + aRow.Reference + "'";
            sql.Mandates = Cntx.UserMandateMask;
            AlfaDataSet childDs = Cntx.GetDataSet(sql);
            // Rows without children leave the tree flag as it was; the flag is set once any child
            // is attached.
            if(childDs.Count > 0)
            {
                aRow.AddRows(childDs.Rows);
                ds.IsTree = true;

                if (nextStereotypes != null && nextStereotypes.RDS_Expand())
                {
                    for(int i = 0; i < childDs.Count; i++)
                    {
                        CreateChildDataSets(ds, childDs[i], aShowProps, aSortProps, nextStereotypes);
                    }
                }
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            { 
                // Deletion is delegated to the project manager with the selected reference.
                ProjectManager.DeleteProject(Cntx, anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the template action is handled here; other add actions are left to the
                // framework.
                if(anInfo.Name == "CreateProjectFromTemplate")
                {
                    AlfaInstance inst = Cntx.CreateInstance("Project");
                    // The new instance gets the current stereotype and ID, the default release
                    // status and the template's currency before the manager's project setup runs.
                    inst.SetStereotypeAndID(stereotype.Name);
                    ArtifactManager.SetDefaultReleaseStatus(Cntx, inst);
                    inst.PutValue("Currency", Cntx.GetRefValue(anInfo.Reference, "Currency"));

                    mngr.OnCreateNewProject(inst);

                    // The template reference is kept in Globals so OnAfterEdit can read its
                    // milestone template once the edit ends.
                    anObject.Globals["ProjectTemplate"] = anInfo.Reference;

                    anInfo.Instance = inst;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                if (anInfo.Name == "CreateProjectAsCopy")
                {
                    AlfaInstance inst = anInfo.Instance;
                    ArtifactManager.SetDefaultReleaseStatus(Cntx, inst);
                    mngr.OnCreateNewProject(inst);

                    // Copies initial content from the source project into the new one, then
                    // records the source in Globals for OnAfterEdit to clear.
                    mngr.FillInitialProjectCopy(aSrcRef, anInfo.Reference);

                    anObject.Globals["BaseProject"] = aSrcRef;
                }
                else
                {
                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "CreateProjectFromTemplate":

                        // The stereotype is read from the newly edited project, not from the
                        // stereotype field, so milestones follow the stereotype chosen during the
                        // edit.
                        string strNewStereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
                        if (strNewStereotype == "")
                            return;

                        ProjectStereotype newStereotype = mngr.GetStereotype(strNewStereotype);
                        // Milestone creation is offered only for stereotypes that have monitoring;
                        // otherwise the method returns before touching the template global.
                        if (newStereotype == null || !newStereotype.HasMonitoring)
                            return;

                        AlfaReference projectTemp = (AlfaReference)anObject.Globals["ProjectTemplate"];
                        if (projectTemp == null)
                            return;

                        // The template global is removed before the bRes check, so a cancelled
                        // edit also clears it.
                        anObject.Globals.Remove("ProjectTemplate", true);

                        if (!bRes)
                            return;

                        string milstoneTemp = Cntx.GetStrValue(projectTemp, "MilestoneTemplate");
                        if (milstoneTemp == "")
                            return;

                        anObject.Globals["MilestoneTemplate"] = milstoneTemp;

                        // Hands the stored milestone template to the OBRATIX_CreateMilestones view
                        // as the next step.
                        anInfo.NextOperation = ButtonOperation.Find;
                        anInfo.View = "OBRATIX_CreateMilestones";
                        break;
                    case "CreateProjectAsCopy":
                        anObject.Globals.Remove("BaseProject", true);
                        break;
                    case "ExportSelectedProjectAsMPP":
                        // The export writes its file path into the activator's Globals; without an
                        // activator or path the action ends with no transfer.
                        if(anObject.Activator != null)
                        {
                            string mppFile = (string)anObject.Activator.Globals["CreatedMPPFile"];
                            if(!string.IsNullOrWhiteSpace(mppFile))
                            {
                                // Only the file name is sent as the result name, while the full
                                // path is registered as a temporary file for the object.
                                System.IO.FileInfo fi = new System.IO.FileInfo(mppFile);

                                anInfo.NextOperation = ButtonOperation.TransferArtifact;
                                anInfo.ResultFile = fi.Name;
                                anObject.TmpFiles.Add(mppFile);
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CreateProjectAsCopy")
                {
                    if (stereotype != null)
                    {
                        anInfo.SelectorInfo.Caption = string.Format(SolTr.Translate("Select {0}"), Tr.TranslateMM(this.stereotype.Caption));
                        // The stereotype name is escaped and quoted so the selector lists projects
                        // of the same stereotype as copy sources; with no loaded stereotype the
                        // selector is left unchanged.
                        anInfo.SelectorInfo.SqlParams.Add(":STEREOTYPE", "'" + AlfaSql.GetSqlString(this.stereotype.Name) + "'");
                    }
                }
                else
                {
                    base.OnGetSelector(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Exception);
            }
        }

    }

}

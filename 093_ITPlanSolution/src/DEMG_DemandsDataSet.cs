/*
 * Lists the demands of a demand group with a filter form and assigns selected demands to projects.
 * OnGetData creates the demand and project managers on its first call, refreshes the buttons, then
 * builds one query over Demand, left-joined to Project, whose where clause ANDs the filters read
 * from the context instance: name or ID, status, classification, role, own objects, affected
 * object, group membership, date and requesting organization. Column captions are then set on the
 * result. bShowOnlyMyObs and prjStereotype are filled during OnGetData; until then OnGetSelector
 * sees an empty stereotype and sets nothing.
 */
using System;

using PrideRen;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEMG_DemandsDataSet:ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first OnGetData call and kept for the handler's lifetime; here it is used
        /// only to read the default demand project stereotype.
        /// </summary>
        ProjectManager prjMngr;
        /// <summary>
        /// Stereotype for projects chosen or created from this list; an empty value disables both
        /// project assignment buttons.
        /// </summary>
        string prjStereotype = "";
        /// <summary>
        /// Copy of the context's ShowOnlyMyObjects flag, refreshed in SetButtonCheckStates before
        /// the query reads it.
        /// </summary>
        bool bShowOnlyMyObs;
        /// <summary>
        /// Created and initialized on first use, then used to update the create button.
        /// </summary>
        DemandManager demMngr;

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }
                if (prjMngr == null)
                {
                    prjMngr = new ProjectManager(Cntx);
                    prjMngr.Init();
                    prjStereotype = prjMngr.GetDefaultDemandProjectStereotype();
                }

                // UpdateButtons must run before the where clause is built, because it refreshes
                // bShowOnlyMyObs.
                ReadDefinition(anObject);
                UpdateButtons(anObject);

                // Without a "Demand" entry in the view definition no data set is assigned and the
                // method returns.
                AlfaClassEntry classEntry = vx.Entries.Find("Demand");

                if (classEntry == null)
                    return;
                AlfaSql sqlDef = new AlfaSql(classEntry.ClassName, "", "");
                sqlDef.SetVersion5();
                string sqlJoin = "";
                string sqlWhere = "";
                AlfaStrArray showProps = new AlfaStrArray(classEntry.ShowProps, ',');
                AlfaClass classDemand = Cntx.ModelSource.FindClassByName("Demand");
                AlfaProperty propDemand;
                AlfaDataSet data;
                string strVal;
                AlfaStrArray names;
                AlfaRefArray refVals;
                AlfaReference refVal;
                DateTime dateVal;

                #region show Props
                // Show properties become qualified names: "Name" turns into "Demand.Name", a
                // qualified name whose text does not begin with "Demand" (e.g. "Project.Number")
                // is dropped, and the two project columns are appended, so the list ends with
                // Project.Name and Project.Number. The reverse loop keeps RemoveAt from shifting
                // unchecked items.
                for (int i = showProps.Count - 1; i >= 0; i--)
                {
                    if (showProps[i].IndexOf(".") == -1)
                        showProps[i] = "Demand." + showProps[i];
                    else if (showProps[i].IndexOf("Demand") != 0)
                        showProps.RemoveAt(i);
                }
                showProps.Add("Project.Name");
                showProps.Add("Project.Number");

                // Unqualified sort properties are qualified the same way but kept only if the
                // qualified name is also shown, e.g. a sort on "Status" survives only when
                // "Demand.Status" is in the show list; qualified sort entries pass through
                // unchanged.
                AlfaStrArray sortProps = new AlfaStrArray(classEntry.SortProps, ",");
                for (int i = sortProps.Count - 1; i >= 0; i--)
                {
                    if (sortProps[i].IndexOf(".") == -1)
                    {
                        string newProp = "Demand." + sortProps[i];
                        if (showProps.IndexOf(newProp) == -1)
                            sortProps.RemoveAt(i);
                        else
                            sortProps[i] = newProp;
                    }

                }
                // The normalized lists are written back onto the class entry; running the
                // normalization again on them gives the same lists, since the project columns are
                // dropped and appended again.
                classEntry.ShowProps = showProps.ToCommaString();
                classEntry.SortProps = sortProps.ToCommaString();

                sqlDef.Show = classEntry.ShowProps;
                sqlDef.Sort = sortProps.ToCommaString();
                #endregion

                // A left join keeps demands with no assigned project in the result.
                sqlJoin = "LeftJoin Project ON Demand.AssignedToProject = Project.REFSTR";
                sqlDef.Join = sqlJoin;

                #region Name, ID
                // The search text gets automatic wildcards and then goes through GetSqlString
                // before it is matched against both Name and ID.
                strVal = Cntx.GetStrValue(anObject.ContextReference, "NameOrID");
                strVal = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(strVal);
                strVal = AlfaSql.GetSqlString(strVal);

                if (strVal != "")
                {
                    // Each filter appends a prefix-notation group such as " ( OR a b ) "; the
                    // groups are combined by the "(AND ... )" wrapper at the end, so every filter
                    // that is set narrows the result.
                    sqlWhere += " ( OR ";
                    sqlWhere += " Demand.Name like '" + strVal + "'";
                    sqlWhere += " Demand.ID like '" + strVal + "'";
                    sqlWhere += " ) ";
                }
                #endregion

                #region Status
                // StatusSet is split into names, and a match on any one of them accepts the
                // demand.
                strVal = Cntx.GetStrValue(anObject.ContextReference, "StatusSet");
                names = new AlfaStrArray();
                names.SetFromText(strVal);
                if (names.Count > 0)
                {
                    sqlWhere += " ( OR ";
                    for (int i = 0; i < names.Count; i++)
                        sqlWhere += " Demand.Status like '" + AlfaSql.GetSqlString(names[i]) + "'";
                    sqlWhere += " ) ";
                }
                #endregion

                #region Classification
                // Each classification name becomes a text search condition from CommonUtil,
                // combined with OR.
                strVal = Cntx.GetStrValue(anObject.ContextReference, "ClassificationSet");

                names = new AlfaStrArray();
                names.SetFromText(strVal);

                if (names.Count > 0)
                {
                    sqlWhere += " ( OR ";
                    for (int i = 0; i < names.Count; i++)
                        sqlWhere += " " + CommonUtil.GetSearchInTextSql("Demand.Classification", names[i]);
                    sqlWhere += " ) ";
                }
                #endregion

                #region RoleTypeSet, RoleResponsible
                refVals = Cntx.GetRefArrayValue(anObject.ContextReference, "RoleTypeSet");
                refVal = Cntx.GetRefValue(anObject.ContextReference, "RoleResponsible");

                // The role filter applies only when both a role type list and a responsible are
                // set; the RoleResponsible alias is joined as Person or OrgaUnit, depending on the
                // responsible's class.
                if (((AlfaRefArray)refVals).Count > 0 && !refVal.IsEmpty)
                {
                    sqlDef.Join += " InnerJoin Role AS DemandRole ON DemandRole.Object = Demand.REFSTR ";
                    sqlDef.Join += " InnerJoin RoleType AS RoleTypeSet ON RoleTypeSet.RefStr=DemandRole.RoleType ";
                    if (refVal.ClassId == Cntx.GetClassId("Person"))
                        sqlDef.Join += " InnerJoin Person AS RoleResponsible ON DemandRole.Responsible = RoleResponsible.RefStr ";
                    else if (refVal.ClassId == Cntx.GetClassId("OrgaUnit"))
                        sqlDef.Join += " InnerJoin OrgaUnit AS RoleResponsible ON DemandRole.Responsible= RoleResponsible.RefStr ";


                    sqlWhere += " (OR ";

                    // Each role type is paired with the same responsible, e.g. two role types give
                    // two AND pairs inside one OR group.
                    for (int i = 0; i < refVals.Count; i++)
                    {
                        sqlWhere += " (AND ";
                        sqlWhere += " RoleTypeSet.RefStr like '" + refVals[i] + "'";
                        sqlWhere += " RoleResponsible.RefStr like '" + refVal + "'";
                        sqlWhere += " ) ";
                    }
                    sqlWhere += " ) ";
                }
                #endregion

                #region ResponsibleUser
                // Uses the flag cached by SetButtonCheckStates during UpdateButtons; with no
                // current user this filter is skipped.
                if (bShowOnlyMyObs)
                {
                    AlfaUser currentUser = Cntx.GetCurrentUser();
                    if (currentUser != null)
                        sqlWhere += " Demand.ResponsibleUser contains '" + currentUser.Reference + "'";
                }
                #endregion

                #region Activity
                // The affected-object filter adds an inner join to DemandArch, so one demand can
                // match through several rows; UniqueRows is set on the query before it runs.
                refVal = Cntx.GetRefValue(anObject.ContextReference, "AffectedObject");
                if (!refVal.IsEmpty)
                {
                    sqlDef.Join += "\r\nINNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR\r\n";
                    sqlWhere += " DemandArch.Object CONTAINS '" + refVal + "' ";
                }
                #endregion

                #region DemandGroups
                // Group membership is always added, so the list is restricted to demands whose
                // DemandGroups contain the base reference.
                sqlWhere += " Demand.DemandGroups Contains '" + anObject.BaseReference + "'";
                #endregion

                #region Date
                // Both a mode and a date are needed, and DateTime.MinValue counts as no date. The
                // mode picks the column and comparison, e.g. "Target Date Before" gives
                // Demand.TargetDate < that date; any other mode text adds no condition.
                strVal = Cntx.GetStrValue(anObject.ContextReference, "DateSrchMode", false);
                dateVal = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                if (strVal != "" && dateVal != DateTime.MinValue)
                {
                    string dateInSql = Cntx.GetDateSqlString(dateVal);

                    if (strVal == "Target Date Before")
                        sqlWhere += " Demand.TargetDate < '" + dateInSql + "' ";
                    else if (strVal == "Target Date After")
                        sqlWhere += " Demand.TargetDate > '" + dateInSql + "' ";
                    else if (strVal == "Creation Date Before")
                        sqlWhere += " Demand.CREATION_DATE < '" + dateInSql + "' ";
                    else if (strVal == "Creation Date After")
                        sqlWhere += " Demand.CREATION_DATE > '" + dateInSql + "' ";
                }
                #endregion

                #region Requesting Orga
                // An empty requesting organization adds no condition.
                refVal = Cntx.GetRefValue(anObject.ContextReference, "RequestingOrga");
                if (!refVal.IsEmpty)
                {
                    sqlWhere += " Demand.RequestingOrganization contains '" + refVal + "'";
                }
                #endregion
                if (sqlWhere != "")
                    sqlDef.Where = "(AND " + sqlWhere + " )";

                sqlDef.UniqueRows = true;
                data = Cntx.GetDataSet(sqlDef);
                // JoinColumns is given both project columns, Project.Name as the target and a
                // space as separator.
                data.JoinColumns("Project.Name,Project.Number", "Project.Name", " ");

                CommonUtil.TranslateStereotype(Cntx, data, "Demand.Stereotype");
                ((PageableDataSetBasedPO)anObject).DataSet = data;
                data.Info = new AlfaDataSetInfo();
                data.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Each column name is split at the dot into class and property to find the caption
                // and default width; the Project.Name column gets the translated Project class
                // caption instead of a property caption.
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    names = new AlfaStrArray(data.Columns[i], '.');
                    AlfaClass classObj = Cntx.ModelSource.FindClassByName(names[0]);
                    propDemand = classObj.GetProperty(names[1]);
                    if (data.Columns[i] == "Project.Name")
                    {
                        
                        data.Info.CreateColInfo(Tr.TranslateMM(classObj.Caption), i, AlfaDataSet.GetDataSetColDefaultWidth(propDemand));
                    }
                    else
                    {
                        data.Info.CreateColInfo(Cntx.GetPropertyCaption(classObj, propDemand),
                                                    i, AlfaDataSet.GetDataSetColDefaultWidth(propDemand));
                    }
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Every selected demand is checked for edit rights and for having no project yet. The
            // first failure throws before any relation is added.
            if (anInfo.Name == "AssignToNewProject")
            {
                // The selection is read again through a data set, so demands and demandPropSet
                // rows share one order and index i addresses both.
                AlfaRefArray demands = anObject.GetSelection();
                AlfaDataSet demandPropSet = base.Cntx.GetDataSet(demands, "ID,Name,Status,AssignedToProject", "");
                demands = demandPropSet.GetRowsReferences();
                for (int i = 0; i < demands.Count; i++)
                {
                    if (!base.Cntx.RightsManager.HasEditRights(demands[i]))
                        throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required for the selected demand and therefore you cannot assign it to a project."));
                    if (!demandPropSet.GetReference(i, "AssignedToProject").IsEmpty)
                        throw new AlfaSolutionException(String.Format(SolTr.Translate("The demand {0} has already been assigned to a project "), demandPropSet.GetCombinedString(i, "ID,Name", " ", true)));
                }
                // Relations are added only after the whole selection passed the checks, each
                // setting AssignedToProject to anInfo.Reference. There is no catch in this method,
                // so the check exceptions leave it.
                for (int i = 0; i < demands.Count; i++)
                    Cntx.AddRelation(demands[i], "AssignedToProject", anInfo.Reference);
            }
            else
            {
                // Other creates run the base creation first, then link the new instance to the
                // base group through DemandGroups.
                base.OnCreateInstance(anObject, anInfo);
                base.Cntx.AddRelation(anInfo.Reference, "DemandGroups", anObject.BaseReference);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Same checks as OnCreateInstance's AssignToNewProject branch, but failures end in
                // ErrorState through the catch below. Any other add only links the added instance
                // to the base group; the base add handler is not called.
                if (anInfo.Name == "AssignToExistingProject")
                {
                    AlfaRefArray demands = anObject.GetSelection();
                    AlfaDataSet demandPropSet = base.Cntx.GetDataSet(demands, "ID,Name,Status,AssignedToProject", "");
                    demands = demandPropSet.GetRowsReferences();
                    for (int i = 0; i < demands.Count; i++)
                    {
                        if (!base.Cntx.RightsManager.HasEditRights(demands[i]))
                            throw new AlfaSolutionException(SolTr.Translate("You do not have the access permissions required for the selected demand and therefore you cannot assign it to a project."));
                        if (!demandPropSet.GetReference(i, "AssignedToProject").IsEmpty)
                            throw new AlfaSolutionException(String.Format(SolTr.Translate("The demand {0} has already been assigned to a project "), demandPropSet.GetCombinedString(i, "ID,Name", " ", true)));
                    }
                    for (int i = 0; i < demands.Count; i++)
                        base.Cntx.AddRelation(demands[i], "AssignedToProject", anInfo.Reference);
                }
                else
                    base.Cntx.AddRelation(anInfo.Reference, "DemandGroups", anObject.BaseReference);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }

        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Detaching removes only the DemandGroups link to the base group; nothing else is
                // changed here.
                base.Cntx.RemoveRelation(anInfo.Reference, "DemandGroups", anObject.BaseReference);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base handler runs first and outside the try, so its exceptions are not caught
            // here.
            base.OnExecuteAction(anObject, anInfo);

            try
            {
                if (anInfo.Name == "ShowOnlyMyObjects")
                {

                    // Stores the inverse of the button's current check state and pushes the
                    // context to the view; the next OnGetData reads the value back through
                    // SetButtonCheckStates.
                    base.Cntx.PutValue(anObject.ContextReference, "ShowOnlyMyObjects", !anObject.GetButtonCheckState("ShowOnlyMyObjects"));

                    anObject.View.UpdateContextInstance();
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        // ------------- PRIVATE methods  ------------------ 
        private void UpdateButtons(AlfaPresentationObject anObject)
        {
            // Without a default project stereotype both assignment buttons are disabled; otherwise
            // each button found is pointed at class "Project:" followed by the stereotype.
            if (prjStereotype == "")
            {
                anObject.EnableButton("AssignToExistingProject", false);
                anObject.EnableButton("AssignToNewProject", false);
            }
            else
            {
                AlfaButton refStereotypeButtom;

                refStereotypeButtom = anObject.FindButtonByName("AssignToExistingProject");

                if (refStereotypeButtom != null)
                    refStereotypeButtom.ClassName = "Project:" + prjStereotype;
                refStereotypeButtom = anObject.FindButtonByName("AssignToNewProject");
                if (refStereotypeButtom != null)
                    refStereotypeButtom.ClassName = "Project:" + prjStereotype;
            }
            // Runs on every OnGetData, so the check state and bShowOnlyMyObs follow the stored
            // context value.
            SetButtonCheckStates(anObject);
            demMngr.UpdateCreateButton(anObject, "");
        }
        protected void SetButtonCheckStates(AlfaPresentationObject anObject)
        {


            bShowOnlyMyObs = base.Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyMyObjects");
            anObject.SetButtonCheckState("ShowOnlyMyObjects", bShowOnlyMyObs);
        }
        /// <summary>
        /// Returns the same group membership condition that OnGetData builds inline.
        /// </summary>
        protected virtual string GetBaseRefAndRequestiongOrgaWhere(AlfaPresentationObject anObject)
        {
            return " Demand.DemandGroups Contains '" + anObject.BaseReference + "'";
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selector is limited through the SelectorStereotype global only for
                // AssignToExistingProject with a known stereotype; prjStereotype stays empty until
                // OnGetData has created the project manager.
                if (anInfo.Name == "AssignToExistingProject" && !string.IsNullOrEmpty(prjStereotype))
                {
                    anObject.Globals["SelectorStereotype"] = prjStereotype;
                }

            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

    } // class DEMG_DemandsDataSet

} // namespace ITPlanSolution

/*
 * Supplies the Demand list view: OnGetData creates a demand manager and a project manager on first
 * use, finds the project stereotype marked as default for demands, refreshes the buttons, and then
 * builds an AlfaSql query over Demand left-joined to Project. The query's filter is assembled from
 * values on the view's context instance: name or ID text, status, stereotype, classification,
 * role, own objects, affected object, requesting organization and date. The resulting dataset gets
 * column captions and translated stereotypes. The two assignment actions link the selected demands
 * to a new or existing project through AssignedToProject, after checking every demand first.
 * Toggle actions write flags into the context, and SetButtonCheckStates reads them back on the
 * next fetch. OnGetSelector and UpdateButtons depend on state that only OnGetData sets up, so
 * OnGetData has to run first.
 */
using System;
using System.Data;
using System.Drawing.Design;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler registered for presentation-object events of the Demand list; the framework calls
    /// the overridden On* methods.
    /// </summary>
    [AlfaClass( "PresentationObjectHandler" )]
    public class DEM_ManagementDataSet: ObjectRelationDataSet
    {
        /// <summary>
        /// Created once, on the first OnGetData; used only to find the default project stereotype
        /// for demands.
        /// </summary>
        ProjectManager prjMngr;
        /// <summary>
        /// Name of the first project stereotype flagged DefaultForDemand; stays empty when none is
        /// flagged, which disables both assignment buttons.
        /// </summary>
        String prjStereotype = "";
        /// <summary>
        /// Copied from the context's ShowOnlyMyObjects flag each time SetButtonCheckStates runs;
        /// while true, OnGetData limits rows to demands of the current user.
        /// </summary>
        Boolean bShowOnlyMyObs;
        /// <summary>
        /// Copied from the context's ShowClipBoardObjects flag in SetButtonCheckStates, together
        /// with that button's check state.
        /// </summary>
        bool bShowClipBoardObjs;
        /// <summary>
        /// Created on the first OnGetData; UpdateButtons calls it, so it must exist before
        /// UpdateButtons runs.
        /// </summary>
        DemandManager demMngr;

        public DEM_ManagementDataSet( )
        {
        }
      
        //==========================================================================
        /// <summary>
        ///  gets stereotype dataset of the Demand class
        ///  [note] it is based on demand stereotypes, since the the manager will not be asked to be able to create instances of all it's stereotypes
        /// </summary>
        private AlfaDataSet OnGetStereotypeSet()
        {
            // Two columns: Name holds the stereotype's internal name and Caption its translated
            // display text.
            var dt = new AlfaDataSet( "Name,Caption", "Caption" );

            // Any failure, such as a missing Demand class, is swallowed, and the rows added so far
            // are returned, possibly none.
            try
            {
                var sArr = Cntx.ModelSource.FindClassByName( "Demand"  ).Stereotypes;

                for ( Int32 i = 0; i < sArr.Count; i++ )
                {
                    // AddEmptyRow appends, so the new row is always at index Count - 1.
                    dt.AddEmptyRow();
                    dt.SetValue( dt.Count - 1, "Name", sArr[i].Name );
                    var sCap = sArr[i].Caption;

                    // A stereotype without a caption is shown by its name; e.g. a caption of null
                    // and a name of "Change" gives "Change" before translation.
                    if ( String.IsNullOrEmpty( sCap ) == true )
                        sCap = sArr[i].Name;

                    sCap = Tr.TranslateMM( sCap );
                    dt.SetValue( dt.Count - 1, "Caption", sCap );
                }
            }
            catch ( Exception )
            {
            }

            return dt;
        }

        //==========================================================================
        ///<summary>
        /// Logic to be executed onGetData
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Any exception below is stored in the view's error state rather than thrown, and in
            // that case no dataset is assigned.
            try
            { 
                // Both managers are created lazily and kept for the life of this handler instance,
                // so the default project stereotype is chosen only once.
                if (demMngr == null) 
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }
                if (prjMngr == null) 
                   {
                       prjMngr = new ProjectManager(Cntx);
                       prjMngr.Init();
                       var ps = prjMngr.GetAllStereotypes();

                       for (int i = 0; i < ps.Count; i++) 
                         {
                            // The first stereotype flagged as default wins; later flagged ones are
                            // ignored.
                            if (ps[i].DefaultForDemand ) 
                              {
                                 prjStereotype = ps[i].Name;
                                 break;
                              };
                         };

                   };
                // UpdateButtons runs before the filter is built because it refreshes
                // bShowOnlyMyObs from the context, which is used further down.
                ReadDefinition(anObject);
                UpdateButtons(anObject);
                var ed = vx.Entries.Find("Demand");

                // Without a "Demand" entry the method returns and leaves the view's dataset as it
                // was.
                if (ed == null)
                    return;

                var classToBeDisplayed = Cntx.ModelSource.FindClassByName("Demand");
                
                //  Columns that must be retrieved
                var colStr = new AlfaStrArray(ed.ShowProps, ',');
                // Turns bare property names into qualified columns, e.g. "Name,Status" becomes
                // "Demand.Name,Demand.Status", so they are distinct from the Project columns added
                // next.
                colStr.AddPrefix("Demand.");
                var sortStr = new AlfaStrArray(ed.SortProps, ',');
                sortStr.AddPrefix("Demand.");
               
                colStr.Add("Project.Name");
                colStr.Add("Project.Number");

                var sql = new AlfaSql(ed.ClassName, colStr.ToCommaString(), sortStr.ToCommaString());

                // A left join keeps demands that have no project; their Project columns are simply
                // empty.
                sql.Join = "LeftJoin Project ON Demand.AssignedToProject = Project.REFSTR"; 
                
                //search
                string strCond = ""; 
                var strObj = Cntx.GetStrValue(anObject.ContextReference, "NameOrID");

                // When auto wildcards are on and the user typed none, the text is wrapped: "abc"
                // becomes "*abc*". A text that already contains '*' is used as typed.
                if (!string.IsNullOrEmpty(strObj) && Cntx.ModelSource.SearchManager.AutoWildCard && strObj.IndexOf('*') == -1)
                {
                    strObj = "*" + strObj + "*";
                }
               strObj = AlfaSql.GetSqlString(strObj);

                // Conditions use prefix form, with operands listed after the operator. "abc"
                // yields " ( OR  Demand.Name like '*abc*' Demand.ID like '*abc*' ) ", and each
                // group becomes one operand of the final AND.
                if (strObj != "")
                   {
                       strCond += " ( OR ";
                       strCond += " Demand.Name like '" + strObj + "'";
                        strCond += " Demand.ID like '" + strObj + "'";
                       strCond += " ) ";
                    }
                strObj = Cntx.GetStrValue(anObject.ContextReference, "StatusSet");

                var valArr = new AlfaStrArray();
                // The status filter is a text list; each entry becomes an escaped like-operand of
                // one OR group, so any selected status matches.
                valArr.SetFromText(strObj);

                if (valArr.Count > 0)
                {
                    strCond += " ( OR ";
                    for (int i = 0; i < valArr.Count; i++)
                    {
                        strCond += " Demand.Status like '" + AlfaSql.GetSqlString(valArr[i]) + "'";
                    }
                    strCond += " ) ";
                }
             
                strObj = Cntx.GetStrValue(anObject.ContextReference, "StereotypeSet");
                valArr = new AlfaStrArray();
                valArr.SetFromText(strObj);

                //stereotypes are stored by captions in the demand dataset but will be translated to original names thus corresponding sql will update
                if (valArr.Count > 0) 
                {
                    // The filter holds stereotype captions, as shown in the list, so each one is
                    // looked up in the caption table and its internal name is used in the query.
                    // Captions without a match add no operand.
                    var sDataSet = OnGetStereotypeSet();
                    strCond += " ( OR ";
                    for (int i = 0; i < valArr.Count; i++)
                    {
                        for ( int j = 0; j < sDataSet.Count; j++ )
                        {
                            var caption = sDataSet.GetString( j, "Caption" );
                            var orgName = sDataSet.GetString( j, "Name" );

                            if ( caption == valArr[i] )
                            {
                                strCond += " Demand.Stereotype like '" + orgName + "' ";
                            }
                        }

                    }
                    strCond += " ) ";

                }
                strObj = Cntx.GetStrValue(anObject.ContextReference, "ClassificationSet");

                valArr = new AlfaStrArray();
                valArr.SetFromText(strObj);

                if (valArr.Count > 0)
                {
                    strCond += " ( OR ";
                    for (int i = 0; i < valArr.Count; i++)
                    {
                        // Each classification value becomes one operand built by
                        // CommonUtil.GetSearchInTextSql on the Classification text, and all of
                        // them are ORed.
                        strCond += " " + CommonUtil.GetSearchInTextSql("Demand.Classification", valArr[i]) + "";
                    }
                    strCond += " ) ";
                }

                AlfaRefArray roleTypesForConstraining;
                AlfaReference responsibleForConstraining;
                roleTypesForConstraining = Cntx.GetRefArrayValue(anObject.ContextReference, "RoleTypeSet");
                responsibleForConstraining = Cntx.GetRefValue(anObject.ContextReference, "RoleResponsible");


                // The role filter applies only when at least one role type and a responsible are
                // both set; either one alone is ignored.
                if (roleTypesForConstraining.Count > 0 && !responsibleForConstraining.IsEmpty)
                {
                    sql.Join += " InnerJoin Role AS DemandRole ON DemandRole.Object = Demand.REFSTR ";
                    sql.Join += " InnerJoin RoleType AS RoleTypeSet ON RoleTypeSet.RefStr = DemandRole.RoleType ";
                    // The responsible's class decides whether the RoleResponsible alias joins
                    // Person or OrgaUnit.
                    if (responsibleForConstraining.ClassId == Cntx.GetClassId("Person"))
                    {
                        sql.Join += " InnerJoin Person AS RoleResponsible ON DemandRole.Responsible= RoleResponsible.RefStr ";
                    }
                    else if (responsibleForConstraining.ClassId == Cntx.GetClassId("OrgaUnit"))
                    {
                        sql.Join += " InnerJoin OrgaUnit AS RoleResponsible ON DemandRole.Responsible= RoleResponsible.RefStr ";
                    }

                    strCond += " (OR ";
                    // One AND pair per role type: a demand matches if it has a role of any listed
                    // type held by the given responsible.
                    for (int i = 0; i < roleTypesForConstraining.Count; i++)
                    {
                        strCond += " (AND ";
                        strCond += " RoleTypeSet.RefStr like '" + roleTypesForConstraining[i] + "'";
                        strCond += " RoleResponsible.RefStr like '" + responsibleForConstraining + "'";
                        strCond += " ) ";
                    }
                    strCond += " ) ";
                }
                if (bShowOnlyMyObs)
                {
                    var u = Cntx.GetCurrentUser();
                    // With no current user the own-objects filter is silently skipped.
                    if (u != null)
                    {
                        strCond += " Demand.ResponsibleUser contains '" + u.Reference + "'";


                    }
                }
                #region "AffectedObjectSearchCondition"
                AlfaReference affectedObj = Cntx.GetRefValue(anObject.ContextReference, "AffectedObject");
                // The inner join limits rows to demands that have a DemandArch entry, and the
                // condition then requires that entry's Object to contain the chosen reference.
                if (!affectedObj.IsEmpty)
                {
                    //adding InnerJoin to DemandArch.
                    sql.Join = sql.Join + "\r\n" + "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR" + "\r\n";
                    strCond = strCond + " DemandArch.Object CONTAINS '" + affectedObj + "' ";
                };
                #endregion "AffectedObjectSearchCondition"
                #region "RequestingOrgaSearchCondition"
                AlfaReference reqOrgaRef = Cntx.GetRefValue(anObject.ContextReference, "RequestingOrga");
                // An empty reference adds no condition; otherwise RequestingOrganization must
                // contain it.
                if (!reqOrgaRef.IsEmpty)
                    strCond = strCond + " Demand.RequestingOrganization contains '" + reqOrgaRef + "'";
                #endregion "RequestingOrgaSearchCondition"
                #region "DateSearchCondition"
                string sDateMode = Cntx.GetStrValue(anObject.ContextReference, "DateSrchMode");

                DateTime fromDate = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");

                // DateTime.MinValue counts as no date. Both a mode and a date are needed, and a
                // mode string not listed below adds no condition.
                if ((sDateMode != "" && fromDate != DateTime.MinValue))
                {
                    String curDate = Cntx.GetDateSqlString(fromDate);

                    // Comparisons are strict, so a demand whose date equals the chosen date
                    // matches neither Before nor After.
                    if (sDateMode == "Target Date Before")
                        strCond = strCond + " Demand.TargetDate < '" + curDate + "' ";
                    else if (sDateMode == "Target Date After")
                        strCond = strCond + " Demand.TargetDate > '" + curDate + "' ";
                    else if (sDateMode == "Creation Date Before")
                        strCond = strCond + " Demand.CREATION_DATE < '" + curDate + "' ";
                    else if (sDateMode == "Creation Date After")
                        strCond = strCond + " Demand.CREATION_DATE > '" + curDate + "' ";

                }
                #endregion "DateSearchCondition"


                // With no filters at all, Where is left unset and every demand permitted by the
                // mandates is returned.
                if (strCond != "")
                    sql.Where = "(AND " + strCond + " )";

                // The Role and DemandArch inner joins can produce several rows for one demand;
                // UniqueRows asks for distinct rows.
                sql.UniqueRows = true;
                // The current user's mandate mask further limits which demands are returned.
                sql.Mandates = Cntx.UserMandateMask;
                var newDataSet = Cntx.GetDataSet(sql);

                #region"ProjectCol"
                //Modify the Dataset column for project 
                //because for multivalue colum '.' should not be merged 
                newDataSet.JoinColumns("Project.Name,Project.Number", "Project.Name", " " );
                #endregion "ProjectCol"

                //  Adding information to dataset 
                newDataSet.Info = new AlfaDataSetInfo();
                // The fixed-column count comes from the view definition read in ReadDefinition.
                newDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                //  Creating column information
                for (int i = 0; i < newDataSet.Columns.Count; i++)
                {
                    // Every column is "Class.Property", so index 0 gives the class and index 1 the
                    // property used for caption and width.
                    var colArr = new AlfaStrArray(newDataSet.Columns[i], '.');
                    var myClass = Cntx.ModelSource.FindClassByName(colArr[0]);
                    var myProp = myClass.GetProperty(colArr[1]);

                    // The merged project column is captioned with the Project class caption
                    // instead of a property caption, since it now shows both name and number.
                    if (newDataSet.Columns[i] == "Project.Name")
                        newDataSet.Info.CreateColInfo(CommonUtil.GetClassTrCaption(myClass), i, AlfaDataSet.GetDataSetColDefaultWidth(myProp));
                    else
                        newDataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(myClass, myProp, true), i, AlfaDataSet.GetDataSetColDefaultWidth(myProp));

                }

                // Internal stereotype names in the result are replaced by their display captions
                // before the dataset is handed to the view.
                CommonUtil.TranslateStereotype(Cntx, newDataSet , "Demand.Stereotype");
                anObject.DataSet = newDataSet;
            }
            catch (Exception ex2)
            {
                anObject.ErrorState.Set(ex2, AppError.Error);
            }
        }
        
        //==========================================================================
        ///<summary>
        /// Logic to be executed onCreateInstance
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only this action is handled here; any other create action falls through to the base
            // handler.
            if (anInfo.Name == "AssignToNewProject")
            {
                var relSourceObjects = anObject.GetSelection();
                var objDataSet = Cntx.GetDataSet(relSourceObjects, "ID,Name,Status,AssignedToProject", "");
                // The references are taken back from the dataset so that index i matches row i of
                // objDataSet, which the AssignedToProject check below reads.
                relSourceObjects = objDataSet.GetRowsReferences();
                // Every demand is checked before any relation is added, so a failure leaves no
                // demand assigned.
                for (int i = 0; i < relSourceObjects.Count; i++)
                {
                    if (!Cntx.RightsManager.HasEditRights(relSourceObjects[i]))
                        throw new AlfaSolutionException(SolTr.Translate( "You do not have the access permissions required for the selected demand and therefore you cannot assign it to a project."));
                    // A demand that already has a project stops the whole action, and the message
                    // names it by ID and Name.
                    if (!objDataSet.GetReference(i, "AssignedToProject").IsEmpty)
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("The demand {0} has already been assigned to a project "),objDataSet.GetCombinedString(i, "ID,Name", " ", true)));
                }
                for (int i = 0; i < relSourceObjects.Count; i++)
                    Cntx.AddRelation(relSourceObjects[i], "AssignedToProject", anInfo.Reference);

                return;
            }
            base.OnCreateInstance(anObject, anInfo);
        }
        
        //==========================================================================
        ///<summary>
        /// Logic to be executed onDuplicateInstance
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
 
        }
        
        //==========================================================================
        ///<summary>
        /// Logic to be executed onAddInstance
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        { 
            // This is the same assignment as in OnCreateInstance, but with an existing project.
            // The same rules apply.
            if (anInfo.Name == "AssignToExistingProject")
            {
                var relSourceObjects = anObject.GetSelection();
                var objDataSet = Cntx.GetDataSet(relSourceObjects, "ID,Name,Status,AssignedToProject", "");
                // Same realignment as in OnCreateInstance: reference i must belong to dataset row
                // i.
                relSourceObjects = objDataSet.GetRowsReferences();
                for (int i = 0; i < relSourceObjects.Count; i++)
                {
                    if (!Cntx.RightsManager.HasEditRights(relSourceObjects[i]))
                        throw new AlfaSolutionException(SolTr.Translate( "You do not have the access permissions required for the selected demand and therefore you cannot assign it to a project."));
                    if (!objDataSet.GetReference(i, "AssignedToProject").IsEmpty)
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("The demand {0} has already been assigned to a project "), objDataSet.GetCombinedString(i, "ID,Name", " ", true)));
                }
                for (int i = 0; i < relSourceObjects.Count; i++)
                    Cntx.AddRelation(relSourceObjects[i], "AssignedToProject", anInfo.Reference);

                return;
            }
             
            base.OnAddInstance(anObject, anInfo);
        }

        //##########################################################################
        ///<summary>
        /// Logic to be executed onDetachInstance
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnDetachInstance(anObject, anInfo);
        }
        
        //==========================================================================
        ///<summary>
        /// Logic to be executed onDeleteInstance
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            base.OnDeleteInstance(anObject, anInfo);
        }

        //==========================================================================
        ///<summary>
        /// Logic to be executed onBeforeNavigate
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
 
         }
        
        //==========================================================================
        ///<summary>
        /// Logic to be executed onBeforeEdit
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
             base.OnBeforeEdit(anObject, anInfo);
        }
        
        //==========================================================================
        ///<summary>
        /// Logic to be executed onExecuteAction
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base handler runs first for every action; the toggles below are handled in
            // addition to it.
            base.OnExecuteAction(anObject, anInfo);
            try
            {
                switch (anInfo.Name)
                {
                    case "ShowClipBoardObjects":
                        // The new context value is the opposite of the button's current check
                        // state, so each click flips it. UpdateContextInstance refreshes the view,
                        // and the next OnGetData reads the value back through
                        // SetButtonCheckStates.
                        Cntx.PutValue(anObject.ContextReference, "ShowClipBoardObjects", !anObject.GetButtonCheckState("ShowClipBoardObjects"));
                        anObject.View.UpdateContextInstance();
                        break;
                    case "ShowOnlyMyObjects":
                        Cntx.PutValue(anObject.ContextReference, "ShowOnlyMyObjects", !anObject.GetButtonCheckState("ShowOnlyMyObjects"));
                        anObject.View.UpdateContextInstance();
                        break;
                    case "ShowRetiredObjects":
                        Cntx.PutValue(anObject.ContextReference, "ShowRetiredObjects", !anObject.GetButtonCheckState("ShowRetiredObjects"));
                        anObject.View.UpdateContextInstance();
                        break;
                }
            }
            catch (Exception ex2)
            {
                anObject.ErrorState.Set(ex2, AppError.Error);
            }

        }

        //==========================================================================
        ///<summary>
        /// Logic to be executed onGetSelector
        ///</summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selector is limited to the default project stereotype only when OnGetData
                // has already found one; otherwise the selector is left unrestricted.
                if (anInfo.Name == "AssignToExistingProject" && !string.IsNullOrEmpty(prjStereotype))
                {
                    anObject.Globals["SelectorStereotype"] = prjStereotype;
                }
            }
            catch (Exception ex2)
            {
                anObject.ErrorState.Set(ex2, AppError.Error);
            }
        }

        /// <summary>
        /// Update button visibility and class names
        /// </summary>
        /// <param name="anObject"></param>
        private void UpdateButtons(AlfaPresentationObject anObject)
        {
            // Without a default project stereotype, demands cannot be assigned, so both buttons
            // are disabled.
            if (prjStereotype == "")
            {
                anObject.EnableButton("AssignToExistingProject", false);
                anObject.EnableButton("AssignToNewProject", false);
                
            }
            else
            {
                var button = anObject.FindButtonByName("AssignToExistingProject");
                if (button != null)
                {
                    // The class name takes the form "Project:<stereotype>", so a new or selected
                    // project is of the default stereotype for demands.
                    button.ClassName = "Project:" + prjStereotype;
                }
                button = anObject.FindButtonByName("AssignToNewProject");
                if (button != null)
                {
                    button.ClassName = "Project:" + prjStereotype;
                }
            }

            // This refreshes bShowOnlyMyObs, which OnGetData reads later in the same call to build
            // its filter.
            SetButtonCheckStates(anObject);
            // Uses demMngr, which OnGetData creates before calling this method.
            demMngr.UpdateCreateButton(anObject, "");
        }

        #region ButtonState

        /// <summary>
        /// Set the state of the buttons that can be turned on and off
        /// </summary>
        /// <param name="anObject"></param>
        private void SetButtonCheckStates(AlfaPresentationObject anObject)
        { 
            // The context instance holds each toggle's value; the field and the button check state
            // are both set from it, so they always agree after this call.
            bShowOnlyMyObs = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyMyObjects");
            anObject.SetButtonCheckState("ShowOnlyMyObjects", bShowOnlyMyObs);

            bShowClipBoardObjs = Cntx.GetBoolValue(anObject.ContextReference, "ShowClipBoardObjects");
            anObject.SetButtonCheckState("ShowClipBoardObjects", bShowClipBoardObjs);
        }

        #endregion ButtonState
    }
}

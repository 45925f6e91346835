/*
 * Lists the demands assigned to the project and adds tree sections below them. One section holds
 * the parent project's input demands, one its resulting (output) demands, and one the demands of
 * subordinate projects. OnGetData picks the demand class from the project type: "Baseline" and
 * "Scenario" projects use ScenarioDemand, and all others use Demand. It stores that choice in
 * demClassName, which CheckButtons and OnAddInstance then read. The remaining handlers maintain
 * the AssignedToProject and ProjectCreator relations that the queries depend on, so a fetch must
 * happen before adding demands or updating the buttons.
 */
using System;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_InputDemands : ObjectRelationDataSet
    {
        /// <summary>
        /// Created on the first data fetch and created again when a later fetch needs another
        /// demand class name.
        /// </summary>
        private DemandManager demMngr = null;
        /// <summary>
        /// OnGetData resets this on every fetch. OnAddInstance acts on the value left by the most
        /// recent fetch.
        /// </summary>
        private string demClassName = "Demand";

        public PRJ_InputDemands()
        { }

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            base.OnInitObject(anObject);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // set override properties
                ReadDefinition(anObject);

                // Set class properties
                AlfaClassEntry inDemandsConfig = vx.Entries.Find("Demand");
                // Without a "Demand" configuration entry, the method returns without setting a
                // data set. That entry supplies the column and sort lists even when the class in
                // use is ScenarioDemand.
                if (inDemandsConfig == null)
                    return;

                // The class name is reset here so that a previous scenario project does not carry
                // over to a project of another type.
                demClassName = "Demand";

                // νεα - σχέδια εφαρμογής
                string projectType = Cntx.GetStrValue(anObject.BaseReference, "Type");
                if (projectType == "Baseline" || projectType == "Scenario")
                {
                    demClassName = "ScenarioDemand";
                }

                // The manager is rebuilt only when it is missing or was set up for the other
                // class. Repeated fetches for the same class reuse it.
                if (demMngr == null || demMngr.DemandClassName != demClassName)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.DemandClassName = demClassName;
                    demMngr.Init();
                }

                // CheckButtons calls into demMngr, so it has to run after the manager has been
                // created above.
                CheckButtons(anObject);

                // The configured columns get the class prefix, and ProjectCreator is appended to
                // mark locally created demands. For example, "Name,Status" with ScenarioDemand
                // becomes
                // "ScenarioDemand.Name,ScenarioDemand.Status,ScenarioDemand.ProjectCreator".
                AlfaStrArray inSqlCols = new AlfaStrArray(inDemandsConfig.ShowProps, ',');
                inSqlCols.AddPrefix(demClassName + ".");
                inSqlCols.Add(demClassName + ".ProjectCreator");

                AlfaStrArray inSortCols = new AlfaStrArray(inDemandsConfig.SortProps, ',');
                inSortCols.AddPrefix(demClassName + ".");

                AlfaSql inSql = new AlfaSql(demClassName, inSqlCols.ToCommaString(), inSortCols.ToCommaString());
                // A left join keeps demands that have no creator project.
                inSql.Join = String.Format("LEFTJOIN Project ON {0}.ProjectCreator = Project.REFSTR", demClassName);
                inSql.Where = String.Format("{0}.AssignedToProject = '{1}'", demClassName, anObject.BaseReference);

                AlfaDataSet ds = Cntx.GetDataSet(inSql);
                ds.IsSortable = false;
                // Every fetched row starts as "OwnDemand". The loop below changes rows with a
                // creator project to "LocalDemand".
                ds.SetRowsCategory("OwnDemand");

                // set parent creator columns
                for (int i = 0; i < ds.Count; i++)
                {
                    if (!ds.GetReference(i, demClassName + ".ProjectCreator").IsEmpty)
                    {
                        ds[i].Category = "LocalDemand";
                    }
                }
                // set info
                ds.RemoveColumn(demClassName + ".ProjectCreator");
                ds.Columns.Set(new AlfaStrArray(inDemandsConfig.ShowProps, ','));
                ds.SortColumns.Set(new AlfaStrArray(inDemandsConfig.SortProps, ','));
                
                // Captions are always looked up on the Demand class, also for ScenarioDemand, by
                // matching each column name to a property.
                AlfaClass cls = Cntx.ModelSource.FindClassByName("Demand");
                ds.Info = new AlfaDataSetInfo();
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    AlfaProperty prop = cls.GetProperty(ds.Columns[i]);
                    ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i);
                }

                // parent project demands sub category
                var refParent = Cntx.GetRefValue(anObject.BaseReference, "Parent");
                if (!refParent.IsEmpty)
                {
                    inSql = new AlfaSql(demClassName, inSqlCols.ToCommaString(), inSortCols.ToCommaString());
                    inSql.Join = String.Format("LEFTJOIN Project ON {0}.ProjectCreator = Project.REFSTR", demClassName);
                    inSql.Where = String.Format("{0}.AssignedToProject = '{1}'", demClassName, refParent);
                    // Unlike the own and subordinate queries, both parent queries are restricted
                    // by the user's mandate mask.
                    inSql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet parentDs = Cntx.GetDataSet(inSql);

                    // remove one which are displayed in own project demands
                    parentDs.RemoveColumn(demClassName + ".ProjectCreator");                  
                    // The loop runs backwards because rows are removed by index while it runs.
                    for (int i = parentDs.Count - 1; i >= 0; i--)
                    {
                        // A parent input demand that is already in the project's own list is
                        // dropped, so it is shown only once.
                        if (ds.Rows.IndexOf(parentDs[i].Reference) != -1)
                            parentDs.Rows.RemoveAt(i);
                        else
                            parentDs[i].Category = "ParentDemand";
                    }

                    if (parentDs.Count > 0)
                    {
                        ds.IsTree = true;
                        ds.Info.TreeLevel = 2;

                        // The section header cannot be navigated, holds its translated title in
                        // the first column and carries a fixed reference. It is added after the
                        // own rows, so the section appears below them.
                        AlfaDataSetRow parentRow = ds.AddEmptyRow();
                        parentRow.CanNavigate = false;
                        ds[ds.Count - 1][0].Set(SolTr.Translate("Parent Input Demands"));
                        ds[ds.Count - 1].Reference = new AlfaReference(9999, 1);
                        parentRow.AddRows(parentDs.Rows);
                    }


                    // add parent project output demands as linked demands
                    inSql = new AlfaSql(demClassName, inSqlCols.ToCommaString(), inSortCols.ToCommaString());
                    inSql.Join = String.Format("LEFTJOIN Project ON {0}.ProjectCreator = Project.REFSTR", demClassName);
                    inSql.Where = String.Format("{0}.OutputOfProject = '{1}'", demClassName, refParent);
                    inSql.Mandates = Cntx.UserMandateMask;
                    parentDs = Cntx.GetDataSet(inSql);

                    // mark ones which are displayed in own project demands
                    parentDs.RemoveColumn(demClassName + ".ProjectCreator");
                    // Here the duplicates are kept instead of removed. A demand already in the own
                    // list is marked "ParentDemand_1" and drawn in dark grey.
                    for (int i = parentDs.Count - 1; i >= 0; i--)
                    {
                        if (ds.Rows.IndexOf(parentDs[i].Reference) != -1)
                        {
                            parentDs[i].Category = "ParentDemand_1";
                            parentDs[i].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.DarkGray);
                        }
                        else
                        {
                            parentDs[i].Category = "ParentDemand";
                        }
                    }

                    if (parentDs.Count > 0)
                    {
                        ds.IsTree = true;
                        ds.Info.TreeLevel = 2;

                        AlfaDataSetRow parentRow = ds.AddEmptyRow();
                        parentRow.CanNavigate = false;
                        ds[ds.Count - 1][0].Set(SolTr.Translate("Parent Resulting Demands"));
                        ds[ds.Count - 1].Reference = new AlfaReference(9999, 2);
                        parentRow.AddRows(parentDs.Rows);
                    }
                }

                // subordate project demands sub category
                inSql = new AlfaSql(demClassName, inSqlCols.ToCommaString(), inSortCols.ToCommaString());
                // An inner join on AssignedToProject picks demands of every project whose Parent
                // is the current project.
                inSql.Join = String.Format("INNERJOIN Project ON {0}.AssignedToProject = Project.REFSTR", demClassName);
                inSql.Where = String.Format("Project.Parent = '{0}'", anObject.BaseReference);
                AlfaDataSet childDs = Cntx.GetDataSet(inSql);
                childDs.RemoveColumns(demClassName + ".ProjectCreator");

                if (childDs.Count > 0)
                {
                    childDs.SetRowsCategory("ChildDemand");
                    ds.IsTree = true;
                    ds.Info.TreeLevel = 2;

                    AlfaDataSetRow childRow = ds.AddEmptyRow();
                    childRow.CanNavigate = false;
                    ds[ds.Count - 1][0].Set(SolTr.Translate("Subordinate Input Demands"));
                    ds[ds.Count - 1].Reference = new AlfaReference(9999, 3);
                    childRow.AddRows(childDs.Rows);
                }

                // The tree type and the stereotype translation are set once, after all sections
                // have been added.
                ds.TreeInfoType = DSTreeInfoType.RowId;
                CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
                anObject.DataSet = ds;
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only the two create actions link the new demand. It is both assigned to and created
            // by the current project.
            string actionName = anInfo.Name;
            if (actionName == "CreateScenarioDemand" || actionName == "CreateDemand")
            {
                Cntx.AddRelation(anInfo.Reference, "AssignedToProject", anObject.BaseReference);
                Cntx.AddRelation(anInfo.Reference, "ProjectCreator", anObject.BaseReference);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // This list names the attributes copied from a base demand into a new
                // ScenarioDemand.
                string attribsToCopy = "ID,Name,Description,Status,StatusHistory,Documents,ResponsibleOrganization,CREATION_DATE,CREATION_USER,LAST_UPDATE_USER,LAST_UPDATE,Color,ForeColor,Icon,ResponsibleUser,ResponsibleUserGroups,Classification,Priority,RequestingOrganization,Goals,Benefits,TargetDate,Stereotype";
                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    // In scenario mode, each added demand is copied into a new ScenarioDemand that
                    // points back to it through BaseDemand. The original stays unchanged.
                    // References that resolve to no instance are skipped. In the other mode, the
                    // selected demand itself is assigned to the project.
                    if (demClassName == "ScenarioDemand")
                    {
                        AlfaInstance demInst = Cntx.GetInstance(anInfo.RefBlock[i]);
                        if (demInst != null)
                        {
                            AlfaInstance scnDemInst = Cntx.CreateInstance("ScenarioDemand");
                            Cntx.ModelSource.CopyInstance(demInst, scnDemInst, attribsToCopy);
                            Cntx.ModelSource.CopyInstancePublicProperties(demInst, scnDemInst);
                            scnDemInst.PutValue("BaseDemand", demInst.Reference);
                            scnDemInst.PutValue("AssignedToProject", anObject.BaseReference);
                        }
                    }
                    else
                    {
                        Cntx.AddRelation(anInfo.RefBlock[i], "AssignedToProject", anObject.BaseReference);
                    }
                }
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the assignment is removed. A ProjectCreator relation to this project
                // remains.
                Cntx.RemoveRelation(anInfo.Reference, "AssignedToProject", anObject.BaseReference);
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For each selected demand, a demand that already has a creator also gets this
                // project added as creator, and every one of them is assigned to the project. The
                // early return keeps the base handler from also processing this action.
                if (anInfo.Name == "AddParentDemands")
                {
                    AlfaRefArray selDems = anObject.GetSelection();
                    for (int i = 0; i < selDems.Count; i++)
                    {
                        if (!Cntx.GetRefValue(selDems[i], "ProjectCreator").IsEmpty)
                        {
                            Cntx.AddRelation(selDems[i], "ProjectCreator", anObject.BaseReference);
                        }
                        Cntx.AddRelation(selDems[i], "AssignedToProject", anObject.BaseReference);
                    }
                    return;
                }
                base.OnExecuteAction(anObject, anInfo);
            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {

                // The selector offers only Demand instances that are not yet assigned to any
                // project.
                anInfo.SelectorInfo.AddClassSql("Demand", "AssignedToProject IS NULL");

            }
            catch (Exception excp)
            {
                anObject.ErrorState.Set(excp, AppError.Error);
            }
        }

        private void CheckButtons(AlfaPresentationObject anObject)
        {
            // In Demand mode, CreateDemand is shown and CreateScenarioDemand is hidden. In
            // ScenarioDemand mode it is the reverse. Buttons that do not exist are ignored.
            bool showBaseline = demClassName == "Demand";

            AlfaButton button2 = null;
            button2 = anObject.FindButtonByName("CreateDemand");
            if (button2 != null)
            {
                button2.Visible = showBaseline;
            }

            button2 = anObject.FindButtonByName("CreateScenarioDemand");
            if (button2 != null)
            {
                button2.Visible = !showBaseline;
            }
            
            demMngr.UpdateCreateButton(anObject, "");
        } // end of CheckButtons
    } // end of PRJ_InputDemands
}

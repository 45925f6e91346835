/*
 * Builds an overview table of the TacticalBusinessSupport rows that belong to the master plan in
 * the base reference, and prepares multi-editing of selected rows. OnGetData joins each support's
 * Object, XObject and YObject to their possible classes, then collapses the joined name columns
 * into three display columns chosen by class id. It then drops raw columns, sorts, and sets
 * captions. OnBeforeEdit stores the selection in Globals and opens a temporary instance prefilled
 * from the first selected row. CreateBusinessSupportDataSetForMultiEdit reads the Object, XObject,
 * YObject and prefixed property columns that OnGetData produces, so both depend on the same column
 * names.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMP_TBSOverview : ObjectRelationDataSet
    {
        public ITMP_TBSOverview()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                ReadDefinition(anObject);

                // Column names come from GetDataSetColumns, split on commas and joined with
                // StartDate, EndDate, Status and Relevance. Every name is then prefixed; for
                // example, Status becomes TacticalBusinessSupport.Status.
                AlfaStrArray props = new AlfaStrArray(vx.GetDataSetColumns(), ',');
                AlfaStrArray propsExtended = new AlfaStrArray("StartDate,EndDate,Status,Relevance", ',');
                props.Adjoin(propsExtended);
                string prefix = "TacticalBusinessSupport.";
                props.AddPrefix(prefix);

                // The fixed select list holds the raw reference columns and every candidate name
                // column, followed by the prefixed props. The same prefixed names are matched
                // against columns later when captions are set.
                AlfaSql aAlfaSql = new AlfaSql("TacticalBusinessSupport", "TacticalBusinessSupport.Object,TacticalBusinessSupport.XObject,TacticalBusinessSupport.YObject," +
                    "Application.Name,Application.Version,ICTObject.Name,ICTObjectVirtual.Name,ORGPROVIDER.Name,SystemBuildingBlock.Name,BusinessProcess.LevelID,BusinessProcess.Name,Domain.LevelID,Domain.Name,OrgaUnit.Name,MarketProduct.Name," + props.ToCommaString(), "");
                // Object may point at Application, ICTObject, ICTObjectVirtual, OrgaUnit or
                // SystemBuildingBlock. That OrgaUnit join is aliased ORGPROVIDER because OrgaUnit
                // is joined a second time for YObject. XObject may point at BusinessProcess or
                // Domain, and YObject at OrgaUnit or MarketProduct. Left joins keep a support row
                // even when only one candidate matches.
                aAlfaSql.Join = "LeftJoin Application ON TacticalBusinessSupport.Object = Application.RefStr" +
                                "\r\nLeftJoin ICTObject ON TacticalBusinessSupport.Object = ICTObject.RefStr" +
                                "\r\nLeftJoin ICTObjectVirtual ON TacticalBusinessSupport.Object = ICTObjectVirtual.RefStr" +
                                "\r\nLeftJoin OrgaUnit AS ORGPROVIDER ON TacticalBusinessSupport.Object = ORGPROVIDER.RefStr" +
                                "\r\nLeftJoin SystemBuildingBlock ON TacticalBusinessSupport.Object = SystemBuildingBlock.RefStr" +
                                "\r\nLeftJoin BusinessProcess ON TacticalBusinessSupport.XObject = BusinessProcess.RefStr" +
                                "\r\nLeftJoin Domain ON TacticalBusinessSupport.XObject = Domain.RefStr" +
                                "\r\nLeftJoin OrgaUnit ON TacticalBusinessSupport.YObject = OrgaUnit.RefStr" +
                                "\r\nLeftJoin MarketProduct ON TacticalBusinessSupport.YObject = MarketProduct.RefStr";
                aAlfaSql.Where = "TacticalBusinessSupport.ITMasterPlan Contains '" + anObject.BaseReference?.ToString() + "'";

                AlfaDataSet dataSet = Cntx.GetDataSet(aAlfaSql);
                // These three display columns are filled row by row in the loop below.
                dataSet.AddColumn("Object", AlfaValueType.String, true);
                dataSet.AddColumn("XObject", AlfaValueType.String, true);
                dataSet.AddColumn("YObject", AlfaValueType.String, true);

                var appClassID = Cntx.GetClassId("Application");
                var ictClassID = Cntx.GetClassId("ICTObject");
                var ictVObjClassID = Cntx.GetClassId("ICTObjectVirtual");
                var businessClassID = Cntx.GetClassId("BusinessProcess");
                var orgClassID = Cntx.GetClassId("OrgaUnit");
                var sbbClassID = Cntx.GetClassId("SystemBuildingBlock");

                // The Object text depends on the referenced class. An application shows name and
                // version joined by a space, for example Billing 3.0, while the other classes show
                // just the name. An Object of any unlisted class leaves the column unset.
                for (int i = 0; i < dataSet.Count; i++)
                {
                    var objectRef = dataSet.GetReference(i, "TacticalBusinessSupport.Object");
                    if (objectRef.ClassId == appClassID)
                    {
                        dataSet.PutValue(i, "Object", dataSet.GetCombinedString(i, "Application.Name,Application.Version", " ", true));
                    }
                    if (objectRef.ClassId == ictClassID)
                    {
                        dataSet.PutValue(i, "Object", dataSet.GetString(i, "ICTObject.Name"));
                    }
                    if (objectRef.ClassId == ictVObjClassID)
                    {
                        dataSet.PutValue(i, "Object", dataSet.GetString(i, "ICTObjectVirtual.Name"));
                    }
                    if (objectRef.ClassId == orgClassID)
                    {
                        dataSet.PutValue(i, "Object", dataSet.GetString(i, "ORGPROVIDER.Name"));
                    }
                    if (objectRef.ClassId == sbbClassID)
                    {
                        dataSet.PutValue(i, "Object", dataSet.GetString(i, "SystemBuildingBlock.Name"));
                    }
                    // XObject and YObject use if/else. Anything that is not a BusinessProcess is
                    // shown from the Domain columns, so level 2.1 and name Sales give 2.1 Sales.
                    // Anything that is not an OrgaUnit is shown as a MarketProduct name.
                    if (dataSet.GetReference(i, "TacticalBusinessSupport.XObject").ClassId == businessClassID)
                    {
                        dataSet.PutValue(i, "XObject", dataSet.GetCombinedString(i, "BusinessProcess.LevelID,BusinessProcess.Name", " ", true));
                    }
                    else
                    {
                        dataSet.PutValue(i, "XObject", dataSet.GetCombinedString(i, "Domain.LevelID,Domain.Name", " ", true));
                    }
                    if (dataSet.GetReference(i, "TacticalBusinessSupport.YObject").ClassId == orgClassID)
                    {
                        dataSet.PutValue(i, "YObject", dataSet.GetString(i, "OrgaUnit.Name"));
                    }
                    else
                    {
                        dataSet.PutValue(i, "YObject", dataSet.GetString(i, "MarketProduct.Name"));
                    }

                }

                // This drops the raw reference columns and the Object name columns for Application
                // and ICTObject. The ORGPROVIDER, SystemBuildingBlock, BusinessProcess, Domain,
                // OrgaUnit and MarketProduct name columns are not in this list and remain.
                dataSet.RemoveColumns("TacticalBusinessSupport.Object,TacticalBusinessSupport.XObject,TacticalBusinessSupport.YObject," +
                    "Application.Name,Application.Version,ICTObject.Name,ICTObjectVirtual.Name");

                // The sort keys are all remaining columns, taken in column order.
                dataSet.SortColumns.Set(dataSet.Columns);
                dataSet.Sort();

                dataSet.Info = new AlfaDataSetInfo()
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };

                // The three computed display columns get fixed translated captions, located by
                // name because their position depends on the columns kept above.
                dataSet.Info.CreateColInfo(SolTr.Translate("Business Support Provider"), dataSet.Columns.IndexOf("Object"));
                dataSet.Info.CreateColInfo(SolTr.Translate("Business Process / Domain"), dataSet.Columns.IndexOf("XObject"));
                dataSet.Info.CreateColInfo(SolTr.Translate("Organization / Market Product"), dataSet.Columns.IndexOf("YObject"));
                // The prefix is stripped so each prop can be looked up on the
                // TacticalBusinessSupport class. Names that are not properties of that class, or
                // whose column is missing, get no caption from this loop.
                AlfaClass cls = Cntx.ModelSource.FindClassByName("TacticalBusinessSupport");
                for (int i = 0; i < props.Count; i++)
                {
                    string propName = props[i].Replace(prefix, "");
                    AlfaProperty property = cls.GetProperty(propName);
                    if (property != null)
                    {
                        int colInd = dataSet.Columns.IndexOf(props[i]);
                        if (colInd >= 0)
                        {
                            dataSet.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, property, true), colInd);
                        }
                    }
                }

                ((PageableDataSetBasedPO)anObject).DataSet = dataSet;
            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // BS_MultiEdit edits several selected supports at once. Every other action goes to
                // the base handler.
                if (anInfo.Name == "BS_MultiEdit")
                {
                    // With no data loaded, the action returns silently. An empty selection throws,
                    // and the message ends up in ErrorState.
                    if (((PageableDataSetBasedPO)anObject).DataSet == null) return;
                    if (((PageableDataSetBasedPO)anObject).DataSet.Selection.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("No business supports have been selected."));
                    }
                    // The whole selection is kept in Globals under BSP_References so it can be
                    // read through that key.
                    anObject.Globals["BSP_References"] = ((PageableDataSetBasedPO)anObject).DataSet.Selection;

                    AlfaClass clsBusinessSupport = Cntx.ModelSource.FindClassByName("CntxBusinessSupport");
                    // A temporary CntxBusinessSupport instance is prefilled with StartDate,
                    // EndDate, ObjectState and Relevance from the first selected support only. It
                    // becomes the edited instance, shown in the BSP_Tactical_MultiEditor view.
                    AlfaInstance tmpInstance = Cntx.ModelSource.CreateTmpInstance(clsBusinessSupport);
                    AlfaInstance srcInstance = Cntx.GetInstance(((PageableDataSetBasedPO)anObject).DataSet.Selection[0]);
                    Cntx.ModelSource.CopyInstance(srcInstance, tmpInstance, "StartDate,EndDate,ObjectState,Relevance");

                    anInfo.Instance = tmpInstance;
                    anInfo.View = "BSP_Tactical_MultiEditor";
                }
                else
                {
                    base.OnBeforeEdit(anObject, anInfo);
                }
            }
            catch (Exception E)
            {
                anObject.ErrorState.Set(E, AppError.Error);
            }
        }

        /// <summary>
        /// Builds a data set of the selected rows the user may edit, one row per support reference.
        /// It stores the result in Globals under BSP_DataSet and points anInfo.Reference at its
        /// first row.
        /// </summary>
        private void CreateBusinessSupportDataSetForMultiEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            if (((PageableDataSetBasedPO)anObject).DataSet == null || ((PageableDataSetBasedPO)anObject).DataSet.Count == 0) return;

            AlfaDataSet newDataSet = Cntx.CreateDataSet("", "");

            newDataSet.AddColumn("Name", AlfaValueType.String, false);
            newDataSet.AddColumn("StartDate", AlfaValueType.Date, false);
            newDataSet.AddColumn("EndDate", AlfaValueType.Date, false);
            newDataSet.AddColumn("Status", AlfaValueType.String, false);
            newDataSet.AddColumn("Relevance", AlfaValueType.String, false);

            for (int i = 0; i < ((PageableDataSetBasedPO)anObject).DataSet.Count; i++)
            {
                // Unselected rows and rows without edit rights are skipped, so the result can hold
                // fewer rows than the selection.
                if (!((PageableDataSetBasedPO)anObject).DataSet[i].IsSelected) continue;
                if (!Cntx.RightsManager.HasEditRights(((PageableDataSetBasedPO)anObject).DataSet[i].Reference)) continue;//Check access right
                newDataSet.AddEmptyRow(((PageableDataSetBasedPO)anObject).DataSet[i].Reference);

                // The breadcrumb joins Object, XObject and YObject with " / ", for example Billing
                // / 2.1 Sales / Finance.
                string breadcrumb = ((PageableDataSetBasedPO)anObject).DataSet.GetCombinedString(i, "Object,XObject,YObject", " / ", true);
                // Count - 1 addresses the row just appended by AddEmptyRow.
                newDataSet.PutValue(newDataSet.Count - 1, "Name", breadcrumb);
                newDataSet.PutValue(newDataSet.Count - 1, "StartDate", ((PageableDataSetBasedPO)anObject).DataSet.GetDate(i, "TacticalBusinessSupport.StartDate"));
                newDataSet.PutValue(newDataSet.Count - 1, "EndDate", ((PageableDataSetBasedPO)anObject).DataSet.GetDate(i, "TacticalBusinessSupport.EndDate"));
                newDataSet.PutValue(newDataSet.Count - 1, "Status", ((PageableDataSetBasedPO)anObject).DataSet.GetString(i, "TacticalBusinessSupport.Status"));
                newDataSet.PutValue(newDataSet.Count - 1, "Relevance", ((PageableDataSetBasedPO)anObject).DataSet.GetString(i, "TacticalBusinessSupport.Relevance"));
            }

            newDataSet.Info = new AlfaDataSetInfo();
            // The Name column is captioned with the class caption of the first row's reference.
            newDataSet.Info.CreateColInfo(Cntx.GetClassCaption(newDataSet[0].Reference), newDataSet.GetColIndex("Name"), 60);
            newDataSet.Info.CreateColInfo(SolTr.Translate("Start Date"), newDataSet.GetColIndex("StartDate"), 10);
            newDataSet.Info.CreateColInfo(SolTr.Translate("End Date"), newDataSet.GetColIndex("EndDate"), 10);
            newDataSet.Info.CreateColInfo(SolTr.Translate("Status"), newDataSet.GetColIndex("Status"), 10);
            newDataSet.Info.CreateColInfo(SolTr.Translate("Relevance"), newDataSet.GetColIndex("Relevance"), 10);

            anObject.Globals["BSP_DataSet"] = newDataSet;

            anInfo.Reference = newDataSet[0].Reference;
        }
    }
}

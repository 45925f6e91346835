/*
 * Builds one grid of the IT strategy maps and IT master plan maps that reference the presentation
 * object's base object. Each map class is queried with the show properties both classes share,
 * four hidden reference columns, and the owner and folder names. A map class is filtered to the
 * current strategy or master plan when the context names one, then cut down to rows whose
 * reference column for the base object's class contains that object. Each non-empty result gets a
 * bold translated heading row, and the master plan rows are appended under the strategy rows.
 * Column names are then cut to their last dotted segment before captions and widths are set.
 */
using System;
using PrideRen;
using MibeNor;
using AlfaCore;
using QuanoLix;
using ITPlan;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectITMapsReport : ObjectRelationDataSet
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectITMapsReport"/> class
        /// </summary>
        public ObjectITMapsReport()
          : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The class name decides which hidden reference column is checked for each row:
                // BusinessProcess uses XObjects1, Domain uses XObjects2, OrgaUnit uses YObjects1
                // and MarketProduct uses YObjects2.
                string cname = Cntx.GetClassName(anObject.BaseReference);
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // An empty ITStrategy or ITMasterPlan reference in the context adds no Where
                // clause to the matching query, so maps of every strategy or master plan are read
                // and only the object filter below applies.
                AlfaReference currentITStrategy = Cntx.GetRefValue(anObject.ContextReference, "ITStrategy");
                AlfaReference currentITMasterPlan = Cntx.GetRefValue(anObject.ContextReference, "ITMasterPlan");
                // ReadDefinition runs before the vx property lookups, as in the other handlers of
                // this project.
                ReadDefinition(anObject);                

                string showPropertiesStrategy = vx.GetClassShowProps("ITStrategyMap");
                string showPropertiesMaster = vx.GetClassShowProps("ITMasterPlanMap");
                                
                AlfaStrArray showPropertiesArrStrategy = new AlfaStrArray(showPropertiesStrategy, ',');                
                AlfaStrArray showPropertiesArrMaster = new AlfaStrArray(showPropertiesMaster, ',');       
                
                // Only properties shown for both map classes are kept, so the two result sets end
                // up with the same columns in the same order; for example "Name,Priority,Status"
                // and "Name,Status,Budget" give "Name,Status".
                showPropertiesArrStrategy = showPropertiesArrStrategy.Intersection(showPropertiesArrMaster);
                AlfaStrArray showPropertiesArrStrategyArch = new AlfaStrArray(showPropertiesStrategy, ',');
                AlfaStrArray showPropertiesArrMasterArch = new AlfaStrArray(showPropertiesMaster, ',');

                showPropertiesArrStrategyArch = showPropertiesArrStrategyArch.Intersection(showPropertiesArrMasterArch);

                // These four reference columns are fetched only to test which objects a map is
                // linked to, and they are removed again after filtering.
                AlfaStrArray hiddenPropertiesArrArchs = new AlfaStrArray("XObjects1,XObjects2,YObjects1,YObjects2", ',');

                AlfaStrArray StrategyPropertiesArr = new AlfaStrArray(showPropertiesArrStrategy);

                StrategyPropertiesArr.Adjoin(hiddenPropertiesArrArchs);

                AlfaStrArray StrategyPropertiesArrArch = new AlfaStrArray(showPropertiesArrStrategyArch);

                // The prefix qualifies each property with the map table because the joined tables
                // have Name columns of their own; "Status" becomes "ITStrategyMap.Status".
                StrategyPropertiesArr.AddPrefix("ITStrategyMap.");
                StrategyPropertiesArr.Add("ITStrategy.Name");
                StrategyPropertiesArr.Add("ITStrategyMapFolder.Name");
                StrategyPropertiesArrArch.AddPrefix("ITStrategyMap.");

                // The second argument is the shared list without the hidden columns, qualified
                // with the same prefix.
                AlfaSql sqlStrategy = new AlfaSql("ITStrategyMap", StrategyPropertiesArr.ToCommaString(), StrategyPropertiesArrArch.ToCommaString());
                sqlStrategy.Join = "LEFTJOIN ITStrategy ON ITStrategyMap.ITStrategy = ITStrategy.RefStr\r\n" +
                                    "LEFTJOIN ITStrategyMapFolder ON ITStrategyMap.Folder = ITStrategyMapFolder.RefStr";


                if (!currentITStrategy.IsEmpty)
                    sqlStrategy.Where = "ITStrategyMap.ITStrategy CONTAINS '" + currentITStrategy + "'";

                AlfaDataSet masterPLanDataSet = Cntx.GetDataSet(sqlStrategy);
                masterPLanDataSet.SortColumns.Clear();

                masterPLanDataSet.RenameColumn("ITStrategy.Name", "Owner");
                masterPLanDataSet.RenameColumn("ITStrategyMapFolder.Name", "Folder");
                // The bold style is read from this dataset once and is reused for both heading
                // rows.
                AlfaDataSetRowInfo boldInfo = DSStyle.GetBoldInfo(masterPLanDataSet);

                //menghilangkan yg tidak terkait object
                for (int i = masterPLanDataSet.Count - 1; i >= 0; i--)
                {
                    // Rows are walked from last to first so that RemoveAt never shifts a row that
                    // is still to be checked. For a base class other than the four handled, archs
                    // stays empty and every row is removed.
                    AlfaRefArray archs = new AlfaRefArray();
                    switch (cname)
                    {
                        case "BusinessProcess":
                            archs = masterPLanDataSet.GetRefArray(i, "ITStrategyMap.XObjects1");
                            break;
                        case "Domain":
                            archs = masterPLanDataSet.GetRefArray(i, "ITStrategyMap.XObjects2");
                            break;
                        case "OrgaUnit":
                            archs = masterPLanDataSet.GetRefArray(i, "ITStrategyMap.YObjects1");
                            break;
                        case "MarketProduct":
                            archs = masterPLanDataSet.GetRefArray(i, "ITStrategyMap.YObjects2");
                            break;
                    }
                    if (!archs.Contains(anObject.BaseReference)) masterPLanDataSet.Rows.RemoveAt(i);
                }
                // The hidden reference columns are dropped once filtering is done, so they never
                // reach the grid.
                masterPLanDataSet.RemoveColumns("ITStrategyMap.XObjects1,ITStrategyMap.XObjects2,ITStrategyMap.YObjects1,ITStrategyMap.YObjects2");
                if (masterPLanDataSet.Count != 0)
                {
                    // A heading row is inserted only when maps remain, and its first cell holds
                    // the translated section title; a section with zero rows adds nothing, not
                    // even a heading.
                    masterPLanDataSet.InsertRow(0);
                    masterPLanDataSet[0][0].Set(SolTr.Translate("IT Strategy Maps"));
                    masterPLanDataSet[0].RowInfo = boldInfo;
                }

                // The master plan query repeats the same column building with the ITMasterPlanMap
                // prefix, so both datasets end with the shared properties followed by Owner and
                // Folder.
                showPropertiesArrStrategy = new AlfaStrArray(showPropertiesArrStrategy);
                showPropertiesArrStrategy.Adjoin(hiddenPropertiesArrArchs);

                showPropertiesArrStrategyArch = new AlfaStrArray(showPropertiesArrStrategyArch);

                showPropertiesArrStrategy.AddPrefix("ITMasterPlanMap.");
                showPropertiesArrStrategy.Add("ITMasterPlan.Name");
                showPropertiesArrStrategy.Add("ITMasterPlanFolder.Name");
                showPropertiesArrStrategyArch.AddPrefix("ITMasterPlanMap.");

                // The sqlStrategy variable is reused here for the master plan query.
                sqlStrategy = new AlfaSql("ITMasterPlanMap", showPropertiesArrStrategy.ToCommaString(), showPropertiesArrStrategyArch.ToCommaString());
                sqlStrategy.Join = "LEFTJOIN ITMasterPlan ON ITMasterPlanMap.ITMasterPlan = ITMasterPlan.RefStr\r\n" +
                                    "LEFTJOIN ITMasterPlanFolder ON ITMasterPlanMap.Folder = ITMasterPlanFolder.RefStr";
                
                if (!currentITMasterPlan.IsEmpty)
                    sqlStrategy.Where = "ITMasterPlanMap.ITMasterPlan CONTAINS '" + currentITMasterPlan + "'";

                AlfaDataSet masterPLanDataSet2 = Cntx.GetDataSet(sqlStrategy);
                masterPLanDataSet2.SortColumns.Clear();

                masterPLanDataSet2.RenameColumn("ITMasterPlan.Name", "Owner");
                masterPLanDataSet2.RenameColumn("ITMasterPlanFolder.Name", "Folder");

                //menghilangkan yg tidak terkait object
                for (int i = masterPLanDataSet2.Count - 1; i >= 0; i--)
                {
                    AlfaRefArray archs = new AlfaRefArray();
                    switch (cname)
                    {
                        case "BusinessProcess":
                            archs = masterPLanDataSet2.GetRefArray(i, "ITMasterPlanMap.XObjects1");
                            break;
                        case "Domain":
                            archs = masterPLanDataSet2.GetRefArray(i, "ITMasterPlanMap.XObjects2");
                            break;
                        case "OrgaUnit":
                            archs = masterPLanDataSet2.GetRefArray(i, "ITMasterPlanMap.YObjects1");
                            break;
                        case "MarketProduct":
                            archs = masterPLanDataSet2.GetRefArray(i, "ITMasterPlanMap.YObjects2");
                            break;
                    }
                    if (!archs.Contains(anObject.BaseReference)) masterPLanDataSet2.Rows.RemoveAt(i);
                }
                masterPLanDataSet2.RemoveColumns("ITMasterPlanMap.XObjects1,ITMasterPlanMap.XObjects2,ITMasterPlanMap.YObjects1,ITMasterPlanMap.YObjects2");
                if (masterPLanDataSet2.Count != 0)
                {
                    masterPLanDataSet2.InsertRow(0);
                    masterPLanDataSet2[0][0].Set(SolTr.Translate("Master Plan Maps"));
                    masterPLanDataSet2[0].RowInfo = boldInfo;
                }

                // The master plan rows, with their heading, are appended after the strategy rows
                // in the single dataset that becomes the grid.
                masterPLanDataSet.AddDataSet(masterPLanDataSet2);

                for (int i = 0; i < masterPLanDataSet.Columns.Count; i++)
                {
                    // Splitting on '.' and keeping the last segment strips the table prefix, so
                    // "ITStrategyMap.Status" becomes "Status" while Owner and Folder stay as they
                    // are.
                    AlfaStrArray arr = new AlfaStrArray(masterPLanDataSet.Columns[i], '.');
                    masterPLanDataSet.Columns[i] = arr[arr.Count - 1];
                }
                masterPLanDataSet.Info = new AlfaDataSetInfo();
                masterPLanDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Columns share the width evenly in whole percent, with a floor of 5: 8 columns
                // give 100 / 8 = 12, while 30 columns give 3, which is raised to 5.
                int size = 100 / masterPLanDataSet.Columns.Count;
                size = Math.Max(5, size);
                for (int i = 0; i < masterPLanDataSet.Columns.Count; i++)
                {

                    // Each caption is the translation of the stripped column name.
                    masterPLanDataSet.Info.CreateColInfo(SolTr.Translate(masterPLanDataSet.Columns[i]), i, size);
                }
                string ownerCaption = SolTr.Translate("Folder");

                ((PageableDataSetBasedPO)anObject).DataSet = masterPLanDataSet;



            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        /// <summary>
        /// This override and the one below have empty bodies and do not call the base handlers, so
        /// adding or detaching from this report does nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }
    }
}

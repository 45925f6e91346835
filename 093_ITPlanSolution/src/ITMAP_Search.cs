/*
 * Fills a search table with strategy maps or master plan maps whose axis reference lists contain
 * the business process, domain, organization and market product chosen in the presentation
 * object's context. OnGetData first clears the table and sets the navigation button through
 * EnableButtons, then reads the four context references and stops if all are empty. The control
 * parameters choose which kind of map is queried, and a query row passes only if every non-empty
 * context reference appears in its matching array. Each matching map becomes a row with a type
 * label, map name, owner name and owner reference, and the sorted set is assigned back with column
 * captions.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMAP_Search : AlfaExecutable
    {
        /// <summary>
        /// Initialization constructor.
        /// </summary>
        public ITMAP_Search()
        {
        }
        
        /// <summary>
        /// Called when data should be loaded into the table.
        /// </summary>
        /// <param name="anObject">Opened presentation object.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Clearing the table first means an early return or a caught exception leaves it
                // empty instead of showing the previous results.
                anObject.DataSet = null;

                // This runs before the empty-context check, so button visibility is settled even
                // when no search happens.
                EnableButtons(anObject);

                AlfaReference bpRef = Cntx.GetRefValue(anObject.ContextReference, "BusinessProcess");
                AlfaReference domainRef = Cntx.GetRefValue(anObject.ContextReference, "Domain");
                AlfaReference orgRef = Cntx.GetRefValue(anObject.ContextReference, "Organization");
                AlfaReference marketProductRef = Cntx.GetRefValue(anObject.ContextReference, "MarketProduct");

                // With no context reference set there is nothing to filter on, so no query runs
                // and the table stays null.
                if (bpRef.IsEmpty && domainRef.IsEmpty && orgRef.IsEmpty && marketProductRef.IsEmpty)
                {
                    return;
                }

                // The result has four columns: three text columns for display and the Owner
                // reference. Each row's own reference is set to the map it lists.
                AlfaDataSet dsetRes = Cntx.CreateDataSet("", "");
                dsetRes.AddColumn("Type", AlfaValueType.String, true);
                dsetRes.AddColumn("Name", AlfaValueType.String, true);
                dsetRes.AddColumn("OwnerName", AlfaValueType.String, true);
                dsetRes.AddColumn("Owner", AlfaValueType.Reference, true);

                // If the value matches neither case, no rows are added and an empty, captioned
                // table is assigned.
                string mapType = anObject.ControlParameters;
                switch (mapType)
                {
                    case "ITStrategyMap":
                        // The inner join yields one row per map together with its parent
                        // strategy's name, and a strategy without maps yields no row. The user's
                        // mandate mask is passed along with the query.
                        AlfaSql sql = new AlfaSql("ITStrategy", "ITStrategy.Name,ITStrategyMap.Name,ITStrategyMap.RefStr,ITStrategyMap.XObjects1,ITStrategyMap.XObjects2,ITStrategyMap.YObjects1,ITStrategyMap.YObjects2");
                        sql.Join = "InnerJoin ITStrategyMap ON ITStrategyMap.ITStrategy = ITStrategy.RefStr";
                        sql.Mandates = Cntx.UserMandateMask;
                        AlfaDataSet dsetMapStr = Cntx.GetDataSet(sql);

                        int i = 0;
                        while (i < dsetMapStr.Count)
                        {
                            // XObjects1 and XObjects2 are matched against business process and
                            // domain, and YObjects1 and YObjects2 against organization and market
                            // product, in that order.
                            AlfaRefArray arr1 = dsetMapStr.GetRefArray(i, "ITStrategyMap.XObjects1");
                            AlfaRefArray arr2 = dsetMapStr.GetRefArray(i, "ITStrategyMap.XObjects2");
                            AlfaRefArray arr3 = dsetMapStr.GetRefArray(i, "ITStrategyMap.YObjects1");
                            AlfaRefArray arr4 = dsetMapStr.GetRefArray(i, "ITStrategyMap.YObjects2");

                            // An empty reference drops its condition. Example: with only Domain
                            // set to D, a map whose XObjects2 holds D passes whatever the other
                            // three arrays contain, and a map whose XObjects2 lacks D is skipped.
                            if (bpRef.IsEmpty || arr1.Contains(bpRef))
                            {
                                if (domainRef.IsEmpty || arr2.Contains(domainRef))
                                {
                                    if (orgRef.IsEmpty || arr3.Contains(orgRef))
                                    {
                                        if (marketProductRef.IsEmpty || arr4.Contains(marketProductRef))
                                        {
                                            string strStrategyName = dsetMapStr.GetString(i, "ITStrategy.Name");
                                            string strMapStr = dsetMapStr.GetString(i, "ITStrategyMap.Name");
                                            AlfaReference mapRef = new AlfaReference(dsetMapStr.GetString(i, "ITStrategyMap.RefStr"));
                                            // The query row's own reference goes into the Owner
                                            // column, while the map's RefStr becomes the new
                                            // result row's reference.
                                            AlfaReference ownStrategyRef = dsetMapStr[i].Reference;

                                            dsetRes.AddEmptyRow().Reference = mapRef;
                                            // Count - 1 addresses the row that AddEmptyRow just
                                            // appended.
                                            dsetRes.PutValue(dsetRes.Count - 1, "Type", SolTr.Translate("IT Strategy Map"));
                                            dsetRes.PutValue(dsetRes.Count - 1, "Name", strMapStr);
                                            dsetRes.PutValue(dsetRes.Count - 1, "OwnerName", strStrategyName);
                                            dsetRes.PutValue(dsetRes.Count - 1, "Owner", ownStrategyRef);
                                        }
                                    }
                                }
                            }
                            i++;
                        }

                        break;

                    case "ITMasterPlanMap":                        
                        // This is the same filter as the strategy case, with master plan maps
                        // joined to their master plan and labelled as master plan maps.
                        AlfaSql sql1 = new AlfaSql("ITMasterPlan", "ITMasterPlan.Name,ITMasterPlanMap.RefStr,ITMasterPlanMap.Name,ITMasterPlanMap.XObjects1,ITMasterPlanMap.XObjects2,ITMasterPlanMap.YObjects1,ITMasterPlanMap.YObjects2");
                        sql1.Join = "InnerJoin ITMasterPlanMap ON ITMasterPlanMap.ITMasterPlan = ITMasterPlan.RefStr";
                        sql1.Mandates = Cntx.UserMandateMask;
                        AlfaDataSet dsetMpMapStr = Cntx.GetDataSet(sql1);

                        int j = 0;
                        while (j < dsetMpMapStr.Count)
                        {
                            AlfaRefArray arr1 = dsetMpMapStr.GetRefArray(j, "ITMasterPlanMap.XObjects1");
                            AlfaRefArray arr2 = dsetMpMapStr.GetRefArray(j, "ITMasterPlanMap.XObjects2");
                            AlfaRefArray arr3 = dsetMpMapStr.GetRefArray(j, "ITMasterPlanMap.YObjects1");
                            AlfaRefArray arr4 = dsetMpMapStr.GetRefArray(j, "ITMasterPlanMap.YObjects2");

                            if (bpRef.IsEmpty || arr1.Contains(bpRef))
                            {
                                if (domainRef.IsEmpty || arr2.Contains(domainRef))
                                {
                                    if (orgRef.IsEmpty || arr3.Contains(orgRef))
                                    {
                                        if (marketProductRef.IsEmpty || arr4.Contains(marketProductRef))
                                        {
                                            string strMasterPlanName = dsetMpMapStr.GetString(j, "ITMasterPlan.Name");
                                            string strMapStr = dsetMpMapStr.GetString(j, "ITMasterPlanMap.Name");
                                            AlfaReference mapRef = new AlfaReference(dsetMpMapStr.GetString(j, "ITMasterPlanMap.RefStr"));
                                            AlfaReference ownStrategyRef = dsetMpMapStr[j].Reference;

                                            dsetRes.AddEmptyRow().Reference = mapRef;
                                            dsetRes.PutValue(dsetRes.Count - 1, "Type", SolTr.Translate("Master Plan Map"));
                                            dsetRes.PutValue(dsetRes.Count - 1, "Name", strMapStr);
                                            dsetRes.PutValue(dsetRes.Count - 1, "OwnerName", strMasterPlanName);
                                            dsetRes.PutValue(dsetRes.Count - 1, "Owner", ownStrategyRef);
                                        }
                                    }
                                }
                            }
                            j++;
                        }

                        break;
                }

                // Sorting and captions come after the switch, so they also apply to an empty
                // result.
                dsetRes.Sort();
                // Only the three text columns get captions; the Owner reference column gets none.
                dsetRes.Info = new AlfaDataSetInfo();
                dsetRes.Info.CreateColInfo(SolTr.Translate("Map Type"), dsetRes.Columns.IndexOf("Type"));
                dsetRes.Info.CreateColInfo(SolTr.Translate("Map Name"), dsetRes.Columns.IndexOf("Name"));
                dsetRes.Info.CreateColInfo(SolTr.Translate("Owner"), dsetRes.Columns.IndexOf("OwnerName"));

                // The set is assigned only once it is fully built, so a failure partway through
                // leaves the null set from the start.
                anObject.DataSet = dsetRes;
            }
            catch (Exception ex)
            {
                // Exceptions, including query failures, are recorded on the presentation object
                // rather than passed to the caller.
                anObject.ErrorState.Set(ex, AppError.None);
            }
        }

        /// <summary>
        /// Hides the NavigateToExplorerNode button unless some parent presentation object is an
        /// explorer. When an explorer is present the button is left as it is, not made visible.
        /// </summary>
        private void EnableButtons(AlfaPresentationDataSet anObject)
        {
            PresentationObjectArray poArr = new PresentationObjectArray();
            anObject.GetParentObjects(poArr);

            bool pageExist = false;

            for (int i = 0; i < poArr.Count; i++)
            {
                // The loop stops at the first explorer parent. With no parents it does not run,
                // and the button is hidden.
                if (poArr[i] is AlfaPresentationExplorer)
                {
                    pageExist = true;
                    break;
                }
            }

            if (pageExist == false)
            {
                AlfaButton btn = anObject.FindButtonByName("NavigateToExplorerNode");
                // A missing button is skipped rather than raising an error.
                if (btn != null)
                    btn.Visible = false;
            }
        }
    }
}

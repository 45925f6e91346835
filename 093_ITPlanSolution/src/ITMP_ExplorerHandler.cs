/*
 * Drives the IT master plan explorer through several record types. The root lists the ITMasterPlan
 * records allowed by the user's mandate mask. A plan expands to its top folders and to the maps
 * not filed in any folder, a folder expands to its sub-folders and the maps it holds, and a map
 * expands to its ITMapView records. The expanded node's class name picks the branch, and its
 * reference is inserted as text into each filter. Folders are built row by row from a plain Name
 * column, while maps and views go through ExplorerManager with an icon column.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class ITMP_ExplorerHandler : AlfaExecutable
    {
        public ITMP_ExplorerHandler()
            : base()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {

            try
            {

                string attrNames = "";
                string attrNamesIcon = "";

                if (aNode.Level == 0)
                {
                    attrNames = "Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    AlfaSql query = new AlfaSql("ITMasterPlan", attrNamesIcon, attrNames);
                    // Only the root query applies the user's mandate mask. The deeper queries are
                    // filtered by the parent reference alone.
                    query.Mandates = this.Cntx.UserMandateMask;
                    AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                    return;


                }
                else
                {

                    // A class not matched below, such as a view, leaves the node without children.
                    string nodeClassName = this.Cntx.GetClassName(aNode.Reference);

                    switch(nodeClassName)
                    {
                        case "ITMasterPlan":
                            {
                                AlfaSql query = new AlfaSql("ITMasterPlanFolder", "Name", "Name");
                                // The prefix AND combines both terms: folders of this plan that do
                                // not belong to another folder.
                                query.Where = "(AND BelongsTo IS NULL ITMasterPlan Contains '" + aNode.Reference?.ToString() + "')";
                                AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    AlfaRefImage refImage;
                                    refImage = ds.GetRefImage(i, " ");

                                    var node = aNode.CreateNode(refImage, ds[i].Stereotype);
                                    // Folder nodes take their caption from the Name row and stay
                                    // expandable, but they get no Picture of their own.
                                    node.CanHaveNodes = true;
                                }

                                attrNames = "Name";
                                attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                                query = new AlfaSql("ITMasterPlanMap", attrNamesIcon, attrNames);
                                // Maps linked to the plan but with an empty Folder are shown
                                // directly under the plan; a filed map appears only under its
                                // folder.
                                query.Where = "(AND ITMasterPlan Contains '" + aNode.Reference?.ToString() + "' Folder IS NULL)";
                                ds = this.Cntx.ExecuteQuery(query);

                                ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                            }
                            break;
                        // A folder expands through BelongsTo to its child folders and through
                        // Folder to its maps. The map filter does not check the plan again.
                        case "ITMasterPlanFolder":
                            {
                                AlfaSql query = new AlfaSql("ITMasterPlanFolder", "Name", "Name");
                                query.Where = "BelongsTo Contains '" + aNode.Reference?.ToString() + "'";
                                AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    AlfaRefImage refImage;
                                    refImage = ds.GetRefImage(i, " ");

                                    var node = aNode.CreateNode(refImage, ds[i].Stereotype);
                                    node.CanHaveNodes = true;
                                }

                                attrNames = "Name";
                                attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                                query = new AlfaSql("ITMasterPlanMap", attrNamesIcon, attrNames);
                                query.Where = "Folder Contains '" + aNode.Reference?.ToString() + "'";
                                ds = this.Cntx.ExecuteQuery(query);

                                ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                                
                            }
                            break;
                        // Maps expand to the views whose ITMap attribute contains the map's
                        // reference.
                        case "ITMasterPlanMap":
                            {

                                attrNames = "Name";
                                attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                                AlfaSql query = new AlfaSql("ITMapView", attrNamesIcon, attrNames);

                                query.Where = "ITMap Contains '" + aNode.Reference?.ToString() + "'";
                                AlfaDataSet ds = this.Cntx.ExecuteQuery(query);

                                // Views are passed false, while maps in this handler are passed
                                // true.
                                ExplorerManager.CreateNodes(aNode, ds, attrNames, false);
                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }

        }
    }

}

/*
 * Drives the IT strategy explorer. The root lists the ITStrategy records allowed by the user's
 * mandate mask. A strategy expands to its top-level ITStrategyMapFolder records and to the
 * ITStrategyMap records linked to it with no folder, and a folder expands to its sub-folders and
 * the maps filed in it. The node's class name picks the branch, and its reference is written into
 * each filter as text. Folders are created row by row as expandable nodes, while maps go through
 * ExplorerManager.CreateNodes with false and match no branch, so they have no children.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class ITS_ExplorerHandler : AlfaExecutable
    {
        public ITS_ExplorerHandler()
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

                    AlfaSql query = new AlfaSql("ITStrategy", attrNamesIcon, attrNames);
                    // The mandate mask limits only the root strategies; folders and maps below are
                    // selected by reference.
                    query.Mandates = this.Cntx.UserMandateMask;
                    AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                    return;


                }
                else
                {

                    // Nodes whose class is neither a strategy nor a folder fall through the switch
                    // and get no children.
                    string nodeClassName = this.Cntx.GetClassName(aNode.Reference);

                    switch (nodeClassName)
                    {

                        case "ITStrategy":
                            {
                                AlfaSql query = new AlfaSql("ITStrategyMapFolder", "Name", "Name");
                                // The prefix AND keeps folders of this strategy that have no
                                // BelongsTo, meaning they are not nested in another folder.
                                query.Where = "(AND BelongsTo IS NULL ITStrategy Contains '" + aNode.Reference?.ToString() + "')";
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

                                query = new AlfaSql("ITStrategyMap", attrNamesIcon, attrNames);
                                // Only maps with an empty Folder appear under the strategy; maps
                                // in a folder are reached through that folder.
                                query.Where = "(AND ITStrategy Contains '" + aNode.Reference?.ToString() + "' Folder IS NULL)";
                                ds = this.Cntx.ExecuteQuery(query);

                                ExplorerManager.CreateNodes(aNode, ds, attrNames, false);

                            }
                            break;
                        case "ITStrategyMapFolder":
                            {
                                AlfaSql query = new AlfaSql("ITStrategyMapFolder", "Name", "Name");
                                // Sub-folders are found through BelongsTo alone, without checking
                                // the strategy again.
                                query.Where = "BelongsTo Contains '" + aNode.Reference?.ToString() + "'";
                                AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                                for (int i = 0; i < ds.Count; i++)
                                {
                                    AlfaRefImage refImage;
                                    refImage = ds.GetRefImage(i, " ");

                                    var node = aNode.CreateNode(refImage, ds[i].Stereotype);
                                    // Folders stay expandable, so this same branch runs again for
                                    // each nested level.
                                    node.CanHaveNodes = true;
                                }

                                attrNames = "Name";
                                attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                                query = new AlfaSql("ITStrategyMap", attrNamesIcon, attrNames);
                                // Maps of a folder are matched on Folder only.
                                query.Where = "Folder Contains '" + aNode.Reference?.ToString() + "'";
                                ds = this.Cntx.ExecuteQuery(query);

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

/*
 * Fills an explorer tree with document folders on demand. When the explorer asks for a node's
 * children, the handler queries ALFA_IDOC_FOLDER for folders with an empty PARENT at the root, or
 * for folders whose PARENT contains the expanded node's reference below it. It adds one expandable
 * child node per row, and any exception is stored in the explorer's error state instead of being
 * thrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class IDOC_ExplorerHandler : AlfaExecutable
    {
        public IDOC_ExplorerHandler()
            : base()
        {            
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes (IAlfaExplorer anExplorer, IAlfaExplNode aNode){
            try
            {
                // Level 0 is the tree root, which has no record of its own, so the top folders are
                // the ones with no PARENT.
                if (aNode.Level == 0)
                {
                    AlfaSql query = new AlfaSql ( "ALFA_IDOC_FOLDER", "NAME", "NAME");
                    query.Where = "(AND PARENT IS NULL)";
                    AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaRefImage refImage;
                        refImage = ds.GetRefImage(i, " ");

                        var node1 = aNode.CreateNode(refImage, ds[i].Stereotype);
                        // Every folder is made expandable without checking for sub-folders;
                        // opening an empty one just lists nothing.
                        node1.CanHaveNodes = true;
                    }

                }
                else
                {
                    AlfaSql query = new AlfaSql("ALFA_IDOC_FOLDER", "NAME", "NAME");
                    // Below the root, the expanded node's reference is written as text into the
                    // filter to select its direct sub-folders.
                    query.Where = "PARENT CONTAINS '" + aNode.Reference.ToString() + "'";
                    AlfaDataSet ds = this.Cntx.ExecuteQuery(query);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        AlfaRefImage refImage;
                        refImage = ds.GetRefImage(i, " ");

                        var node1 = aNode.CreateNode(refImage, ds[i].Stereotype);
                        node1.CanHaveNodes = true;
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

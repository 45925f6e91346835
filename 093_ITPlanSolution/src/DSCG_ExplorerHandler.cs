/*
 * Shows discussion groups in two levels. The root lists groups with no Root, captioned by Name,
 * and expanding any node lists the groups whose Root is that node's record. Second-level nodes
 * take their caption from DiscussionGroupManager for each row's ClassName, and they are leaves, so
 * the tree stops there.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;
using System.Text;


namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class DSCG_ExplorerHandler : AlfaExecutable
	{

        public DSCG_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // A new manager is built on every expansion and is only used to turn class names
                // into captions.
                DiscussionGroupManager dgMngr = new DiscussionGroupManager(Cntx);

                if (aNode.Level == 0)
                {
                    string atrsSt = "Name";
                    string prps = ExplorerManager.AdjoinIconProperty(atrsSt);
                    AlfaSql q = new AlfaSql("DiscussionGroup", prps, atrsSt);
                    q.Where = "Root IS NULL";
                    AlfaDataSet ds = Cntx.GetDataSet(q);

                    ExplorerManager.CreateNodes(aNode, ds, atrsSt, true);
                }
                else
                {
                    string atrsSt = "ClassName";
                    string prps = ExplorerManager.AdjoinIconProperty(atrsSt);
                    AlfaSql q = new AlfaSql("DiscussionGroup", prps, atrsSt);
                    q.Where = "Root Contains " + aNode.Reference.ToSqlString();
                    AlfaDataSet ds = Cntx.GetDataSet(q);

                    AlfaIntArray colIds = ds.GetColIndexes(atrsSt);
                    int iconIndex = ExplorerManager.GetIconColIndex(ds);
                    for (int ii = 0; ii < ds.Count; ii++)
                    { //Recorremos cada uno de los resultados.
                        string className = ds.GetString(ii, "ClassName");
                        string caption = dgMngr.GetClassCaption(className);
                        AlfaRefImage refImage = ds[ii].GetRefImage(colIds, " ",true);
                        // The manager's caption replaces the text built from ClassName, while the
                        // row's reference is kept.
                        refImage.Image = caption; //Cambiamos el caption

                        var node = aNode.CreateNode(refImage, ds[ii].Stereotype);
                        node.CanHaveNodes = false; //Esto lo hacemos estatico para que solo aparezcan los derivados, 
                                                   //Si NO siempre apareceria la opcion para expandir
                        if (iconIndex != -1) node.Picture = ds[ii].GetString(iconIndex, false);
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}

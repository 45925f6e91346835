/*
 * Shows technical environments as a tree. The root lists every EnvironmentDef, and an environment
 * expands into the EnvironmentItemDef records it owns that have no Parent. Any deeper item expands
 * into the items whose Parent is that item. Every node created here is marked expandable, so an
 * item with no children still shows an expander and yields nothing when opened.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class ENVDEF_ExplorerHandler : AlfaExecutable
	{
        public ENVDEF_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                { // Nivel raiz que nos muestra todos los TechnicalEnvironment creados
                    AlfaSql q = new AlfaSql("EnvironmentDef", "Name", "Name");
                    AlfaDataSet rst = Cntx.GetDataSet(q);

                    for (int ii = 0; ii < rst.Count; ii++)
                    {
                        string nodeStr = rst.GetString(ii, "Name");
                        // The caption is the Name column alone, and the row's reference is kept so
                        // the level-1 query can filter on it.
                        AlfaRefImage refImage = new AlfaRefImage(rst[ii].Reference, nodeStr);

                        IAlfaExplNode dirNode = aNode.CreateNode(refImage);
                        dirNode.CanHaveNodes = true;
                        dirNode.Picture = "TechnicalEnvironment";
                    }
                }
                else if (aNode.Level == 1)
                { // Nivel que nos muestra los TechnicalEnvironmentItems asociados al TE y sin padre.
                    AlfaSql q = new AlfaSql("EnvironmentItemDef", "Name", "Name");
                    // AND applies to both following conditions, so an item must be owned by this
                    // environment and have no Parent; the reference string is quoted for the
                    // comparison.
                    q.Where = "(AND Owner CONTAINS '" + aNode.Reference?.ToString()+ "' Parent IS NULL)";
                    AlfaDataSet rst = Cntx.GetDataSet(q);
                    for (int ii = 0; ii < rst.Count; ii++)
                    {
                        AlfaRefImage refImage = rst.GetRefImage(ii, " ");

                        IAlfaExplNode dirNode = aNode.CreateNode(refImage);
                        dirNode.CanHaveNodes = true;
                        dirNode.Picture = "TechnicalEnvironmentItem";
                    }
                }
                else { // En el resto de nodos, creara los TechnicalEnvironmentItems hijo
                    AlfaSql q = new AlfaSql("EnvironmentItemDef", "Name", "Name");
                    q.Where = "Parent CONTAINS '" + aNode.Reference?.ToString() + "'";
                    AlfaDataSet rst = Cntx.GetDataSet(q);
                    for (int ii = 0; ii < rst.Count; ii++)
                    {
                        AlfaRefImage refImage = rst.GetRefImage(ii, " ");

                        IAlfaExplNode dirNode = aNode.CreateNode(refImage);
                        dirNode.CanHaveNodes = true;
                        dirNode.Picture = "TechnicalEnvironmentItem";
                    }
                }
            }
            catch (Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }

    }
}

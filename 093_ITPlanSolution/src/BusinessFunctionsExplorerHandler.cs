/*
 * Builds a category tree whose class name comes from the explorer's Parameters string, with
 * business functions under each category. The root lists categories of that class with no
 * BelongsTo. A node of that class gets its ConsistsOf subcategories, followed by the functions
 * BusinessFunctionManager returns for the category. Exceptions are recorded on the explorer's
 * error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class BusinessFunctionsExplorerHandler : AlfaExecutable
    {
        public BusinessFunctionsExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try 
            {
                // Parameters is used directly as a class name, both in the root query and in the
                // class check below, so it must name the category class.
                string cmdLine = anExplorer.Parameters;
                if (aNode.Level == 0) {
                    string tr = "Name";
                    string prop = ExplorerManager.AdjoinIconProperty(tr);
                    AlfaSql qry = new AlfaSql(cmdLine, prop, tr);
                    qry.Where = "BelongsTo IS NULL";
                    AlfaDataSet data = Cntx.ExecuteQuery(qry);
                    ExplorerManager.CreateNodes(aNode, data, tr, true);
                    return;
                }

                if (Cntx.GetClassName(aNode.Reference.ClassId) == cmdLine) {
                    AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
                    if (refs.Count > 0) {
                        string tr = "Name";
                        string prop = ExplorerManager.AdjoinIconProperty(tr);
                        AlfaDataSet data = ExplorerManager.GetDataSetWithIcon(Cntx, refs, prop, tr);
						// A null subcategory data set ends the call, so no function nodes are
						// added in that case either.
						if (data == null)
							return;
                        ExplorerManager.CreateNodes(aNode, data, tr, true);
                    }

                    refs = BusinessFunctionManager.GetBusinessFunctionsFromCategory(Cntx, aNode.Reference);
                    if (refs.Count > 0) {
                        string tr = "Name";
                        string prop = ExplorerManager.AdjoinIconProperty(tr);
                        AlfaDataSet data = ExplorerManager.GetDataSetWithIcon(Cntx, refs, prop, tr);
                        ExplorerManager.CreateNodes(aNode, data, tr, true);
                    }
                }
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}

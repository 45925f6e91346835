/*
 * Builds a business-object tree on demand, choosing the branch by tree level and by the class of
 * the expanded node's reference. The root lists categories with no BelongsTo. A category gets its
 * ConsistsOf subcategories and then the business objects whose Category contains it. A business
 * object gets the business data whose Type contains it and then the business objects whose ISA
 * contains it. Nodes of other classes get no children, and exceptions go to the explorer's error
 * state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class BO_ExplorerHandler : AlfaExecutable
    {
        public BO_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try 
            {
                AlfaDataSet data = null;
                if (aNode.Level == 0) {
                    string tr = "Name";
                    string prop = ExplorerManager.AdjoinIconProperty(tr);
                    AlfaSql qry = new AlfaSql("BusinessObjectCategory", prop, tr);
                    qry.Where = "BelongsTo IS NULL";
                    qry.Mandates = Cntx.UserMandateMask;
                    // ExecuteQuery's result is checked for null here before nodes are created from
                    // it.
                    data = Cntx.ExecuteQuery(qry);

					if (data == null)
						return;
                    ExplorerManager.CreateNodes(aNode, data, tr, true);
					return;
                }
                string cls = Cntx.GetClassName(aNode.Reference.ClassId);
                if (cls == "BusinessObjectCategory") {
                    // Subcategories come from the category's ConsistsOf list rather than from a
                    // query and are skipped when the list is empty. Business objects are always
                    // queried afterwards, so they follow the subcategories.
                    AlfaRefArray refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
                    if (refs.Count > 0) {
                        string tr = "Name";
                        string prop = ExplorerManager.AdjoinIconProperty(tr);
                        data = ExplorerManager.GetDataSetWithIcon(Cntx, refs, prop, tr);
                        ExplorerManager.CreateNodes(aNode, data, tr, true);
                    }

                    string tr1 = "Name";
                    string prop1 = ExplorerManager.AdjoinIconProperty(tr1);
                    AlfaSql qry = new AlfaSql("BusinessObject", prop1, tr1);
                    qry.Where = "Category CONTAINS '" + aNode.Reference + "'";
                    data = Cntx.GetDataSet(qry);
                    ExplorerManager.CreateNodes(aNode, data, tr1, true);
                    return;
                }
                if (cls == "BusinessObject") {
                    // Business data captions carry both name and version.
                    string tr = "Name,Version";
                    string prop = ExplorerManager.AdjoinIconProperty(tr);
                    AlfaSql qry = new AlfaSql("BusinessData", prop, tr);
                    qry.Where = "Type CONTAINS '" + aNode.Reference + "'";
                    data = Cntx.GetDataSet(qry);
                    ExplorerManager.CreateNodes(aNode, data, tr, true);

                    string tr1 = "Name";
                    string prop1 = ExplorerManager.AdjoinIconProperty(tr1);
                    qry = new AlfaSql("BusinessObject", prop1, tr1);
                    qry.Where = "ISA CONTAINS '" + aNode.Reference + "'";
                    data = Cntx.GetDataSet(qry);
					// A null or empty result adds nothing, and the data nodes created above
					// remain.
					if (AlfaDataSet.IsNullOrEmpty(data))
						return;
                    ExplorerManager.CreateNodes(aNode, data, tr1, true);
                }
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}

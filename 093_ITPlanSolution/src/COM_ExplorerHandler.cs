/*
 * Builds a component tree by category. The root lists top-level categories. Expanding a category
 * adds its subcategories first and then the components assigned to it. Expanding a component lists
 * its visible local components. Only component queries apply the user's mandate mask; category
 * queries list every matching category.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class COM_ExplorerHandler : AlfaExecutable
    {
        public COM_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                string clCategory = "ComponentCategory";
                AlfaSql sql = null;
                AlfaDataSet dataSet = null;
                if (aNode.Level == 0)
                {
                    string orderProp = "Name";
                    string showProps = ExplorerManager.AdjoinIconProperty(orderProp);

                    sql = new AlfaSql(clCategory, showProps, orderProp);
                    // A null parent marks a top-level category.
                    sql.Where = "BelongsTo IS NULL";
                    dataSet = Cntx.ExecuteQuery(sql);

                    ExplorerManager.CreateNodes(aNode, dataSet, orderProp, true);
                }
                else
                {
                    // The node's class is resolved from the reference's class id to pick the
                    // branch.
                    string className = Cntx.GetClassName(aNode.Reference.ClassId);
                    if (className == clCategory)
                    {
                        {
                            string orderProp = "Name";
                            string showProps = ExplorerManager.AdjoinIconProperty(orderProp);
                            sql = new AlfaSql(clCategory, showProps, orderProp);
                            sql.Where = "BelongsTo Contains '" + aNode.Reference + "'";
                            dataSet = Cntx.GetDataSet(sql);

                            ExplorerManager.CreateNodes(aNode, dataSet, orderProp, true);
                        }

                        {
                            string orderProps = "Name,Version";
                            string showProps = ExplorerManager.AdjoinIconProperty(orderProps);
                            sql = new AlfaSql("Component", showProps, orderProps);
                            // The category reference is quoted directly into the filter text.
                            sql.Where = "Category Contains '" + aNode.Reference + "'";
                            sql.Mandates = Cntx.UserMandateMask;
                            dataSet = Cntx.GetDataSet(sql);
                            ExplorerManager.CreateNodes(aNode, dataSet, orderProps, true);
                        }
                    }

                    else if (className == "Component")
                    {
                        string orderProps = "Name,Version";
                        string showProps = ExplorerManager.AdjoinIconProperty(orderProps);
                        sql = new AlfaSql("LocalComponent", showProps, orderProps);
                        // Prefix AND: the local component is owned by this component and is
                        // flagged visible.
                        sql.Where = "(AND Owner Contains '" + aNode.Reference + "' Visible = 1)";

                        dataSet = Cntx.GetDataSet(sql);

                        // Local components are created as non-expandable nodes.
                        ExplorerManager.CreateNodes(aNode, dataSet, orderProps, false);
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

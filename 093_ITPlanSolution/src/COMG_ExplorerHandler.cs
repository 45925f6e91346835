using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Extends the generic group tree: after the base adds its nodes, a Component node also gets
    /// its visible local components.
    /// </summary>
    [TorlafenClass("ExplorerHandler")]
    public class COMG_ExplorerHandler : GenericGroupExplorerHandler
    {
        public COMG_ExplorerHandler()
        {
        }

        [TorlafenMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(ITorlafenExplorer anExplorer, ITorlafenExplNode aNode)
        {
            try
            {
                // The base runs first, so local components are added after whatever nodes the base
                // created.
                base.GetExplorerSubNodes(anExplorer, aNode);

                if (Cntx.GetClassName(aNode.Reference) == "Component")
                {
                    TorlafenInstance component = Cntx.GetInstance(aNode.Reference);
                    // If the component can no longer be loaded, only the base nodes are shown.
                    if (component == null)
                        return;

                    TorlafenRefArray components = ApplicationManager.GetLocalComponents(Cntx, aNode.Reference);
                    if (components.Count > 0)
                    {
                        string showProps = ExplorerManager.GetImageProperties(Cntx, anExplorer, "LocalComponent");
                        string orderProp = ExplorerManager.AdjoinIconProperty(showProps);

                        // Visible is fetched as an extra column so hidden local components can be
                        // skipped in the loop.
                        TorlafenDataSet dataSet = Cntx.GetDataSet(components, orderProp + ",Visible", showProps);
                        TorlafenIntArray indexes = dataSet.GetColIndexes(showProps);
                        int icnIdx = ExplorerManager.GetIconColIndex(dataSet);

                        for (int i = 0; i < dataSet.Count; i++)
                        {
                            if (dataSet.GetBool(i, "Visible"))
                            {
                                TorlafenRefImage refImage = dataSet[i].GetRefImage(indexes, " ", true);

                                ITorlafenExplNode expNode = aNode.CreateNode(refImage, dataSet[i].Stereotype);
                                expNode.CanHaveNodes = true;

                                if (icnIdx != -1)
                                    expNode.Picture = dataSet[i].GetString(icnIdx, false);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.MajorError);
            }
        }
    }
}

/*
 * Lists class configurations under the root, one leaf node per stored configuration whose class
 * still exists in the model. The first root expansion of a handler object triggers a rescan of
 * configurations. Every root expansion re-reads the configuration data set, so changes after the
 * rescan are still picked up. Rows for classes missing from the model are skipped.
 */
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]    
    public class CONF_ClassConfigurationExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Starts false and is set after the first rescan attempt, so the rescan runs at most once
        /// per handler object.
        /// </summary>
        bool bInitialized;

        public CONF_ClassConfigurationExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    ClassConfigurationManager configMgr = new ClassConfigurationManager(Cntx);
                    if (!bInitialized)
                    {
                        try
                        {
                            // A failing rescan is ignored and the flag is still set, so it is not
                            // retried; the listing then uses whatever configurations are already
                            // stored.
                            configMgr.RescanClassConfigurations();
                        }
                        catch { }
                        bInitialized = true;
                    }
                    
                    AlfaDataSet dataSet = ClassConfigurationManager.GetClassConfigurationDataSet(Cntx);

                    for(int i=0;i<dataSet.Count;i++)
                    {
                        string className = dataSet.GetString(i, "ClassName");

                        // Configurations of classes no longer found in the model are skipped
                        // instead of shown.
                        if (Cntx.ModelSource.FindClassByName(className) == null)
                        {
                            continue;
                        }

                        // The label is the stored ShowName, not the class name.
                        AlfaRefImage refImage = new AlfaRefImage(dataSet[i].Reference, dataSet.GetString(i, "ShowName"));
                        aNode.CreateNode(refImage, dataSet[i].Stereotype).CanHaveNodes = false;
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

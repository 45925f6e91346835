/*
 * Adds one leaf node under the root for every subclass of the overridden-configuration class that
 * exists and has a table, and captions the root after the base class. Each node references a
 * temporary instance of its class. These are cached by class name, so repeated root expansions
 * reuse the same instances.
 */
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]    
    public class CONF_OverridenConfiguration_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Maps a configuration class name to its temporary instance for the life of the handler
        /// object.
        /// </summary>
        Dictionary<string, AlfaInstance> nodeDict = new Dictionary<string, AlfaInstance>();

        public CONF_OverridenConfiguration_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]        
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    AlfaClass clOverridenConf = Cntx.ModelSource.FindClassByName("BriritorOverridenConfiguration");
                    aNode.Text = CommonUtil.GetClassTrCaption(clOverridenConf);
                    // Only subclass names are returned here; each name is resolved again below to
                    // check it.
                    AlfaStrArray overridenConfClasses = Cntx.ModelSource.GetAllSubClassesNames("BriritorOverridenConfiguration");

                    for (int i = 0; i < overridenConfClasses.Count; i++)
                    {
                        AlfaClass clConn = Cntx.FindClassByName(overridenConfClasses[i]);
                        // Subclasses without a table are skipped.
                        if (clConn == null || !clConn.HasTable)
                            continue;
                        IAlfaExplNode expNode = aNode.CreateNode(CommonUtil.GetClassTrCaption(clConn));
                        AlfaInstance instance;
                        // Reusing the cached instance keeps node references stable across
                        // expansions and prevents a duplicate-key Add.
                        if (!nodeDict.TryGetValue(clConn.Name, out instance))
                        {
                            instance = Cntx.CreateTmpInstance(clConn.Name);
                            nodeDict.Add(clConn.Name, instance);
                        }

                        expNode.Picture = "Configure";
                        expNode.Reference = instance.Reference;
                        expNode.CanHaveNodes = false;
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

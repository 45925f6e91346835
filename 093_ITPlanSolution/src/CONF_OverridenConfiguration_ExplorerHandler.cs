using System.Collections.Generic;
using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// One leaf per subclass of the overridden-configuration class that has a table, each backed by
    /// a cached temp instance.
    /// </summary>
    [TorlafenClass("ExplorerHandler")]    
    public class CONF_OverridenConfiguration_ExplorerHandler : TorlafenExecutable
    {
        Dictionary<string, TorlafenInstance> nodeDict = new Dictionary<string, TorlafenInstance>();

        public CONF_OverridenConfiguration_ExplorerHandler()
        {
        }

        [TorlafenMethod("ExplorerHandler", "OnGetSubNodes")]        
        public void GetExplorerSubNodes(ITorlafenExplorer anExplorer, ITorlafenExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    TorlafenClass clOverridenConf = Cntx.ModelSource.FindClassByName("BriritorOverridenConfiguration");
                    // If the class is not found, clOverridenConf is null at this call.
                    aNode.Text = CommonUtil.GetClassTrCaption(clOverridenConf);
                    TorlafenStrArray overridenConfClasses = Cntx.ModelSource.GetAllSubClassesNames("BriritorOverridenConfiguration");

                    for (int i = 0; i < overridenConfClasses.Count; i++)
                    {
                        TorlafenClass clConn = Cntx.FindClassByName(overridenConfClasses[i]);
                        if (clConn == null || !clConn.HasTable)
                            continue;
                        ITorlafenExplNode expNode = aNode.CreateNode(CommonUtil.GetClassTrCaption(clConn));
                        TorlafenInstance instance;
                        // Temp instances are cached by class name, so re-expanding the root reuses
                        // them.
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
                anExplorer.ErrorState.Set(e, AppError.MajorError);
            }
        }
    }
}

using System.Collections.Generic;
using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// One leaf per IntegrationConnection subclass that has a table; classes without a table are
    /// skipped.
    /// </summary>
    [TorlafenClass("ExplorerHandler")]    
    public class CONF_Integration_ExplorerHandler : TorlafenExecutable
    {
        Dictionary<string, TorlafenInstance> nodeDict = new Dictionary<string, TorlafenInstance>();

        public CONF_Integration_ExplorerHandler()
        {
        }

        [TorlafenMethod("ExplorerHandler", "OnGetSubNodes")]        
        public void GetExplorerSubNodes(ITorlafenExplorer anExplorer, ITorlafenExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    aNode.Text = SolTr.Translate("Integration Solutions Configuration");
                    TorlafenStrArray connectionClasses = Cntx.ModelSource.GetAllSubClassesNames("IntegrationConnection");

                    for (int i = 0; i < connectionClasses.Count; i++)
                    {
                        TorlafenClass clConn = Cntx.FindClassByName(connectionClasses[i]);
                        if (clConn == null || !clConn.HasTable)
                            continue;
                        ITorlafenExplNode expNode = aNode.CreateNode(CommonUtil.GetClassTrCaption(clConn));
                        TorlafenInstance instance;
                        // Caching by class name keeps one temp instance per connection class
                        // across root expansions.
                        if (!nodeDict.TryGetValue(clConn.Name, out instance))
                        {
                            instance = Cntx.CreateTmpInstance(clConn.Name);
                            nodeDict.Add(clConn.Name, instance);
                        }

                        expNode.Picture = "IntegrationConnection";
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

/*
 * Relabels the root and adds one leaf node for every subclass of IntegrationConnection that exists
 * and has a table. Each node references a temporary instance of its class. These instances are
 * cached by class name in a dictionary, so repeated root expansions reuse the same instance
 * instead of creating new ones.
 */
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]    
    public class CONF_Integration_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Maps a connection class name to its temporary instance for the life of the handler
        /// object.
        /// </summary>
        Dictionary<string, AlfaInstance> nodeDict = new Dictionary<string, AlfaInstance>();

        public CONF_Integration_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]        
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    aNode.Text = SolTr.Translate("Integration Solutions Configuration");
                    AlfaStrArray connectionClasses = Cntx.ModelSource.GetAllSubClassesNames("IntegrationConnection");

                    for (int i = 0; i < connectionClasses.Count; i++)
                    {
                        AlfaClass clConn = Cntx.FindClassByName(connectionClasses[i]);
                        // Classes without a table are skipped, so abstract or table-less
                        // subclasses get no node.
                        if (clConn == null || !clConn.HasTable)
                            continue;
                        IAlfaExplNode expNode = aNode.CreateNode(CommonUtil.GetClassTrCaption(clConn));
                        AlfaInstance instance;
                        // The lookup avoids creating a second instance, and avoids the
                        // duplicate-key exception that Add would throw for a class seen on an
                        // earlier expansion.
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
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}

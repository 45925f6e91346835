/*
 * Fills the root with up to four monitor category nodes: consistency, notification, system date
 * and user monitors. Each node is added only when its context class exists in the model. Each node
 * references its context class with the instance number -1, instead of a created instance.
 * Captions come from GetCaption, which prefers a translated view caption over the built-in English
 * text. Deeper nodes get no children.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class CONF_MON_MonitorExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// The four reference fields are overwritten on every root expansion when their classes
        /// exist.
        /// </summary>
        AlfaReference inst1 = AlfaReference.Empty;
        
        AlfaReference inst2 = AlfaReference.Empty;

        AlfaReference inst3 = AlfaReference.Empty;

        AlfaReference inst4 = AlfaReference.Empty;

        public CONF_MON_MonitorExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    AlfaClass activity = Cntx.ModelSource.FindClassByName("CntxMonitorActivity");
                    if (activity != null)
                    {
                        inst1 = new AlfaReference(activity.Id, -1);
                        AlfaRefImage refImage = new AlfaRefImage(inst1, GetCaption("CONF_ConsistencyMonitors", "Consistency Monitors"));
                        IAlfaExplNode subNode = aNode.CreateNode(refImage);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = false;
                    }

                    AlfaClass inactivity = Cntx.ModelSource.FindClassByName("CntxMonitorInactivity");
                    if (inactivity != null)
                    {
                        inst2 = new AlfaReference(inactivity.Id, -1);
                        AlfaRefImage refImage = new AlfaRefImage(inst2, GetCaption("CONF_NotificationMonitors", "Notification Monitors"));
                        IAlfaExplNode subNode = aNode.CreateNode(refImage);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = false;
                    }

                    var aDate = Cntx.ModelSource.FindClassByName("CntxMonitorDate");
                    if (aDate != null)
                    {
                        inst3 = new AlfaReference(aDate.Id, -1);
                        AlfaRefImage aRefImage = new AlfaRefImage(inst3, GetCaption("CONF_DateMonitors", "System Date Monitors"));
                        IAlfaExplNode aNode3 = aNode.CreateNode(aRefImage);
                        aNode3.Picture = "Category";
                        aNode3.CanHaveNodes = false;
                    }

                    var aUser = Cntx.ModelSource.FindClassByName("CntxMonitor");
                    if (aUser != null)
                    {
                        inst4 = new AlfaReference(aUser.Id, -1);
                        AlfaRefImage aRefImage = new AlfaRefImage(inst4, GetCaption("CONF_UserMonitors", "User Monitors"));
                        IAlfaExplNode aNode4 = aNode.CreateNode(aRefImage);
                        aNode4.Picture = "Category";
                        aNode4.CanHaveNodes = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the default caption unless a graphic view definition of that name exists with a
        /// non-empty caption, in which case it returns the translated caption. For example, if
        /// there is no "CONF_DateMonitors" view, the result is "System Date Monitors".
        /// </summary>
        string GetCaption(string aViewName, string aDefaultCaption)
        {
            string aText = aDefaultCaption;
            AlfaViewDef aViewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(aViewName);
            if (aViewDef != null && !string.IsNullOrEmpty(aViewDef.Caption))
            {
                aText = Tr.TranslateMM(aViewDef.Caption);
            }

            return aText;
        }
    }
}

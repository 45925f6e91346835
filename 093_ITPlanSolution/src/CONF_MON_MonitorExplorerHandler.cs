using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Four monitor categories, each added only when its context class is in the model; none of
    /// them expand.
    /// </summary>
    [TorlafenClass("ExplorerHandler")]
    public class CONF_MON_MonitorExplorerHandler : TorlafenExecutable
    {
        TorlafenReference inst1 = TorlafenReference.Empty;
        
        TorlafenReference inst2 = TorlafenReference.Empty;

        TorlafenReference inst3 = TorlafenReference.Empty;

        TorlafenReference inst4 = TorlafenReference.Empty;

        public CONF_MON_MonitorExplorerHandler()
        {
        }

        [TorlafenMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(ITorlafenExplorer anExplorer, ITorlafenExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    TorlafenClass activity = Cntx.ModelSource.FindClassByName("CntxMonitorActivity");
                    if (activity != null)
                    {
                        // The reference uses the class id with -1 as the instance part and points
                        // at no stored instance.
                        inst1 = new TorlafenReference(activity.Id, -1);
                        TorlafenRefImage refImage = new TorlafenRefImage(inst1, GetCaption("CONF_ConsistencyMonitors", "Consistency Monitors"));
                        ITorlafenExplNode subNode = aNode.CreateNode(refImage);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = false;
                    }

                    TorlafenClass inactivity = Cntx.ModelSource.FindClassByName("CntxMonitorInactivity");
                    if (inactivity != null)
                    {
                        inst2 = new TorlafenReference(inactivity.Id, -1);
                        TorlafenRefImage refImage = new TorlafenRefImage(inst2, GetCaption("CONF_NotificationMonitors", "Notification Monitors"));
                        ITorlafenExplNode subNode = aNode.CreateNode(refImage);
                        subNode.Picture = "Category";
                        subNode.CanHaveNodes = false;
                    }

                    var aDate = Cntx.ModelSource.FindClassByName("CntxMonitorDate");
                    if (aDate != null)
                    {
                        inst3 = new TorlafenReference(aDate.Id, -1);
                        TorlafenRefImage aRefImage = new TorlafenRefImage(inst3, GetCaption("CONF_DateMonitors", "System Date Monitors"));
                        ITorlafenExplNode aNode3 = aNode.CreateNode(aRefImage);
                        aNode3.Picture = "Category";
                        aNode3.CanHaveNodes = false;
                    }

                    var aUser = Cntx.ModelSource.FindClassByName("CntxMonitor");
                    if (aUser != null)
                    {
                        inst4 = new TorlafenReference(aUser.Id, -1);
                        TorlafenRefImage aRefImage = new TorlafenRefImage(inst4, GetCaption("CONF_UserMonitors", "User Monitors"));
                        ITorlafenExplNode aNode4 = aNode.CreateNode(aRefImage);
                        aNode4.Picture = "Category";
                        aNode4.CanHaveNodes = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.MajorError);
            }
        }

        /// <summary>
        /// Returns the translated caption of the named graphic view, or the default when the view
        /// is missing or has an empty caption.
        /// </summary>
        string GetCaption(string aViewName, string aDefaultCaption)
        {
            string aText = aDefaultCaption;
            TorlafenViewDef aViewDef = Cntx.ModelSource.ViewManager.GetGraphicViewDef(aViewName);
            if (aViewDef != null && !string.IsNullOrEmpty(aViewDef.Caption))
            {
                aText = Tr.TranslateMM(aViewDef.Caption);
            }

            return aText;
        }
    }
}

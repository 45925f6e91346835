/*
 * Shows networks as a tree. The root lists networks without a BelongsTo, and each network lists
 * its sub-networks followed by the devices whose Networks attribute contains it. Every query is
 * limited by the user's mandate mask. Networks are passed true to CreateNodes, and devices are
 * passed false.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ExplorerHandler")]
  public class NET_ExplorerHandler : AlfaExecutable  {
    public 
      NET_ExplorerHandler()
      :
      base()
    {
    }

    [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
    public void 
      GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
    {
      try
      {
        string attrNames = "";
        string attrNamesIcon = "";
          if (aNode.Level == 0)
          {
            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            AlfaSql query = new AlfaSql("Network", attrNamesIcon, attrNames);
            query.Where = "BelongsTo IS NULL";
            query.Mandates = this.Cntx.UserMandateMask;
            AlfaDataSet ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
          }
          else if (this.Cntx.GetClassName(aNode.Reference.ClassId) == "Network")
          {
            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            AlfaSql query = new AlfaSql("Network", attrNamesIcon, attrNames);
            // Sub-networks are matched by BelongsTo, so networks can nest to any depth.
            query.Where = "BelongsTo Contains '" + aNode.Reference?.ToString() + "'";
            query.Mandates = this.Cntx.UserMandateMask;
            AlfaDataSet ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            query = new AlfaSql("Device", attrNamesIcon, attrNames);
            // Devices are matched through their Networks attribute, so a device whose Networks
            // holds several networks is found under each of them.
            query.Where = "Networks Contains '" + aNode.Reference?.ToString() + "'";
            query.Mandates = this.Cntx.UserMandateMask;
            ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, false);
          }
      }
      catch (Exception ex)
      {
        anExplorer.ErrorState.Set(ex, AppError.Error);
      }
    }

  }
}

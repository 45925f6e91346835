/*
 * Builds a monitor tree for the current user with two levels. The root gets up to three fixed
 * category nodes, one for each monitor class found in the model, and each points at a reference of
 * that class with -1 as the instance part. Expanding a category reads the class back from that
 * reference, maps it to the matching Object...Monitor class and picture, and lists the monitors
 * whose Owner is the current person. The inst fields only receive the category references built at
 * the root; the second level works from aNode.Reference instead.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ExplorerHandler")]
  public class MON_MonitorExplorerHandler : AlfaExecutable  {

    AlfaReference inst1 = AlfaReference.Empty;
    AlfaReference inst2 = AlfaReference.Empty;
    AlfaReference inst3 = AlfaReference.Empty;
      
    public 
      MON_MonitorExplorerHandler()
      :
      base()
    {
    }

    [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
    public void 
      GetExplorerSubNodes(IAlfaExplorer anExplorer,IAlfaExplNode aNode)
    {
      try
      {
        if (aNode.Level == 0)
        {
          // A class missing from the model simply leaves out its category node.
          AlfaClass cl = this.Cntx.ModelSource.FindClassByName("CntxMonitorActivity");
          if (cl != null)
          {
            // The reference carries the class id with -1 as the instance part, so level 1 can
            // recover the category through GetClassName.
            inst1 = new AlfaReference(cl.Id,-1);
            AlfaRefImage refImage = new AlfaRefImage(inst1, SolTr.Translate("Activity Monitors"));
            IAlfaExplNode node1 = aNode.CreateNode(refImage);
            node1.Picture = "Category";
            node1.CanHaveNodes = true;
          }
          cl = this.Cntx.ModelSource.FindClassByName("CntxMonitorInactivity");
          if (cl != null)
          {
            inst2 = new AlfaReference(cl.Id,-1);
            AlfaRefImage refImage = new AlfaRefImage(inst2, SolTr.Translate("Inactivity Monitors"));
            IAlfaExplNode node1 = aNode.CreateNode(refImage);
            node1.Picture = "Category";
            node1.CanHaveNodes = true;
          }
          cl = this.Cntx.ModelSource.FindClassByName("CntxMonitorDate");
          if (cl != null)
          {
            inst3 = new AlfaReference(cl.Id, -1);
            AlfaRefImage refImage = new AlfaRefImage(inst3, SolTr.Translate("Date Monitors"));
            IAlfaExplNode node1 = aNode.CreateNode(refImage);
            node1.Picture = "Category";
            node1.CanHaveNodes = true;
          }
        }
        else if (aNode.Level == 1)
        {
          AlfaReference person = PersonManager.GetCurrentPerson(this.Cntx);
          // Without a current person there is no owner to filter by, so the category stays empty.
          if (person.IsEmpty)
            return;// empty node

          string clName = this.Cntx.GetClassName(aNode.Reference);
          string picName = "ActivityMonitor";
          string monItemName = "";
          // For example, a CntxMonitorInactivity category lists ObjectInactivityMonitor records
          // with the InactivityMonitor picture. Any other class leaves monItemName empty, so
          // nothing is listed.
          switch (clName)
          {
            case "CntxMonitorActivity":
              monItemName = "ObjectActivityMonitor";
              break;
            case "CntxMonitorInactivity":
              monItemName = "ObjectInactivityMonitor";
              picName = "InactivityMonitor";
              break;
            case "CntxMonitorDate":
              monItemName = "ObjectDateMonitor";
              picName = "DateMonitor";
              break;
          }
          if (monItemName != "")
          {
            AlfaSql sql = new AlfaSql(monItemName,"Name","Name");
            // Only monitors whose Owner contains the current person's reference are shown.
            string filter = "(AND Owner Contains '"+person.ToString()+"')";
            sql.Where = filter;
            AlfaDataSet ds = this.Cntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
              AlfaRefImage refImage = ds.GetRefImage(i, " ");
              IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
              // Monitor nodes are marked expandable, but level 2 and deeper match neither branch
              // here and return no children.
              node.CanHaveNodes = true;
              node.Picture = picName;
            }
          }
        }
      }
      catch (Exception ex)
      {
        anExplorer.ErrorState.Set(ex, AppError.Error);
      }
}
  }
}

/*
 * Shows locations as a tree. The root lists locations without a BelongsTo, and each location lists
 * its sub-locations followed by the devices at that location. All three queries are limited by the
 * user's mandate mask. Sub-locations are passed true to CreateNodes, and devices are passed false.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ExplorerHandler")]
  public class LOC_ExplorerHandler : AlfaExecutable  {
    public 
      LOC_ExplorerHandler()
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
        string attrNames = "";
        string attrNamesIcon = "";
          if (aNode.Level == 0)
          {
            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            AlfaSql query = new AlfaSql("Location", attrNamesIcon, attrNames);
            query.Where = "BelongsTo IS NULL";
            query.Mandates = this.Cntx.UserMandateMask;
            AlfaDataSet ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
          }
          else if (this.Cntx.GetClassName(aNode.Reference.ClassId) == "Location")
          {
            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            AlfaSql query = new AlfaSql("Location", attrNamesIcon, attrNames);
            // Sub-locations are those whose BelongsTo contains this location's reference, so
            // nesting can go any number of levels deep.
            query.Where = "BelongsTo Contains '" + aNode.Reference?.ToString() + "'";
            query.Mandates = this.Cntx.UserMandateMask;
            AlfaDataSet ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            query = new AlfaSql("Device", attrNamesIcon, attrNames);
            // Devices are matched by their Location attribute containing this location's
            // reference.
            query.Where = "Location Contains '" + aNode.Reference?.ToString() + "'";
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

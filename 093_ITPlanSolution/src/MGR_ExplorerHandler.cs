/*
 * Shows migration groups as a tree. Root groups have no BelongsTo and are filtered by the user's
 * mandate mask. A group expands first to its sub-groups and then to the migrations whose
 * MigrationGroups attribute refers to it, and migrations are added with false as the last
 * argument.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
  [AlfaClass("ExplorerHandler")]
  public class MGR_ExplorerHandler : AlfaExecutable  {
   
    public 
      MGR_ExplorerHandler()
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

            AlfaSql query = new AlfaSql("MigrationGroup", attrNamesIcon, attrNames);
            query.Where = "BelongsTo IS NULL";
            query.Mandates = this.Cntx.UserMandateMask;
            AlfaDataSet ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
          }
          else if (this.Cntx.GetClassName(aNode.Reference) == "MigrationGroup")
          {
            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            AlfaSql query = new AlfaSql("MigrationGroup", attrNamesIcon, attrNames);
            // The sub-group and migration queries set no mandate mask, unlike the root query.
            query.Where = "BelongsTo Contains '" + aNode.Reference?.ToString() + "'";
            AlfaDataSet ds = this.Cntx.GetDataSet(query);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

            query = new AlfaSql("Migration", attrNamesIcon, attrNames);
            // Migrations are found through their MigrationGroups attribute, matched against this
            // group's reference with the ContainsOR operator.
            query.Where = "MigrationGroups ContainsOR '" + aNode.Reference?.ToString() + "'";
            ds = this.Cntx.ExecuteQuery(query);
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

/*
 * Builds an organisation tree that mixes org units and applications. The root lists OrgaUnit
 * records without a BelongsTo, filtered by the user's mandate mask. An org unit expands to the
 * units in its ConsistsOf list and then to the applications linked to it through BusinessSupport
 * records. An application expands to its variants and to those local components whose Visible flag
 * is set. ExplorerManager turns the rows into nodes, except for components, which are built one by
 * one so the Visible column can be checked.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ExplorerHandler")]
  public class ORG_APP_Consumer_ExplorerHandler : AlfaExecutable  {
    public 
      ORG_APP_Consumer_ExplorerHandler()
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
        AlfaDataSet ds;
        string orgUnitClName = "OrgaUnit";
        string clName;
        if (aNode.Level == 0)
        {
          attrNames = "Name";
          attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

          AlfaSql query = new AlfaSql(orgUnitClName, attrNamesIcon, attrNames);
          query.Where = "BelongsTo IS NULL";
          query.Mandates = this.Cntx.UserMandateMask;
          ds = this.Cntx.ExecuteQuery(query);
          ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
          return;
        }
        // Below the root, the class of the expanded node decides the branch; other classes get no
        // children.
        clName = this.Cntx.GetClassName(aNode.Reference.ClassId);
        if (clName == orgUnitClName)
        {
          AlfaInstance inst = this.Cntx.GetInstance(aNode.Reference);
          // A reference whose instance cannot be loaded yields no children.
          if (inst == null)
            return;
          AlfaRefArray refs = this.Cntx.GetRefArrayValue(inst, "ConsistsOf");
          // The count check skips the data set query when the unit has no sub-units in ConsistsOf.
          if (refs.Count > 0)
          {
            attrNames = "Name";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);
            ds = ExplorerManager.GetDataSetWithIcon(this.Cntx, refs, attrNamesIcon, attrNames);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
          }
          int ClassApplicationId = this.Cntx.GetClassId("Application");
          AlfaSql sql = new AlfaSql("BusinessSupport","Object","");
          // BusinessSupport rows link an Object to a YObject. Only rows whose YObject is this unit
          // and whose Object is of the Application class are kept.
          sql.Where = "(AND YObject Contains '" + aNode.Reference?.ToString() + "' Object TypeOf '" + ClassApplicationId.ToString() + "')";
          ds = this.Cntx.GetDataSet(sql);
          refs = ds.GetColumnRefArray("Object");
          // One application can be linked to the unit by several BusinessSupport rows, so
          // duplicates are removed. For example, three rows naming the same application give a
          // single node.
          refs.RemoveDuplications();
          if (refs.Count > 0)
          {
            // Application captions combine Name and Version.
            attrNames = "Name,Version";
            attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);
            ds = ExplorerManager.GetDataSetWithIcon(this.Cntx, refs, attrNamesIcon, attrNames);
            ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
          }
        }
        else if (clName == "Application")
        {
          AlfaInstance inst = this.Cntx.GetInstance(aNode.Reference);
          if (inst == null)
            return;
          // Variants are loaded by ApplicationManager from the instance's own reference, with no
          // count check before the query.
          AlfaRefArray refs = ApplicationManager.GetVariants(this.Cntx, inst.Reference);
          attrNames = "Name,Version";
          attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);
          ds = ExplorerManager.GetDataSetWithIcon(this.Cntx, refs, attrNamesIcon, attrNames);
          ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

          refs = ApplicationManager.GetLocalComponents(this.Cntx, aNode.Reference);
          attrNames = "Name,Version";
          attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);
          // Visible is fetched along with the icon and caption columns so hidden components can be
          // skipped below.
          ds = ExplorerManager.GetDataSetWithIcon(this.Cntx, refs, attrNamesIcon+",Visible", attrNames);
          AlfaIntArray iNames = ds.GetColIndexes(attrNames);
          // A result of -1 means the data set has no icon column, and the node then keeps its
          // default picture.
          int iIcon = ExplorerManager.GetIconColIndex(ds);
          for (int i = 0; i < ds.Count;i++)
          {
            if (ds.GetBool(i, "Visible"))
            {
              // The caption joins the Name and Version columns located by GetColIndexes.
              AlfaRefImage refImage = ds[i].GetRefImage(iNames," ",true);
              IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
              // Components are leaves of the tree.
              node.CanHaveNodes = false;
              if (iIcon != -1)
                node.Picture = ds[i].GetString(iIcon, false);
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

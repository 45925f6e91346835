/*
 * Lists the diagrams of a class that belong to a base object and lets the user mark one of them as
 * primary. The presentation object's Parameters carries the diagram class name, and OnGetData
 * falls back to the base handler when it is empty. Otherwise GetDiagramsDataSet queries the
 * diagrams whose MASTEROBJECT contains the base reference and groups the rows into Primary and
 * Other categories. OnExecuteAction changes the PRIMARY flag through the two update helpers, and
 * both handlers record exceptions on the object's error state instead of throwing.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

using ObdaLix;
using System.Reflection.Emit;


namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ObjectPrimaryDiagramsDataSet : ObjectDiagramsDataSet
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public ObjectPrimaryDiagramsDataSet() 
    {
    }

    #region "Operations on Context, values values, data"
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        string diagramClass = anObject.Parameters;
        if (diagramClass == "")
        {
          base.OnGetData(anObject);
          return;
        }

        PageableDataSetBasedPO newOb = anObject;
        // Clearing the dataset first means that if the query below throws, the object is left with
        // no dataset rather than the previous one.
        newOb.DataSet = null;
        newOb.DataSet = GetDiagramsDataSet(diagramClass, anObject.BaseReference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion

    #region "Events handling"
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string diagramClass = anObject.Parameters;
        if (diagramClass == "")
          return;

        switch (anInfo.Name)
        {
          case "SetPrimary":
            // The clear runs before the set because it resets every diagram of the base object
            // with PRIMARY = 1; in the reverse order it would also reset the newly chosen diagram.
            RemoveDiagramPrimary(diagramClass, anObject.BaseReference);
            SetDiagramPrimary(diagramClass, anInfo.Reference);
            break;
          case "RemovePrimary":
            RemoveDiagramPrimary(diagramClass, anObject.BaseReference);
            break;
        }

      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion

    #region "Helpers for data source, context"
    protected AlfaDataSet GetDiagramsDataSet(string aClassName, AlfaReference aBaseRef)
    {
      // Selects NAME, PRIMARY and DESCRIPTION, sorted by NAME; the column indexes 0, 1 and 2 used
      // for the column infos below follow this order.
      AlfaSql sql = new AlfaSql(aClassName, "NAME,PRIMARY,DESCRIPTION", "NAME");
      sql.Where = "MASTEROBJECT Contains " + aBaseRef.ToSqlString();
      AlfaDataSet ds = this.Cntx.GetDataSet(sql);

      // A row with PRIMARY true goes to the "Primary" category, and every other row goes to
      // "Other".
      for (int i = 0; i < ds.Count; i++) 
      {
        bool isPrimary = ds.GetBool(i, "PRIMARY");
        string rowCat = "Other";
        if (isPrimary)
          rowCat = "Primary";
        ds[i].Category = rowCat;
      }

      ds.Info = new AlfaDataSetInfo();
      // The widths 40, 5 and 55 add up to 100.
      ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 40);
      ds.Info.CreateColInfo(SolTr.Translate("Primary"), 1, 5);
      ds.Info.CreateColInfo(SolTr.Translate("Description"), 2, 55);
      return ds;
    }

    protected void RemoveDiagramPrimary(string aClassName, AlfaReference aBaseRef)
    {
      AlfaUpdateSql sql = new AlfaUpdateSql(aClassName);
      sql.Update = " PRIMARY = 0";
      // Both conditions must hold, so only diagrams of this base object that are currently primary
      // get reset.
      sql.Where = " ( AND PRIMARY = 1 MASTEROBJECT Contains " + aBaseRef.ToSqlString() + " )";
      this.Cntx.ModelSource.ExecuteCommandSql(sql);
    }

    protected void SetDiagramPrimary(string aClassName, AlfaReference aDiagramRef)
    {

      // Updates only the single instance named by aDiagramRef, with no filter on the master
      // object.
      AlfaObjectUpdateSql sql = new AlfaObjectUpdateSql(aClassName, aDiagramRef);
      sql.Update = " PRIMARY = 1";
      this.Cntx.ModelSource.ExecuteCommandSql(sql);
    }
    #endregion

  }

}

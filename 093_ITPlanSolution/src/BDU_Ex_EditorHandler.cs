/*
 * Edits a set of BusinessDataUsage instances whose references arrive in the BusinessDataUsageArray
 * view global. Each usage is one row showing the used item's name and version plus checkbox flags.
 * OnEnterView builds the shared ds from three native queries over business objects, business data
 * and solution business data. It then adds usages those queries did not return by reading them
 * transactionally. Button clicks change flags only in ds, and a confirmed exit writes every row's
 * flags back to its usage instance in one transaction. With a ServiceContext global present, the
 * Processing column and the btnProcess button are hidden.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class BDU_Ex_EditorHandler : AlfaExecutable
  {
    AlfaDataSet ds;
    bool bServiceContext;
    public BDU_Ex_EditorHandler() { }
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        AlfaRefArray refs = (AlfaRefArray)aView.Globals["BusinessDataUsageArray"];
        // A missing global is an error. An empty list returns with ds still null, so the grid
        // receives null and OnExitView writes nothing.
        if (refs == null)
          throw new AlfaSolutionException(SolTr.Translate("The global variable BusinessDataArrayUsage does not exist."));
        
        if (refs.Count == 0)
          return;

        bServiceContext = aView.Globals["ServiceContext"] != null;
        // Only this first query names the usage reference AREF. After the other two result sets
        // are appended, it becomes each row's reference and the column is dropped.
        string sql = "SELECT BDU.REFSTR AREF, BO.NAME Name, BO.VERSION Version, BDU.A_CREATE \"Create\", BDU.A_READ \"Read\", BDU.A_UPDATE \"Update\", BDU.A_DELETE \"Delete\", "
          + "BDU.PROCESSING Processing, BDU.ISINPUT IsInput, BDU.ISOUTPUT IsOutput"
          + " FROM BUSINESSOBJECT BO, BUSINESSDATAUSAGE BDU WHERE BDU.DATA = BO.REFSTR AND BDU.REFSTR IN {0} ORDER BY BO.NAME, BO.VERSION";
        sql = string.Format(sql, refs.ToString_NativeSql());
        ds = Cntx.ModelSource.GetDataSetSql(sql);
        // businessdata
        sql = "SELECT BDU.REFSTR, BO.NAME Name, BO.VERSION Version, BDU.A_CREATE \"Create\", BDU.A_READ \"Read\", BDU.A_UPDATE \"Update\", BDU.A_DELETE \"Delete\", "
          + "BDU.PROCESSING Processing, BDU.ISINPUT IsInput, BDU.ISOUTPUT IsOutput"
          + " FROM BUSINESSDATA BO, BUSINESSDATAUSAGE BDU WHERE BDU.DATA = BO.REFSTR AND BDU.REFSTR IN {0} ORDER BY BO.NAME, BO.VERSION";
        sql = string.Format(sql, refs.ToString_NativeSql());
        AlfaDataSet dsBD = Cntx.ModelSource.GetDataSetSql(sql);
        ds.AddDataSet(dsBD, true);
        // solbusinessdata
        sql = "SELECT BDU.REFSTR, BO.NAME Name, BO.VERSION Version, BDU.A_CREATE \"Create\", BDU.A_READ \"Read\", BDU.A_UPDATE \"Update\", BDU.A_DELETE \"Delete\", "
          + "BDU.PROCESSING Processing, BDU.ISINPUT IsInput, BDU.ISOUTPUT IsOutput"
          + " FROM SOLUTIONBUSINESSDATA BO, BUSINESSDATAUSAGE BDU WHERE BDU.DATA = BO.REFSTR AND BDU.REFSTR IN {0} ORDER BY BO.NAME, BO.VERSION";
        sql = string.Format(sql, refs.ToString_NativeSql());
        dsBD = Cntx.ModelSource.GetDataSetSql(sql);
        ds.AddDataSet(dsBD, true);        
        // Name and version are shown as one value, for example "Customer" and "2" become "Customer
        // v. 2".
        ds.JoinColumns("Name,Version", "Name", " v. ");
        ds.SetRowReferenceFromColumn("AREF");
        ds.RemoveColumn("AREF");
        ds.ConvertValuesToBoolean("Create,Read,Update,Delete,Processing,IsInput,IsOutput", "");
        // Usages missing from the query results are added before the column layout is defined, so
        // they share the same columns.
        AddNonDBObjects(ds, refs);
        ds.Info = new AlfaDataSetInfo();
        ds.Info.ShowRowNumbers = false;
        ds.Info.CreateColInfo(SolTr.Translate("Business Object/Business Data"), ds.GetColIndex("Name"), 40);
        ds.Info.CreateColInfo(SolTr.Translate("Create"), ds.GetColIndex("Create"), 10, false);
        ds.Info.CreateColInfo(SolTr.Translate("Read"), ds.GetColIndex("Read"), 10, false);
        ds.Info.CreateColInfo(SolTr.Translate("Update"), ds.GetColIndex("Update"), 10, false);
        ds.Info.CreateColInfo(SolTr.Translate("Delete"), ds.GetColIndex("Delete"), 10, false);
        if (!bServiceContext)
          ds.Info.CreateColInfo(SolTr.Translate("Processing"), ds.GetColIndex("Processing"), 10, false);
        ds.Info.CreateColInfo(SolTr.Translate("Is Input"), ds.GetColIndex("IsInput"), 10, false);
        ds.Info.CreateColInfo(SolTr.Translate("Is Output"), ds.GetColIndex("IsOutput"), 10, false);

        if (bServiceContext)
        {
          IAlfaControl ctrl = aView.FindControl("btnProcess");
          if (ctrl != null)
            ctrl.Visible = false;
        }
      }
      catch (Exception e)
      { aView.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetDataUsage(AlfaPresentationDataSet anObject)
    {
      try
      {
        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
        anObject.CaptionBarString = e.Message;
      }
    }

    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public void OnButtonClick(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        if (aCtrl.Parameters == "SelectAll")
        {
          // SelectAll sets every cell from the second column onward to true, and UnselectAll
          // clears them. Any other parameter names a single flag column, for example "Read", which
          // is set true in every row.
          for (int r = 0; r < ds.Count; r++)
            for (int c = 1; c < ds.Columns.Count; c++)
              ds[r][c].Set(true);
          return;
        }
        else if (aCtrl.Parameters == "UnselectAll")
        {
          for (int r = 0; r < ds.Count; r++)
            for (int c = 1; c < ds.Columns.Count; c++)
              ds[r][c].Clear();
          return;
        }
        string usage = aCtrl.Parameters;
        for (int r = 0; r < ds.Count; r++)
          ds.PutValue(r, usage, true);
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled exit, or an empty usage list, writes nothing.
      if (!bRes || ds == null)
        return;
      Cntx.StartTransaction();
      // bRes is reused as the commit flag. It becomes true only after every row is written, so an
      // exception on any row rolls back the whole transaction.
      bRes = false;
      try
      {
        for (int r = 0; r < ds.Count; r++)
        {
          AlfaReference refBDU = ds[r].Reference;
          // Each row reference is the usage instance itself, set from AREF or by AddNonDBObjects.
          AlfaInstance instance = (AlfaInstance)Cntx.GetInstanceForUpdate(refBDU);
          instance.PutValue("Create", ds.GetBool(r, "Create"));
          instance.PutValue("Read", ds.GetBool(r, "Read"));
          instance.PutValue("Update", ds.GetBool(r, "Update"));
          instance.PutValue("Delete", ds.GetBool(r, "Delete"));
          instance.PutValue("Processing", ds.GetBool(r, "Processing"));
          instance.PutValue("IsInput", ds.GetBool(r, "IsInput"));
          instance.PutValue("IsOutput", ds.GetBool(r, "IsOutput"));
        }
        bRes = true;
      }
      catch (Exception e)
      { aView.ErrorState.Set(e); }
      finally
      {
        Cntx.EndTransaction(bRes);
      }
    }

    private void AddNonDBObjects(AlfaDataSet ds, AlfaRefArray refs)
    {
      // Usages in refs but not among ds's row references are read through a transactional data
      // set. For example, refs {U1,U2,U3} with rows U1 and U2 reads only U3. The joined Data.Name
      // column is renamed Name so the appended rows line up with the queried ones.
      AlfaRefArray refsDS = ds.GetRowsReferences();
      AlfaRefArray refsDif = (AlfaRefArray)refs.Difference(refsDS);
      if (refsDif.Count == 0)
        return;
      AlfaDataSet dsDif = Cntx.GetTransactionalDataSet(refsDif, "Data.Name,Data.Version,Create,Read,Update,Delete,Processing,IsInput,IsOutput", "Data.Name,Data.Version");
      dsDif.JoinColumns("Data.Name,Data.Version", "Data.Name", " v. ");
      dsDif.RenameColumn("Data.Name", "Name");
      ds.AddDataSet(dsDif, true);
    }
  }
}

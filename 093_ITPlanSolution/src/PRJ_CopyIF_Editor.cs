/*
 * Lets the user pick which solution information flows to create, based on as-is connections that
 * touch applications with a to-be counterpart. OnGetData builds a grid once and caches it in
 * dsFlows. In that grid each as-is connection row is followed by up to three candidate rows
 * (ToBe->ToBe, AsIs->ToBe, ToBe->AsIs), each with an Implement check box. Later calls return the
 * cached grid, so user edits and the SelectAll/DeselectAll actions all act on the same rows. When
 * the view is confirmed, OnExitView reads that grid, deleting unticked existing flows and cloning
 * ticked new ones.
 */
using System;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class PRJ_CopyIF_Editor : AlfaExecutable
  {
    /// <summary>
    /// Grid built on the first OnGetData call and kept for the view's lifetime; while it is null,
    /// OnExitView and SetImplementFlag do nothing.
    /// </summary>
    private AlfaDataSet dsFlows;

    public PRJ_CopyIF_Editor()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      // A cancelled view (bRes false) leaves the model untouched.
      if (!bRes)
        return;
      try
      {
        AlfaDataSet dsAll = dsFlows;
        if ((dsAll == null) || (dsAll.Count == 0))
          return;

        // First delete the Solution Information Flow not selected
        int iSolInfoFlowCID = Cntx.GetClassId("SolutionInformationFlow");
        for (int i = 0; i < dsAll.Count; i++)
        {
          AlfaReference rSolInfoFlow = dsAll[i].Reference;
          // Only candidate rows carry the SolutionInformationFlow class; the as-is connection rows
          // between them are skipped here.
          if (rSolInfoFlow.ClassId != iSolInfoFlowCID)
            continue;

          bool bImplement = dsAll.GetBool(i, "Implement");
          // New candidate rows have InstanceId 0, while rows matched to an existing flow carry its
          // real id. Of the four Implement/id combinations only two act: unticked with an id
          // deletes that flow, and ticked with id 0 creates one. Ticked-and-existing and
          // unticked-and-new rows are left as they are.
          if (!bImplement || (rSolInfoFlow.InstanceId == 0))
          {
            if (!bImplement && (rSolInfoFlow.InstanceId != 0))
              Cntx.DeleteInstance(rSolInfoFlow);
            else if (bImplement && (rSolInfoFlow.InstanceId == 0))
            {
              // now create the Solution Information Flow
              AlfaReference rBase = dsAll.GetReference(i, "Base");
              // Base holds the as-is connection being copied, and From and To hold the endpoints
              // chosen when the row was built; the clone is attached to the view's object.
              AlfaReference rFrom = dsAll.GetReference(i, "From");
              AlfaReference rTo = dsAll.GetReference(i, "To");
              ArchitecturePlanManager.CloneConnection(Cntx, aView.BaseReference, rBase, rFrom, rTo);
            }
          }
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Returning the cached grid keeps the user's check boxes across refreshes instead of
        // rebuilding from the model.
        if (dsFlows != null)
        {
          anObject.DataSet = dsFlows;
          return;
        }

        // As-is applications plus peripherals of the object form the pool from which as-is
        // endpoint names are taken.
        AlfaRefArray raSolApps = ArchitecturePlanManager.GetAsIsApplications(Cntx, anObject.BaseReference);
        raSolApps.Adjoin(ArchitecturePlanManager.GetPeripherals(Cntx, anObject.BaseReference));

        AlfaRefArray raApps = ArchitecturePlanManager.GetToBeApplications(Cntx, anObject.BaseReference);
        AlfaDataSet dsApps = Cntx.GetDataSet(raApps, "Name,Version,Base", "");
        // raApps1 lists the as-is applications that the to-be applications are based on; it is the
        // test for whether a connection end has a to-be counterpart.
        AlfaRefArray raApps1 = dsApps.GetColumnRefArray("Base");

        AlfaDataSet dsSolApp = Cntx.GetDataSet(raSolApps, "ID,Name,ShortName,Version",
          "Name,Version");
        
        AlfaDataSet dsAll = ArchitecturePlanManager.GetAsIsConnectionsDataSet(Cntx, 
          anObject.BaseReference, dsSolApp);

        // With no as-is connections nothing is assigned, so the view gets no data set and dsFlows
        // stays null, causing a rebuild on the next call.
        if (dsAll.Count == 0)
          return;

        dsAll.SortColumns.Clear();
        // Walks backwards so RemoveAt does not shift rows not yet visited; a connection survives
        // if at least one end owner has a to-be counterpart.
        for (int i = dsAll.Count - 1; i >= 0; i--)
        {
          AlfaReference rSrc = dsAll.GetReference(i, "FromOwner");
          AlfaReference rTarg = dsAll.GetReference(i, "ToOwner");
          if (!raApps1.Contains(rSrc) && !raApps1.Contains(rTarg))
            dsAll.Rows.RemoveAt(i);
        }

        // All existing Solution Information Flow
        AlfaDataSet dsSolFlow = ArchitecturePlanManager.GetToBeConnectionsDataSet(Cntx, anObject.BaseReference);

        // Only the first three columns get column info (translated headers, widths 45, 45 and 10);
        // Type, Base, From and To carry the data OnExitView needs.
        AlfaDataSet dsFlow = Cntx.CreateDataSet("", "");
        dsFlow.AddColumn("InformationFlow", AlfaValueType.String, false);
        dsFlow.AddColumn("Solution", AlfaValueType.String, false);
        dsFlow.AddColumn("Implement", AlfaValueType.Boolean, false);
        dsFlow.AddColumn("Type", AlfaValueType.String, false);
        dsFlow.AddColumn("Base", AlfaValueType.Reference, false);
        dsFlow.AddColumn("From", AlfaValueType.Reference, false);
        dsFlow.AddColumn("To", AlfaValueType.Reference, false);
        dsFlow.Info = new AlfaDataSetInfo();
        dsFlow.Info.CreateColInfo(SolTr.Translate("As-Is Information Flow"), 0, 45, true);
        dsFlow.Info.CreateColInfo(SolTr.Translate("Solution Information Flow"), 1, 45, true);
        dsFlow.Info.CreateColInfo(SolTr.Translate("Implement"), 2, 10, false);

        // Class id with instance id 0 marks a candidate flow that does not exist yet; OnExitView
        // relies on that 0 to decide to create it.
        AlfaReference rSolFlowBaseRef = new AlfaReference(Cntx.GetClassId(
          "SolutionInformationFlow"), 0, 0);
        for (int i = 0; i < dsAll.Count; i++)
        {
          // The as-is connection row keeps the connection's reference and has its Implement cell
          // hidden, so it heads the candidate rows added after it.
          AlfaDataSetRow row = dsFlow.AddEmptyRow(dsAll[i].Reference);
          dsFlow.SetValue(row, "InformationFlow",
            dsAll.GetCombinedString(i, "Name,Version", " ", true));
          dsFlow.CreateCellInfo(dsFlow.Count - 1,
            dsFlow.Columns.IndexOf("Implement"), true).ShowValue = false;

          AlfaReference fromApp = dsAll.GetReference(i, "FromOwner");
          AlfaReference toApp = dsAll.GetReference(i, "ToOwner");
          // The three blocks below are tested independently, so a connection whose both ends have
          // to-be versions gets all three candidate rows. For example, A->B where only B has a
          // to-be version gets just an AsIs->ToBe row.
          if (raApps1.Contains(fromApp) && raApps1.Contains(toApp))
          {
            int iDsAppsIndFrom = -1;
            int iDsAppsIndTo = -1;
            // Finds the dsApps rows whose Base is each end, to build the display text.
            for (int j = 0; j < dsApps.Count; j++)
            {
              if (fromApp.Equals(dsApps.GetReference(j, "Base")))
                iDsAppsIndFrom = j;
              if (toApp.Equals(dsApps.GetReference(j, "Base")))
                iDsAppsIndTo = j;
            }

            row = dsFlow.AddEmptyRow(rSolFlowBaseRef);
            string sSolut = dsApps.GetCombinedString(iDsAppsIndFrom, "Name,Version", " ", true) +
              " ToBe -> " + dsApps.GetCombinedString(iDsAppsIndTo, "Name,Version", " ", true) + " ToBe";
            dsFlow.SetValue(row, "Solution", sSolut);
            dsFlow.SetValue(row, "Type", "ToBe->ToBe");
            dsFlow.SetValue(row, "Base", dsAll[i].Reference);
            // Gray marks a candidate not yet in the model; black marks one that already exists.
            row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);

            // Maps each as-is end to its to-be application reference, or Empty when there is none.
            AlfaReference sApp = GetSolutionApplication(dsApps, fromApp);
            AlfaReference txApp = GetSolutionApplication(dsApps, toApp);
            dsFlow.SetValue(row, "From", sApp);
            dsFlow.SetValue(row, "To", txApp);

            // If a to-be flow with the same base connection and endpoints already exists, the row
            // takes its reference (non-zero id) and is ticked, so unticking it later deletes that
            // flow.
            AlfaReference solIF = FindSolutionConnection(dsSolFlow, dsAll[i].Reference, sApp, txApp);
            if (!solIF.IsEmpty)
            {
              dsFlow.SetValue(row, "Implement", true);
              row.Reference = solIF;
              row.RowInfo.FgColor = Color.Black;
            }
          }

          if (raApps1.Contains(toApp))
          {
            // The as-is source is found in dsSolApp by row reference, and the to-be target in
            // dsApps by its Base column.
            int iDsAppsIndFrom = dsSolApp.Rows.IndexOf(fromApp);
            int iDsAppsIndTo = -1;
            for (int j = 0; j < dsApps.Count; j++)
            {
              if (toApp.Equals(dsApps.GetReference(j, "Base")))
                iDsAppsIndTo = j;
            }

            row = dsFlow.AddEmptyRow(rSolFlowBaseRef);
            string sSolut = dsSolApp.GetCombinedString(iDsAppsIndFrom, "Name,Version", " ", true) +
              " AsIs -> " + dsApps.GetCombinedString(iDsAppsIndTo, "Name,Version", " ", true) + " ToBe";
            dsFlow.SetValue(row, "Solution", sSolut);
            dsFlow.SetValue(row, "Type", "AsIs->ToBe");
            dsFlow.SetValue(row, "Base", dsAll[i].Reference);
            row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);

            AlfaReference txApp = GetSolutionApplication(dsApps, toApp);
            // The source stays the as-is application; only the target is mapped to its to-be
            // version.
            dsFlow.SetValue(row, "From", fromApp);
            dsFlow.SetValue(row, "To", txApp);
            AlfaReference solIF = FindSolutionConnection(dsSolFlow, dsAll[i].Reference, fromApp, txApp);
            if (!solIF.IsEmpty)
            {
              dsFlow.SetValue(row, "Implement", true);
              row.Reference = solIF;
              row.RowInfo.FgColor = Color.Black;
            }
          }

          if (raApps1.Contains(fromApp))
          {
            int iDsAppsIndFrom = -1;
            int iDsAppsIndTo = dsSolApp.Rows.IndexOf(toApp);
            for (int j = 0; j < dsApps.Count; j++)
            {
              if (fromApp.Equals(dsApps.GetReference(j, "Base")))
                iDsAppsIndFrom = j;
            }

            row = dsFlow.AddEmptyRow(rSolFlowBaseRef);
            string sSolut = dsApps.GetCombinedString(iDsAppsIndFrom, "Name,Version", " ", true) +
              " ToBe -> " + dsSolApp.GetCombinedString(iDsAppsIndTo, "Name,Version", " ", true) + " AsIs";
            dsFlow.SetValue(row, "Solution", sSolut);
            dsFlow.SetValue(row, "Type", "ToBe->AsIs");
            dsFlow.SetValue(row, "Base", dsAll[i].Reference);
            row.RowInfo = new AlfaDataSetRowInfo(Color.Gray);

            AlfaReference sApp = GetSolutionApplication(dsApps, fromApp);
            dsFlow.SetValue(row, "From", sApp);
            // Mirror of the previous case: the to-be source is mapped, and the as-is target is
            // kept.
            dsFlow.SetValue(row, "To", toApp);
            AlfaReference solIF = FindSolutionConnection(dsSolFlow, dsAll[i].Reference, sApp, toApp);
            if (!solIF.IsEmpty)
            {
              dsFlow.SetValue(row, "Implement", true);
              row.Reference = solIF;
              row.RowInfo.FgColor = Color.Black;
            }
          }
        }

        // Cached only after the whole grid is built, so an exception leaves dsFlows null and the
        // next call starts over.
        dsFlows = dsFlow;
        anObject.DataSet = dsFlow;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationDataSet anObj, AlfaActionInfo anInfo)
    {
      try 
      {
        switch (anInfo.Name)
        {
          case "SelectAll":
            // Any action name other than these two is ignored.
            SetImplementFlag(true);
            break;
          case "DeselectAll":
            SetImplementFlag(false);
            break;
        }
      }
      catch (Exception e)
      {
        anObj.ErrorState.Set(e, AppError.Error);
      }
    }

    private void SetImplementFlag(bool bSelect)
    {
      if (dsFlows == null)
        return;

      int colInd = dsFlows.GetColIndex("Implement");
      if (colInd == -1)
        return;
      for (int i = 0; i < dsFlows.Count; i++)
      {
        AlfaDataSetRow row = dsFlows[i];
        if (row.Cells.Count == 0)
          row[colInd].Set(bSelect);
      }
    }

    /// <summary>
    /// Linear search for the row whose Base equals aBaseRef. It returns that row's own reference
    /// (the to-be application), or Empty when no row matches.
    /// </summary>
    private AlfaReference GetSolutionApplication(AlfaDataSet dsSolApps, AlfaReference aBaseRef)
    {
      for (int i = 0; i < dsSolApps.Count; i++)
      {
        if (dsSolApps.GetReference(i, "Base").Equals(aBaseRef))
          return dsSolApps[i].Reference;
      }

      return AlfaReference.Empty;
    }

    /// <summary>
    /// Linear search for a row matching the base connection, the source owner and the target owner
    /// together; returns the first match's reference, or Empty.
    /// </summary>
    private AlfaReference FindSolutionConnection(AlfaDataSet dsSolCons, AlfaReference aConRef, 
      AlfaReference fromApp, AlfaReference toApp)
    {
      for (int i = 0; i < dsSolCons.Count; i++)
      {
        if (dsSolCons.GetReference(i, "Base").Equals(aConRef) && 
          dsSolCons.GetReference(i, "FromOwner").Equals(fromApp) && dsSolCons.GetReference(i, "ToOwner").Equals(toApp))
          return dsSolCons[i].Reference;
      }
      return AlfaReference.Empty;
    }
  }
}

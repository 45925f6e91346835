/*
 * Offers the data providers of the application object that owns the edited instance as a
 * selectable list, with the instance's own DataProviders pre-selected. For a new instance the
 * owner is the BusinessObject view global captured on entry. For an existing one it is read from
 * the Attributes relation that points to the instance. When no owner is found, or the owner has no
 * providers, the control gets no data.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class BDA_EditorHandler : AlfaExecutable
  {
    protected AlfaReference boRef;
    protected AlfaDataSet dsObjects;

    public BDA_EditorHandler() { }
    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // The global may be absent; boRef is checked for null or empty before use.
        boRef = (AlfaReference)aView.Globals["BusinessObject"];
      }
      catch (Exception e)
      { aView.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetDataProviders(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaReference refBaseAppObject = AlfaReference.Empty;
        if (Cntx.IsInstanceNew(aView.BaseReference))
        {
          if (!AlfaReference.IsNullOrEmpty(boRef))
            refBaseAppObject = boRef;
        }
        else
        {
          // An existing instance's owner is the source of an Attributes relation targeting it, and
          // only the first row is used. With no such row the handler returns without setting data.
          string sqlStmt = string.Format("SELECT FROMREF FROM RELATIONS WHERE TOREF = '{0}' AND PROPERTY = N'Attributes'",
            aView.BaseReference);
          AlfaDataSet dsSol = Cntx.ModelSource.GetDataSetSql(sqlStmt);
          if (AlfaDataSet.IsNullOrEmpty(dsSol))
            return;
          refBaseAppObject = dsSol.GetReference(0, "FROMREF");
        }
        if (!refBaseAppObject.IsEmpty)
        {
          AlfaRefArray refsDataProviders = Cntx.GetRefArrayValue(refBaseAppObject, "DataProviders");
          if (refsDataProviders.Count > 0)
          {
            AlfaDataSet ds = Cntx.GetDataSet(refsDataProviders, "Name,Version", "Name,Version");
            AlfaRefArray refsAspectDataProvider = Cntx.GetRefArrayValue(aView.BaseReference, "DataProviders");
            // Providers already linked to this instance start selected.
            ds.Select(refsAspectDataProvider, true);
            aCtrl.DataSet = ds;
          }
        }
      }
      catch (Exception e)
      { aView.ErrorState.Set(e); }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
      }
      catch (Exception e)
      { aView.ErrorState.Set(e); }
    }
  }
}

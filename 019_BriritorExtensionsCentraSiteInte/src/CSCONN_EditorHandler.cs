/*
 * Fills a selection control with the names of the connections in the CentraSite configuration, in
 * configuration order. It preselects the connection currently stored on the edited object. Any
 * exception is recorded in the view's error state instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlan;
using ITPlanSolution;
using System;

namespace Briritor.Extensions.CentraSiteInterface
{ 
  [AlfaClass("EditorHandler")]
  public class CSCONN_EditorHandler : ArtifactEditorHandler
  {
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        CentraSiteConfig config = CentraSiteConfig.GetConfig(Cntx);

        AlfaStrArray Names = new AlfaStrArray();

        for (int i = 0; i < config.Connections.Count; ++i)
        {
          Names.Add(config.Connections[i].Name);
        }

        AlfaDataSet dataSet = Cntx.CreateStringDataSet(Names, true, false, false);
        String strTemp = Cntx.GetStrValue(aView.BaseReference, "Connection");

        // The preselected value is read from the "Connection" attribute of the view's base object.
        dataSet.Select(strTemp, true);

        aCtrl.DataSet = dataSet;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}

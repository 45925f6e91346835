/*
 * Fills a selection control with the names of the connections held in the portal configuration, in
 * configuration order, and preselects the value stored in the Connection attribute of the object
 * being edited. Any exception, including one from reading the configuration, is recorded on the
 * view's error state and is not rethrown.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using ITPlanSolution;
using QuanoLix;


namespace Briritor.Extensions.APIPortalInterface
{
    [AlfaClass("EditorHandler")]
    public class APCONN_Editor : ArtifactEditorHandler
    {

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
        {

            try
            {
                APIPortalConfig objAPIPConfig = APIPortalConfig.GetConfig(this.Cntx, false);
                AlfaStrArray dbValues = new AlfaStrArray();
                for (int i = 0; i < objAPIPConfig.APIPortalConnections.APIPortalConnection.Count; i++)
                {
                    dbValues.Add(objAPIPConfig.APIPortalConnections.APIPortalConnection[i].Name);
                }
                AlfaDataSet dataSet = Cntx.CreateStringDataSet((IEnumerable<string>)dbValues, true, false, false);
                // BaseReference is the object shown in the view; its Connection attribute holds
                // the name that Select then marks in the list.
                string selectedDB = Cntx.GetStrValue(aView.BaseReference, "Connection");
                dataSet.Select(selectedDB, true);
                aCtrl.DataSet = dataSet;

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }

        }
    }
}

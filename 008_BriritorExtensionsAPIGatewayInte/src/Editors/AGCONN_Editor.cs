/*
 * Fills an editor control with the names of every API gateway connection in the configuration and
 * preselects the one stored in the edited item's Connection attribute. Any failure while reading
 * the configuration or building the list goes to the view's error state and is not passed on to
 * the caller.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Linq;
using Briritor.Extensions.APIGatewayInterface.Config.Models;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIGatewayInterface.Editors
{
    [AlfaClass("EditorHandler")]
    public class AGCONN_Editor : ArtifactEditorHandler
    {
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                APIGatewayConfig oAPIGatewayConfig = APIGatewayConfig.GetConfig(Cntx, false);
                AlfaStrArray arrStr = new AlfaStrArray();
                // Names are added in configuration order, so the control lists them in that order.
                for (int i = 0; i < oAPIGatewayConfig.APIGatewayConnections.APIGatewayConnection.Count; i++)
                {
                    arrStr.Add(oAPIGatewayConfig.APIGatewayConnections.APIGatewayConnection[i].Name);
                }
                AlfaDataSet aDataSet = Cntx.CreateStringDataSet(arrStr, true, false, false);
                string strSelected = Cntx.GetStrValue(aView.BaseReference, "Connection");
                aDataSet.Select(strSelected, true);
                aCtrl.DataSet = aDataSet;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.None);
            }
        }
    }
}

/*
 * Fills an editor control with the connection names defined in the webMethods TN configuration and
 * preselects the one stored on the edited object. The configuration is read from the context, its
 * connection names become a string data set, and the object's Connection value chooses the
 * selected entry. Any exception is placed on the view's error state.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ITPlanSolution;



namespace Briritor.Extensions.webMethodsTN
{
    [AlfaClass("EditorHandler")]
    public class webMethodsTN_Editor : ArtifactEditorHandler
    {
        #region Highlight Xml

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetXmlConnections(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                Briritor.Extensions.webMethodsTN.webMethodsTNConfig webMTNObj = webMethodsTNImportInvoker.GetConfigFromContext(Cntx, false);
                AlfaStrArray configConNames = new AlfaStrArray();
                for (int i = 0; i < webMTNObj.wMTNConnections.wMTNConnection.Count; i++)
                {
                    configConNames.Add(webMTNObj.wMTNConnections.wMTNConnection[i].Name);
                }
                AlfaDataSet alfaDataSet = Cntx.CreateStringDataSet(configConNames, true, false, false);

                string selectedConfigName = Cntx.GetStrValue(aView.BaseReference, "Connection");
                // Marks the entry that matches the Connection value already stored on the edited
                // object.
                alfaDataSet.Select(selectedConfigName, true);
                aCtrl.DataSet = alfaDataSet;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }

        }
        #endregion Highlight Xml
    }
}

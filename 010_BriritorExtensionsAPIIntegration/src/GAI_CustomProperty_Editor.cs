/*
 * Builds one custom property from the view's name, path, source and data-type controls and adds it
 * to the custom entry of the response-map context taken from the activator's globals. Entering the
 * view fetches that context. A confirmed exit creates and appends the property. Two control-data
 * handlers fill the data-type list from an enum and the read list from ParamReadSection.
 */
using System;
using System.Linq;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.APIIntegration
{
    public class GAI_CustomProperty_Editor : ArtifactEditorHandler
    {
        /// <summary>
        /// Set from Globals["GAICntx"] when the view is entered; it stays unset if the globals hold
        /// no such entry.
        /// </summary>
        private GAICntx _gaiCntx;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Initialize(aView);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled exit leaves the custom entry unchanged.
            if (!bRes)
            {
                return;
            }

            String name = aView.GetControlValue("eName", false);
            String path = aView.GetControlValue("ePath", false);
            String from = aView.GetControlValue("cbFrom", false);
            String dataType = aView.GetControlValue("cbDataType", false);

            Property p = new Property();
            p.Name = name;
            p.Path = path;
            p.From = from;
            p.DataType = dataType;
            // Size and type are fixed here whatever the user entered.
            p.Size = "1024";
            p.PropertyType = "Custom";

            // Runs on every confirmed exit, so confirming the view twice adds the entry twice; no check for an
            // existing name is made.
            _gaiCntx.ResponseMapCntx.CustomEntry.Property.Add(p);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetDataType(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The list keeps the enum's own order and has no blank first row.
            AlfaDataSet ds = AlfaDataSetExtensions.CreateEnumDataSet(ADIF_DataType.None,
                        bSort: false, bEmptyLine: false);

            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void GetReadDataset(IAlfaView aView, IAlfaControl aCtrl)
        {
            var ds = ParamReadSection.GetDataSet();
            aCtrl.DataSet = ds;
        }

        private void Initialize(IAlfaView aView)
        {
            object session = aView.Activator.Globals["GAICntx"];

            if (session is null)
            {
                return;
            }

            _gaiCntx = session as GAICntx;

            GAIResponseMapCntx cntx = _gaiCntx.ResponseMapCntx;
        }
    }
}

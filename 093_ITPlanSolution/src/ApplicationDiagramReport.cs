/*
 * Handles an application diagram report view. On entry it hands the base object and the view
 * context to InformationFlowDiagram.ReadObjectLayoutToContext; the control handlers then fill the
 * layout type, diagram format and item size lists and select the LayoutType, DiagramFormat and
 * ItemSize values held in that context. Errors from any handler go to the view's error state.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ApplicationDiagramReport : IFDiagramContextViewHandler
    {
        public ApplicationDiagramReport()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference objRef = aView.BaseReference;
                InformationFlowDiagram.ReadObjectLayoutToContext(Cntx, objRef, 
                    aView.ContextReference);
            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLayoutNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = DiagramUtility.GetLayoutNames(Cntx);
                string value = Cntx.GetStrValue(aView.ContextReference, "LayoutType", false);
                // A stored layout type is selected as is; with none stored, Condensed is selected.
                if (value != "")
                {
                    ds.Select(value, true);
                }
                else
                {
                    ds.Select("Condensed", true);
                }

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetDiagramFormats(IAlfaView aView,
            IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = DiagramUtility.GetDiagramFormats(Cntx);
                string selected = Cntx.GetStrValue(aView.ContextReference,
                    "DiagramFormat", false);
                // The stored value passes through ConvertObsolete before the empty check, and
                // nothing is selected when the result is empty.
                selected = AlfaDiagramFormat.ConvertObsolete(selected);
                if (selected != "")
                {
                    ds.Select(selected, true);
                }

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetSizeDefs(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The size definitions come from the information flow diagram definition read from
                // the database.
                AlfaDataSet ds = DiagramInformationFlowDef.GetFromDB(Cntx).
                    CreateSizeDefDataSet(Cntx);

                string value = Cntx.GetStrValue(aView.ContextReference, "ItemSize", false);
                // Unlike the other lists there is no empty check here; the stored ItemSize, even
                // an empty one, goes straight to Select.
                ds.Select(value, true);

                aCtrl.DataSet = ds;

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace

/*
 * Feeds the controls of a search form whose selections are stored on the view's context object.
 * The usage types come from fixed keys with translated labels and are preselected from the
 * context's UsageTypes string. The location choices are the base object's Locations; the context's
 * chosen locations are first trimmed to those still present, and that trimmed list is saved back.
 * The submit button only marks the context with DoSearch.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ITCAPMAP_ViewHandler : AlfaExecutable
    {
        public ITCAPMAP_ViewHandler() : base() { }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetUsageTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // These keys are what gets selected and stored. lUsageTypes holds the labels in
                // the same order and is matched to the rows by index, so the key Strategy is shown
                // as "IT Strategy".
                AlfaStrArray lTypes = new AlfaStrArray("Current,Plan,Strategy", ',');
                AlfaStrArray lUsageTypes = new AlfaStrArray();
                lUsageTypes.Add(SolTr.Translate("Current"));
                lUsageTypes.Add(SolTr.Translate("Plan"));
                lUsageTypes.Add(SolTr.Translate("IT Strategy"));
                AlfaDataSet lDataSet = Cntx.CreateStringDataSet(lTypes, false, false, false);
                for (int i = 0; i < lDataSet.Count; i++)
                    lDataSet[i][0].TranslatedDatum = lUsageTypes[i];

                // Each stored key is selected by its value.
                string lUsages = Cntx.GetStrValue(aView.ContextReference, "UsageTypes");
                lTypes = new AlfaStrArray();
                lTypes.Set(lUsages);
                for (int i = 0; i < lTypes.Count; i++)
                {
                    lDataSet.Select(lTypes[i], true);
                }                

                aCtrl.DataSet = lDataSet;
            }
            catch (Exception lException)
            {
                aView.ErrorState.Set(lException, AppError.Error);
            }
            
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetLocations(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaRefArray lRefs = Cntx.GetRefArrayValue(aView.BaseReference, "Locations");
                AlfaRefArray lCtxRefs = Cntx.GetRefArrayValue(aView.ContextReference, "Locations");

                // The loop runs backwards so that RemoveAt does not shift elements that have not
                // been checked yet. For example, context [A,B,C] with base [A,C] removes B at
                // index 1 and keeps A and C.
                for (int i = lCtxRefs.Count - 1; i >= 0; i--)
                {
                    if (!lRefs.Contains(lCtxRefs[i]))
                    {
                        lCtxRefs.RemoveAt(i);
                    }
                }
                // The trimmed list is written back so that locations no longer on the base object
                // do not remain in the saved choice.
                Cntx.PutValue(aView.ContextReference, "Locations", lCtxRefs);

                AlfaDataSet lDataSet = Cntx.GetDataSet(lRefs, "Name", "");
                for (int i = 0; i < lCtxRefs.Count; i++)
                {
                    lDataSet.Select(lCtxRefs[i], true);
                }

                aCtrl.DataSet = lDataSet;
            }
            catch (Exception lException)
            {
                aView.ErrorState.Set(lException, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmitButtonClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Only sets the flag to true; nothing is searched here.
                Cntx.PutValue(aView.ContextReference, "DoSearch", true);
            }
            catch (Exception lException)
            {
                aView.ErrorState.Set(lException, AppError.Error);
            }
        }

        /*****************************************************************************/
    }
}

/*
 * Shows a data set that the caller has already put on the selector info, with the caller's
 * multi-select setting. On entry, class selection is turned on only when exactly one class is
 * selectable, and the first selectable class becomes the start class.
 */
using System;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class SimpleObjectSelector : AlfaExecutable
	{
        public SimpleObjectSelector()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                aView.SelectorInfo.HasClassSelection = false;
                // Example: one selectable class turns class selection on, while zero or two or
                // more classes leave it off.
                if (aView.SelectorInfo.SelectableClasses.Count == 1)
                {
                    aView.SelectorInfo.HasClassSelection = true;
                }
                if (aView.SelectorInfo.SelectableClasses.Count > 0)
                {
                    aView.SelectorInfo.StartClass = aView.SelectorInfo.SelectableClasses[0];
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.ShowPreviewPopup = true;

                if ((anObject.View as AlfaView).SelectorInfo.DataSet == null)
                {
                    // With no data set supplied, the list and caption are left unchanged.
                    return;
                }
                anObject.DataSet = (anObject.View as AlfaView).SelectorInfo.DataSet;
                anObject.MultiSelect = (anObject.View as AlfaView).SelectorInfo.MultiSelect;
                anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), anObject.DataSet.Count);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }
    }
}

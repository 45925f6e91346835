/*
 * Shows three ready-made data sets on separate pages so the user can pick one object from each.
 * The caller passes the sets through the activator's globals as a three-item tuple under
 * "PIFlowSourceTarget". The view-entry handler copies them into fields, and each presentation
 * handler later shows one of them. The entry handler must therefore run before the data handlers.
 * The page for the second set is hidden when that set is missing.
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PIFLowSourceTargetSelector : AlfaExecutable
    {
        /// <summary>
        /// The three fields keep their values between handler calls. If no tuple is passed, they
        /// stay unassigned, and the matching page shows nothing.
        /// </summary>
        private AlfaDataSet dsSPL;
        private AlfaDataSet dsCOML;
        private AlfaDataSet dsSPLEL;

        public PIFLowSourceTargetSelector()
            : base()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Class selection is turned off, because the lists come fully built from the
                // caller rather than from a class query.
                aView.SelectorInfo.HasClassSelection = false;
                if (aView.SelectorInfo.Activator != null)
                {
                    // The "as" cast gives null when the global is missing or holds some other
                    // type, and in that case the fields are left as they were.
                    Tuple<AlfaDataSet, AlfaDataSet, AlfaDataSet> tuple = aView.SelectorInfo.Activator.Globals["PIFlowSourceTarget"] as Tuple<AlfaDataSet, AlfaDataSet, AlfaDataSet>;
                    if (tuple != null)
                    {
                        dsSPL = tuple.Item1;
                        dsCOML = tuple.Item2;
                        dsSPLEL = tuple.Item3;
                    }
                }

                // die Seite zur Auswahl der COML wird nur angezeigt, wenn ein entsprechendes Dataset übergeben wurde
                if (dsCOML == null)
                {
                    IAlfaControl ctrl2 = aView.FindControl("pageCOML");
                    if (ctrl2 != null)
                    {
                        ctrl2.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetSPLDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.ShowPreviewPopup = true;
                // Each list allows only a single pick.
                anObject.MultiSelect = false;

                // When the set is null, nothing is assigned, so the list and caption keep their
                // previous state.
                if(dsSPL != null)
                {
                    anObject.DataSet = dsSPL;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), anObject.DataSet.Count);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetCOMLDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.ShowPreviewPopup = true;
                anObject.MultiSelect = false;

                // Like the SPL handler, but for the second tuple item, whose page OnEnterView
                // hides when it is null.
                if (dsCOML != null)
                {
                    anObject.DataSet = dsCOML;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), anObject.DataSet.Count);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetSPLELDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.ShowPreviewPopup = true;
                anObject.MultiSelect = false;

                // Like the SPL handler, but for the third tuple item.
                if (dsSPLEL != null)
                {
                    anObject.DataSet = dsSPLEL;
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} objects have been found."), anObject.DataSet.Count);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
                anObject.CaptionBarString = ex.Message;
            }
        }


    }
}

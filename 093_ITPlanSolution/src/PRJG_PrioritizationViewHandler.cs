/*
 * Lets the user pick one of the project prioritization schemes configured for the Project class
 * and edit its weightings, keeping all edited weightings as one serialized string in the view
 * context entry "SchemeWeighting". OnEnterView fills the two fields used by every other handler,
 * so it must run before them. OnGetScheme reads the chosen scheme, merges in any stored weightings
 * and shows it. The button handler copies the edited values back into the matching entry and
 * writes the whole array to the context.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PRJG_PrioritizationViewHandler : AlfaExecutable
    {
        /// <summary>
        /// The configured schemes' names, with an empty row 0, used as the scheme picker's data.
        /// </summary>
        AlfaDataSet dsProjectSchemes;

        /// <summary>
        /// The weightings deserialized from "SchemeWeighting", one entry per scheme that has been
        /// shown or edited.
        /// </summary>
        PrioSchemeArray prioWeightings;

        public PRJG_PrioritizationViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Hankitaan kategorioiden konfitasetit
                var refs = new ClassConfigurationManager(Cntx).GetConfRefArray("Project", "PrioritizationSchemes");
                dsProjectSchemes = Cntx.GetDataSet(refs, "Name", "Name");
                // Lisätään tyhjä alkioksi
                dsProjectSchemes.InsertRow(0);
                var curr = Cntx.GetRefValue(aView.ContextReference, "CurrentScheme");
                // Jos nykyistä ei ole kategorioissa, niin päivitetään
                if (!refs.Contains(curr))
                {
                    Cntx.ClearValue(aView.ContextReference, "CurrentScheme");
                }
                // Luetaan currents first
                var str = Cntx.GetStrValue(aView.ContextReference, "SchemeWeighting");
                prioWeightings = PrioScheme.ReadSchemeArray(Cntx, str);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnRefresh(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var schemeCtrl = aView.FindControl("Scheme");
                if (schemeCtrl != null && schemeCtrl.DataSet != null)
                {
                    var curr = Cntx.GetRefValue(aView.ContextReference, "CurrentScheme");
                    if (!curr.IsEmpty)
                    {
                        var idx = prioWeightings.IndexOf(curr);
                        if (idx != -1)
                        {
                            prioWeightings[idx].SetValues(schemeCtrl.DataSet);
                            var str = PrioScheme.WriteSchemeArray(Cntx, prioWeightings);
                            // Tallennus context
                            Cntx.PutValue(aView.ContextReference, "SchemeWeighting", str);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetProjectSchemes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = dsProjectSchemes;
                var curr = Cntx.GetRefValue(aView.ContextReference, "CurrentScheme");
                // Marks the stored current scheme as selected in the picker.
                dsProjectSchemes.Select(curr, true);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Cleared first so the control is empty when no scheme is selected.
                aCtrl.DataSet = null;
                var curr = Cntx.GetRefValue(aView.ContextReference, "CurrentScheme");
                if (!curr.IsEmpty)
                {
                    var sch = new PrioScheme(Cntx);
                    sch.Read(curr);
                    var idx = prioWeightings.IndexOf(curr);
                    if (idx != -1)
                    {
                        // Stored weightings are applied to the freshly read scheme, which then
                        // replaces the old entry so later saves write into it. A scheme with no
                        // stored entry is appended as read.
                        sch.UpdateWeightingValues(prioWeightings[idx]);
                        prioWeightings[idx] = sch;
                    }
                    else
                        prioWeightings.Add(sch);
                    var ds = sch.CreateDataSet(true);
                    aCtrl.DataSet = ds;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
    }
}

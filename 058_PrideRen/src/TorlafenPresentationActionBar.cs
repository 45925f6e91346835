/*
 * Gives an action bar the selection of its first master control instead of a selection of its own.
 * After each event, and after each edit event, it runs the base handling and then submits its
 * control to the view when the control definition sets Submit.
 */
using System;
using AlfaCore;

namespace PrideRen
{
    public class AlfaPresentationActionBar : AlfaPresentationObject
    {
        public AlfaPresentationActionBar(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
        }

        // Retourne la sélection actuelle
        public override AlfaRefArray GetSelection()
        {
            // Only the first master name is consulted. With no master names, an empty selection is
            // returned.
            if (control.ControlDef.MasterNames.Count > 0)
            {
                // Recherche du master
                AlfaControl master = (AlfaControl)view.FindControl(control.ControlDef.MasterNames[0]);

                // A master that is itself an ActionBar, or has no presentation object, gives an
                // empty selection rather than being asked for its own.
                if (master != null && master.ControlDef.SubType != "ActionBar" && master.PresentationObject != null)
                {
                    return master.PresentationObject.GetSelection();
                }
            }
            return new AlfaRefArray();
        }


        // Traite un événement
        public override void ExecuteEvent(PresentationEvent e)
        {
            // Base handling runs first, so submission comes after whatever it did with the event.
            base.ExecuteEvent(e);

            // Soumission
            if (Control != null && Control.ControlDef != null && Control.ControlDef.Submit)
                View.SubmitControl(Control);
        }

        // Traitement à la fin de l'exécution d'un événement
        public override void ExecuteAfterEditEvent(PresentationEvent e, Boolean bRes)
        {
            // Submission here does not depend on bRes. It happens whenever Submit is set, after
            // the base call.
            base.ExecuteAfterEditEvent(e, bRes);

            // Soumission
            if (Control != null && Control.ControlDef != null && Control.ControlDef.Submit)
                View.SubmitControl(Control);
        }
    }
}

/*
 * Configures the standard edit button used in wizards, with the edit icon and the Ctrl+E shortcut.
 * The remaining fields come from Create.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class WizardEditButtonFactory : ClassOperationButtonFactory
    {
        public WizardEditButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                       AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            // This icon is a fallback that a settings or operation picture replaces.
            buttonConfig.Picture = "torlafen torlafen-icon-edit";
            buttonConfig.Shortcut = "Ctrl+E";
            buttonConfig.IsStandard = true;
        }
    }
}

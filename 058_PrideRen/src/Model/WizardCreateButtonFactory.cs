/*
 * Configures standard wizard create buttons that are forced to enabled and apply to both sources.
 * The new object opens for editing right after creation.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen.Model
{
    public class WizardCreateButtonFactory : ClassOperationButtonFactory
    {
        public WizardCreateButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                         AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            // Forcing Enabled to true overrides the result of the read-only condition that Create
            // evaluated.
            buttonConfig.Enabled = true;
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = true;
            buttonConfig.ApplyTo = ClassOperSources.Both.ToString();
            buttonConfig.ApplyToClass = null;
        }
    }
}

/*
 * Configures the standard edit button with the edit icon and the Ctrl+E shortcut. All other fields
 * keep what Create derived from the operation and its settings.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class EditButtonFactory : ClassOperationButtonFactory
    {
        public EditButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                 AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            // The icon is only a fallback, because Create prefers a non-blank settings or
            // operation picture.
            buttonConfig.Picture = "torlafen torlafen-icon-edit";
            buttonConfig.Shortcut = "Ctrl+E";
            buttonConfig.IsStandard = true;
        }
    }
}

/*
 * Configures standard create-as-copy buttons used in wizards. They open the new object for
 * editing, and the null ApplyToClass keeps the button's existing value.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class WizardCreateAsCopyButtonFactory : ClassOperationButtonFactory
    {
        public WizardCreateAsCopyButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                               AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            // This icon is used only when neither the settings nor the operation define a picture.
            buttonConfig.Picture = "torlafen torlafen-icon-new";
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = true;
            buttonConfig.ApplyToClass = null;
        }
    }
}

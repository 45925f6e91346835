/*
 * Configures standard create-as-copy buttons that open the new object for editing right after
 * creation. The null ApplyToClass makes InitializeButton keep the button's existing value.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class CreateAsCopyButtonFactory : ClassOperationButtonFactory
    {
        public CreateAsCopyButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                         AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = true;
            buttonConfig.ApplyToClass = null;
            buttonConfig.Picture = "torlafen torlafen-icon-new";
        }
    }
}

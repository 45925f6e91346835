/*
 * Configures standard add buttons, which let the user pick existing objects of the operation's
 * source class through that class's selector.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class AddButtonFactory : ClassOperationButtonFactory
    {
        public AddButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Picture = "torlafen torlafen-icon-new";
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = false;
            // Multiple picking is turned on only when the operation's selection mode is Multiple.
            buttonConfig.MultiSelect = classOperation.SelectionBasedMode == ClassOperSelectionModes.Multiple;
            buttonConfig.ObjectSelector = _ms.Solution.GetClassSelector(classOperation.SourceClass);
            // A null here makes InitializeButton keep the target button's existing ApplyToClass
            // instead of the value Create derived.
            buttonConfig.ApplyToClass = null;
        }
    }
}

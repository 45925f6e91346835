/*
 * Configures an action button for adding to the clipboard. Unlike the generic action factory, it
 * forces the button to apply to a single selection.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class AddToClipboardButtonFactory : ClassOperationButtonFactory
    {
        public AddToClipboardButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                           AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.Picture = "torlafen torlafen-icon-add-to-clipboard";
            buttonConfig.IsStandard = false;
            buttonConfig.DisableInShowMode = false;
            buttonConfig.Transaction = classOperation.Transaction;
            buttonConfig.EditAfterCreate = false;
            // ApplyTo is stored as the enum's name string and replaces whatever source Create
            // derived from the operation's classes.
            buttonConfig.ApplyTo = ClassOperSources.SingleSelection.ToString();
            buttonConfig.Location = ButtonLocation.RightUnderTable;
        }
    }
}

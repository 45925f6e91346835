/*
 * Configures the standard delete button: it applies to a single selection at the right under the
 * table and shows the operation's comment as its hint.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class DeleteButtonFactory : ClassOperationButtonFactory
    {
        public DeleteButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                   AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            // The fixed name and Del shortcut replace the operation name Create put in the config.
            // Every button from this factory is therefore named "Delete".
            buttonConfig.Name = "Delete";
            buttonConfig.Shortcut = "Del";
            buttonConfig.Picture = "torlafen torlafen-icon-delete";
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = false;
            buttonConfig.ApplyTo = ClassOperSources.SingleSelection.ToString();
            buttonConfig.Hint = classOperation.Comment;
            buttonConfig.Location = ButtonLocation.RightUnderTable;
            buttonConfig.ApplyToClass = null;
            buttonConfig.MultiSelect = classOperation.SelectionBasedMode == ClassOperSelectionModes.Multiple;
        }
    }
}

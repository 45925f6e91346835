/*
 * Configures buttons for action-type class operations. Create in the base factory decides whether
 * the button appears and fills the common fields, and this override then marks the button as an
 * action placed at the right under the table.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class ActionButtonFactory : ClassOperationButtonFactory
    {
        public ActionButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                   AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.Picture = "torlafen torlafen-icon-edit";
            buttonConfig.IsStandard = false;
            buttonConfig.DisableInShowMode = false;
            // The transaction is taken straight from the operation definition, so each action
            // button carries its own operation's transaction.
            buttonConfig.Transaction = classOperation.Transaction;
            buttonConfig.EditAfterCreate = false;
            buttonConfig.Location = ButtonLocation.RightUnderTable;
        }
    }
}

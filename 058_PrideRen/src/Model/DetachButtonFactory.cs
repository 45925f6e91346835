/*
 * Configures detach buttons that pick objects of the operation's source class through its
 * selector. Unlike the add factory, the source class is kept as ApplyToClass.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen.Model
{
    public class DetachButtonFactory : ClassOperationButtonFactory
    {
        public DetachButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference,
                                   AlfaReference cntxReference, string currentObject, string stereotype, string className) :
            base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className) { }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Picture = "torlafen torlafen-icon-new";
            buttonConfig.IsStandard = true;
            buttonConfig.EditAfterCreate = false;
            buttonConfig.MultiSelect = classOperation.SelectionBasedMode == ClassOperSelectionModes.Multiple;
            buttonConfig.ObjectSelector = _ms.Solution.GetClassSelector(classOperation.SourceClass);
            // This replaces the apply-to class that Create derived from the screen rules with the
            // operation's source class.
            buttonConfig.ApplyToClass = classOperation.SourceClass;
            buttonConfig.Location = ButtonLocation.RightUnderTable;
        }
    }
}

/*
 * Creates standard navigate-arrow action buttons that carry the operation's view, for operations
 * on the factory's class with no source or target class.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen.Model
{
    public class NavigateButtonFactory : ClassOperationButtonFactory
    {
        public NavigateButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference, AlfaReference cntxReference, string currentObject, string stereotype, string className)
            : base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className)
        {
        }

        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.Picture = "alfa alfa-icon-navigate-arrow";
            // Unlike the import-style factories, these buttons are marked standard and carry the
            // operation's View.
            buttonConfig.IsStandard = true;
            buttonConfig.Location = ButtonLocation.Both;
            buttonConfig.View = classOperation.View;
        }
        protected override bool IsButtonAllowed(ClassOperation classOperation, AlfaClass baseClass, AlfaClass operationClass)
        {
            // Stays false unless both source and target class are empty and the operation's class
            // name equals _className exactly.
            bool isSupported = false;
            if (classOperation.SourceClass.IsEmptyOrNull() && classOperation.TargetClass.IsEmptyOrNull() && _className.Equals(operationClass.Name))
            {
                isSupported = true;
            }

            return isSupported;
        }
    }
}

/*
 * Builds navigate-arrow action buttons for operations of the factory's own class that name neither
 * a source nor a target class.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen.Model
{
    public class NavigateToExternalUrlButtonFactory : ClassOperationButtonFactory
    {
        public NavigateToExternalUrlButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference, AlfaReference cntxReference, string currentObject, string stereotype, string className)
            : base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className)
        {
        }

        /// <summary>
        /// Every operation gets the same styling; only View varies, and it is taken from the
        /// operation.
        /// </summary>
        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.Picture = "alfa alfa-icon-navigate-arrow";
            buttonConfig.IsStandard = true;
            buttonConfig.Location = ButtonLocation.Both;
            buttonConfig.View = classOperation.View;
        }
        protected override bool IsButtonAllowed(ClassOperation classOperation, AlfaClass baseClass, AlfaClass operationClass)
        {
            // A class name differing only in letter case is rejected, since string.Equals compares
            // ordinally; naming either a source or a target class also rules the button out.
            if (classOperation.SourceClass.IsEmptyOrNull() && classOperation.TargetClass.IsEmptyOrNull() && _className.Equals(operationClass.Name))
            {
                return true;
            }

            return false;
        }
    }
}

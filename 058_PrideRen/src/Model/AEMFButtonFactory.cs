/*
 * Creates import-styled action buttons for operations that belong to the factory's class and name
 * no source or target class.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen.Model
{
    public class AEMFButtonFactory : ClassOperationButtonFactory
    {
        public AEMFButtonFactory(AlfaModelSource ms, string fullClassName, AlfaReference baseReference, AlfaReference cntxReference, string currentObject, string stereotype, string className)
            : base(ms, fullClassName, baseReference, cntxReference, currentObject, stereotype, className)
        {
        }

        /// <summary>
        /// Uses the same fixed settings as the ADIF factory, except that MultiSelect and View are
        /// not touched here.
        /// </summary>
        protected override void SetButtonConfig(ButtonConfig buttonConfig, ClassOperation classOperation)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.IsStandard = false;
            buttonConfig.Picture = "alfa alfa-icon-import";
            buttonConfig.ApplyTo = ClassOperSources.Source.ToString();
            buttonConfig.Location = ButtonLocation.Both;
        }
        protected override bool IsButtonAllowed(ClassOperation classOperation, AlfaClass baseClass, AlfaClass operationClass)
        {
            // Allowed only when source and target class are both empty and the operation's class
            // name equals _className exactly.
            if (classOperation.SourceClass.IsEmptyOrNull() && classOperation.TargetClass.IsEmptyOrNull() && _className.Equals(operationClass.Name))
            {
                return true;
            }

            return false;
        }
    }
}

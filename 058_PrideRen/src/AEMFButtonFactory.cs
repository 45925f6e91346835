/*
 * Sets up buttons that trigger AEMF events as action buttons with the import icon. A placement or
 * target that is already configured is kept, and System and EndForm are used as fallbacks.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;

namespace PrideRen
{
    public class AEMFButtonFactory : ClassOperationButtonFactory
    {
        public AEMFButtonFactory(IUserSessionModelSourceAccessor ma) : base(ma)
        {
        }

        protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.IsStandard = false;
            buttonConfig.Picture = "torlafen torlafen-icon-import";
            // Falls back to System only when ApplyTo is null, empty or whitespace.
            buttonConfig.ApplyTo = string.IsNullOrWhiteSpace(buttonConfig.ApplyTo) == true ? ClassOperSources.System.ToString() : buttonConfig.ApplyTo;
            buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.EndForm : buttonConfig.Location;
        }
        public override ButtonOperation OperationType => ButtonOperation.AEMF_TriggerEvent;

    }
}

/*
 * Configures the action button that adds items to the clipboard. It always targets the FromSpace
 * source and copies the operation's transaction setting.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;

namespace PrideRen
{
    public class AddToClipboardButtonFactory : ClassOperationButtonFactory
    {
        public AddToClipboardButtonFactory(IUserSessionModelSourceAccessor ma) : base(ma)
        {

        }
        protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.Picture = "torlafen torlafen-icon-add-to-clipboard";
            buttonConfig.IsStandard = false;
            buttonConfig.DisableInShowMode = false;
            buttonConfig.Transaction = context.ClassOperation.Transaction;
            buttonConfig.EditAfterCreate = false;
            // ApplyTo is always overwritten with FromSpace, whatever was configured before.
            buttonConfig.ApplyTo = ClassOperSources.FromSpace.ToString();            
            // Keeps an explicit location and turns only NoPreference into EndForm.
            buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.EndForm : buttonConfig.Location;

        }

        public override ButtonOperation OperationType => ButtonOperation.AddToClipboard;

    }
}

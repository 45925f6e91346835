/*
 * Configures plain action buttons that use the edit icon. The button stays active in show mode,
 * and it takes its transaction setting directly from the class operation in the context.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;

namespace PrideRen
{
    public class ActionButtonFactory : ClassOperationButtonFactory
    {
        public ActionButtonFactory(IUserSessionModelSourceAccessor ma) : base(ma)
        {

        }

        protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
        {
            buttonConfig.Type = AlfaButtonType.Action;
            buttonConfig.Picture = "torlafen torlafen-icon-edit";
            buttonConfig.IsStandard = false;
            buttonConfig.DisableInShowMode = false;
            // Requires context.ClassOperation to be set, since its Transaction is copied here.
            buttonConfig.Transaction = context.ClassOperation.Transaction;
            buttonConfig.EditAfterCreate = false;            
            // Only NoPreference is replaced, with EndForm; an explicit location is kept.
            buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.EndForm : buttonConfig.Location;
        }
        public override ButtonOperation OperationType => ButtonOperation.Action;

    }
}

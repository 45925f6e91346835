/*
 * Configures the wizard create-as-copy button with the new-object icon and the standard flag, and
 * opens the created object for editing.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
public class WizardCreateAsCopyButtonFactory : ClassOperationButtonFactory
{
	public WizardCreateAsCopyButtonFactory( 
		IUserSessionModelSourceAccessor ma) 
		: base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Picture = "torlafen torlafen-icon-new";
		buttonConfig.IsStandard = true;
		buttonConfig.EditAfterCreate = true;
		// ApplyToClass is cleared, so any class preset on the config is dropped.
		buttonConfig.ApplyToClass = null;
	}

	public override ButtonOperation OperationType => ButtonOperation.WizardCreate;
}

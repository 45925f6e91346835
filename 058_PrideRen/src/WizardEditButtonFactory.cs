/*
 * Configures the wizard edit button with the edit icon, the Ctrl+E shortcut and the standard flag,
 * and leaves every other setting as it arrives.
 */
using QuanoLix;

using AlfaCore.ModelSource.ModelSourceServices;


namespace PrideRen;
public class WizardEditButtonFactory : ClassOperationButtonFactory
{
	public WizardEditButtonFactory( 
		IUserSessionModelSourceAccessor ma) 
		: base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Picture = "torlafen torlafen-icon-edit";
		buttonConfig.Shortcut = "Ctrl+E";
		buttonConfig.IsStandard = true;
	}

	public override ButtonOperation OperationType => ButtonOperation.WizardEdit;
}

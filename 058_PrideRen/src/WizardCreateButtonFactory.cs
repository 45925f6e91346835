/*
 * Configures the wizard create button as enabled and standard, opens the created object for
 * editing, sets ApplyTo to the text of ClassOperSources.BothWSAndCO and clears any class binding.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
public class WizardCreateButtonFactory : ClassOperationButtonFactory
{
	public WizardCreateButtonFactory( 
		IUserSessionModelSourceAccessor ma) 
		: base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext contexct, ButtonConfig buttonConfig)
	{
		buttonConfig.Enabled = true;
		
		buttonConfig.IsStandard = true;
		buttonConfig.EditAfterCreate = true;
		buttonConfig.ApplyTo = ClassOperSources.BothWSAndCO.ToString();
		buttonConfig.ApplyToClass = null;
	}

	public override ButtonOperation OperationType => ButtonOperation.WizardCreate;
}

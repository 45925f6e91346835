/*
 * Configures the standard detach button, which lets the user pick objects of the operation's
 * source class.
 */
using AlfaCore.ModelSource.ModelSourceServices;

using QuanoLix;

namespace PrideRen;
public class DetachButtonFactory : ClassOperationButtonFactory
{
	public DetachButtonFactory(
		IUserSessionModelSourceAccessor ma) : base(ma)
	{ }
	
	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Picture = "torlafen torlafen-icon-new";
		buttonConfig.IsStandard = true;
		buttonConfig.EditAfterCreate = false;
		buttonConfig.MultiSelect = context.ClassOperation.SelectionBasedMode == ClassOperSelectionModes.Multiple;
		// The selector comes from the class settings of the source class, and ApplyToClass is set
		// to that class rather than cleared as in the create factories.
		buttonConfig.ObjectSelector = _alfaClassSettingsService.GetClassSelector(context.ClassOperation.SourceClass);
		buttonConfig.ApplyToClass = context.ClassOperation.SourceClass;
		// An explicit location is kept; only NoPreference becomes the main toolbar.
		buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : buttonConfig.Location; 
	}
	
	public override ButtonOperation OperationType => ButtonOperation.Detach;
}

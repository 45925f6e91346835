/*
 * Configures the standard navigate action button with an arrow icon, defaulting to the main
 * toolbar, and copies the operation's view into the config.
 */
using AlfaCore.ModelSource.ModelSourceServices;

using QuanoLix;

namespace PrideRen;
public class NavigateButtonFactory : ClassOperationButtonFactory
{
	public NavigateButtonFactory(
		IUserSessionModelSourceAccessor ma) : base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Type = AlfaButtonType.Action;
		buttonConfig.Picture = "torlafen torlafen-icon-navigate-arrow";
		buttonConfig.IsStandard = true;
		// A location other than NoPreference is kept as configured.
		buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : buttonConfig.Location;
		buttonConfig.View = context.ClassOperation.View;
	}
	public override ButtonOperation OperationType => ButtonOperation.Navigate;
}

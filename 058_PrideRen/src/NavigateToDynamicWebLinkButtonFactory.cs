/*
 * Configures the dynamic web link button the same way as the navigate button: action type, arrow
 * icon, main toolbar unless another location is set, and the operation's view copied over.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

using MibeNor;


namespace PrideRen;
public class NavigateToDynamicWebLinkButtonFactory : ClassOperationButtonFactory
{
	public NavigateToDynamicWebLinkButtonFactory(
		IUserSessionModelSourceAccessor ma) : base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Type = AlfaButtonType.Action;
		buttonConfig.Picture = "torlafen torlafen-icon-navigate-arrow";
		buttonConfig.IsStandard = true;
		buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : buttonConfig.Location;
		buttonConfig.View = context.ClassOperation.View;
	}

	public override ButtonOperation OperationType => ButtonOperation.NavigateToDynamicWebLink;
}

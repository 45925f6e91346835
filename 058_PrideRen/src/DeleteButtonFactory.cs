/*
 * Configures the standard delete button with a fixed name, the Del shortcut, the delete icon, and
 * the operation's comment as its hint.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
public class DeleteButtonFactory : ClassOperationButtonFactory
{
	public DeleteButtonFactory(
		IUserSessionModelSourceAccessor ma) : base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Name = "Delete";
		buttonConfig.Shortcut = "Del";
		buttonConfig.Picture = "torlafen torlafen-icon-delete";
		buttonConfig.IsStandard = true;
		// Nothing is opened for editing after a delete.
		buttonConfig.EditAfterCreate = false;
		buttonConfig.Hint = context.ClassOperation.Comment;
		// An explicit location is kept; only NoPreference is replaced by the main toolbar.
		buttonConfig.Location = buttonConfig.Location == ButtonLocation.NoPreference ? ButtonLocation.MainToolbar : buttonConfig.Location;
		buttonConfig.ApplyToClass = null;
		// Multi-select is on only in Multiple mode. Every other mode acts on a single
		// object.
		buttonConfig.MultiSelect = context.ClassOperation.SelectionBasedMode == ClassOperSelectionModes.Multiple;
	}

	public override ButtonOperation OperationType => ButtonOperation.Delete;
}

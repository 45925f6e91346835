/*
 * Configures the standard edit button with its icon and the Ctrl+E shortcut, and moves the Person
 * change-password button to the main toolbar.
 */
using QuanoLix;
using AlfaCore.ModelSource.ModelSourceServices;

namespace PrideRen;
public class EditButtonFactory : ClassOperationButtonFactory
{
	private string Person_ChangePassword_BtnName = "ChangePassword";
	private string Person_Class_Name = "Person";

	public EditButtonFactory( 
		IUserSessionModelSourceAccessor ma) 
		: base(ma)
	{ }

	protected override void SetButtonConfig(ButtonFactoryContext context, ButtonConfig buttonConfig)
	{
		buttonConfig.Picture = "torlafen torlafen-icon-edit";
		buttonConfig.Shortcut = "Ctrl+E";
		buttonConfig.IsStandard = true;

		// Appending ":" to both sides matches "Person" itself or names like "Person:Employee", but
		// not "PersonGroup", since "PersonGroup:" does not start with "Person:".
		if (buttonConfig.Name == Person_ChangePassword_BtnName && !string.IsNullOrEmpty(buttonConfig.ClassName) && (buttonConfig.ClassName + ":").StartsWith(Person_Class_Name + ":"))
		{
			buttonConfig.Location = ButtonLocation.MainToolbar;			
		}

	}

	public override ButtonOperation OperationType => ButtonOperation.Edit;
}

/*
 * Whether the wizard runs as a wizard (0, the default) or as navigation.
 */
namespace PrideRen
{
	public enum AlfaWizardMode
	{
		Wizard = 0,
		Navigation = 1
	}
}

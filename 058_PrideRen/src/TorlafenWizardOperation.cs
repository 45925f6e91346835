/*
 * Wizard commands with implicit values 0 to 5, from Next first to Start last.
 */
namespace PrideRen
{
	public enum AlfaWizardOperation
	{
		Next,
		Back,
		Cancel,
		Finish,
		Repeat,
		Start
	}
}

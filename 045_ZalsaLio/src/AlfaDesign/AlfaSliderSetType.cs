/*
 * Enum of slider set types; None is the first member and the zero default.
 */
namespace AlfaDesign
{
	public enum AlfaSliderSetType
	{
		None,
		SumLessEqual,
		SumEqual
	}
}

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// A class carries the design-light information (its Accessibility and Visibility), so the
	/// designer can show and edit it.
	/// </summary>
	public partial class AlfaClass : IAlfaDesignLightInfo
	{
	}
}

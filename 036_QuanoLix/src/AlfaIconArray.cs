using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// A list of icons, as the icon manager hands them out and the meta-model storage reads and
	/// writes them.
	/// </summary>
	public class AlfaIconArray : List<AlfaIcon>
	{
	}
}

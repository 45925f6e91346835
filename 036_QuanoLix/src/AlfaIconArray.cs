using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// A list of icons, as the icon manager hands them out and the meta-model storage reads and
	/// writes them.
	/// </summary>
	public class AlfaIconArray : List<AlfaIcon>
	{
		/// <summary>
		/// The icon of the name given, null when the list holds none.
		/// </summary>
		public AlfaIcon FindByName(string aName)
		{
			return Find(icon => icon.Name == aName);
		}
	}
}

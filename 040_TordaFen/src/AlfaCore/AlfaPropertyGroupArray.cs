using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// The property groups of the class model (AlfaClassModelManager.PropertyGroups).
	/// </summary>
	public class AlfaPropertyGroupArray : List<AlfaPropertyGroup>
	{
		public AlfaPropertyGroupArray()
		{ }
	}
}

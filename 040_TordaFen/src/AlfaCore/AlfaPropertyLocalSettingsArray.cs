using System;
using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// The local property settings of a class, one per property.
	/// </summary>
	public class AlfaPropertyLocalSettingsArray : List<AlfaPropertyLocalSettings>
	{
		/// <summary>The settings of that property (any letter case); null when there are none.</summary>
		public AlfaPropertyLocalSettings Find(string aPropName)
		{
			return Find(s => string.Equals(s.Name, aPropName, StringComparison.OrdinalIgnoreCase));
		}
	}
}

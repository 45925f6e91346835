using System;
using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// The keys (unique or indexed property lists) of a class.
	/// </summary>
	public class AlfaClassKeyArray : List<AlfaClassKey>
	{
		/// <summary>The key of that name (any letter case); null when there is none.</summary>
		public AlfaClassKey Find(string aName)
		{
			return Find(k => string.Equals(k.Name, aName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Removes that key (the same object).</summary>
		public void RemoveObject(AlfaClassKey aKey)
		{
			Remove(aKey);
		}
	}
}

using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The diagram definitions of a model, found by name (case-insensitive).
	/// </summary>
	public class AlfaDiagramDescriptionArray : List<AlfaDiagramDescription>
	{
		public AlfaDiagramDescription FindByName(string aName)
		{
			if (string.IsNullOrEmpty(aName))
				return null;
			for (int i = 0; i < Count; i++)
			{
				if (string.Equals(this[i].Name, aName, StringComparison.OrdinalIgnoreCase))
					return this[i];
			}
			return null;
		}

		public AlfaDiagramDescription this[string aName]
		{
			get { return FindByName(aName); }
		}
	}
}

using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The visibility rules of a view, in the order they were read.
	/// </summary>
	public class AlfaVisibilityRuleArray : List<AlfaVisibilityRule>
	{
		public AlfaVisibilityRuleArray()
		{
		}

		/// <summary>The names of the rules, in order.</summary>
		public AlfaStrArray GetNames()
		{
			AlfaStrArray names = new AlfaStrArray();
			for (int i = 0; i < Count; i++)
				names.Add(this[i].Name);
			return names;
		}

		/// <summary>
		/// The first rule named aName, or null.
		/// </summary>
		public AlfaVisibilityRule FindByName(string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name == aName)
					return this[i];
			}
			return null;
		}
	}
}

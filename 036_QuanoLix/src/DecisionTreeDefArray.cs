using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the decision tree definitions of the view manager.
	/// </summary>
	public class DecisionTreeDefArray : List<DecisionTreeDef>
	{
		public DecisionTreeDefArray() : base(4)
		{
		}

		public DecisionTreeDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The first element whose name matches, ignoring case; null when there is none.
		/// </summary>
		public DecisionTreeDef FindByName(string aName)
		{
			return Find(d => d != null && string.Equals(d.Name, aName, StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// The first element whose Reference equals the given one; null when there is none.
		/// </summary>
		public DecisionTreeDef FindByReference(AlfaReference aRef)
		{
			return Find(d => d != null && d.Reference.Equals(aRef));
		}
	
		/// <summary>The groups the decision trees are filed under, each once, sorted (empty groups left out).</summary>
		public AlfaStrArray GetGroups()
		{
			AlfaStrArray groups = new AlfaStrArray();
			foreach (DecisionTreeDef def in this)
			{
				if (!string.IsNullOrEmpty(def.Group) && !groups.Contains(def.Group))
					groups.Add(def.Group);
			}
			groups.Sort();
			return groups;
		}
	}
}

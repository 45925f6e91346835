using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the nodes of a decision tree.
	/// </summary>
	public class DecisionTreeNodeDefArray : List<DecisionTreeNodeDef>
	{
		public DecisionTreeNodeDefArray() : base(4)
		{
		}

		public DecisionTreeNodeDefArray(int aSize) : base(aSize)
		{
		}

		/// <summary>
		/// The node of the given name (case-sensitive, as the button names are); null when there
		/// is none.
		/// </summary>
		public DecisionTreeNodeDef FindByName(string aName)
		{
			return Find(n => n != null && n.Name == aName);
		}
	}
}

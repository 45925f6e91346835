using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// List of the branches of a decision tree node (or of a path through the tree).
	/// </summary>
	public class DecisionTreeBranchDefArray : List<DecisionTreeBranchDef>
	{
		public DecisionTreeBranchDefArray() : base(4)
		{
		}

		public DecisionTreeBranchDefArray(int aSize) : base(aSize)
		{
		}
	}
}

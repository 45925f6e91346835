using System;

namespace QuanoLix
{
	public partial class AlfaDiagramNode
	{
		/// <summary>
		/// True when aNode is a group owner of this node: its group owner, the owner of that
		/// owner, and so on up to the outermost group. A node is not its own group parent.
		/// </summary>
		public bool HasGroupParent(AlfaDiagramObject aNode)
		{
			if (aNode == null)
				return false;
			for (AlfaDiagramObject owner = GroupOwner; owner != null && owner != this; owner = owner.GroupOwner)
			{
				if (owner == aNode)
					return true;
			}
			return false;
		}
	}
}

using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The view references of a node or connection description, in the order they were read.
	/// </summary>
	public class AlfaDiagramRefViewArray : List<AlfaDiagramRefView>
	{
		public AlfaDiagramRefViewArray()
		{
		}
	}
}

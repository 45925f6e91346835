/*
 * Holds the workspace list that ProductScopeManager deserializes from the stored XML definition.
 */
using System.Collections.Generic;

namespace AlfaCore.Licensing
{

	public class ProductScopeDef
	{

		public List<Workspace> Workspaces = new List<Workspace>();

	}

}

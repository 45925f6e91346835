using System;
using System.Collections.Generic;

namespace AlfaCore
{
	/// <summary>
	/// The audit table keys of a class.
	/// </summary>
	public class AlfaAuditKeyArray : List<AlfaAuditKey>
	{
		/// <summary>The key of that name (any letter case); null when there is none.</summary>
		public AlfaAuditKey Find(string aName)
		{
			return Find(k => string.Equals(k.Name, aName, StringComparison.OrdinalIgnoreCase));
		}
	}
}

using System;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaAnonymizationManager
	{
		/// <summary>
		/// True when the property is a column of a unique key of the class: anonymized values of
		/// such a property may collide.
		/// </summary>
		public static bool IsPropInUniqueIndex(AlfaClass aClass, string aPropName)
		{
			return aClass.Keys.Exists(k => k.Unique && k.Content.Exists(p => string.Equals(p.Trim(), aPropName, StringComparison.OrdinalIgnoreCase)));
		}
	}
}

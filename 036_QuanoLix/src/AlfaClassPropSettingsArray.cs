using System;
using System.Collections.Generic;

namespace QuanoLix
{
	/// <summary>
	/// The property settings of one class settings entry; property names match ignoring case.
	/// </summary>
	public class AlfaClassPropSettingsArray : List<AlfaClassPropSettings>
	{
		public bool HasProperty(string aPropName)
		{
			return GetProperty(aPropName) != null;
		}

		public AlfaClassPropSettings GetProperty(string aPropName)
		{
			return Find(p => string.Equals(p.PropName, aPropName, StringComparison.OrdinalIgnoreCase));
		}
	}
}

using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	public partial class AlfaViewManager
	{
		/// <summary>
		/// A name for a definition that no other definition of its kind has: aName itself when free,
		/// else aName followed by the first free number (see GetUniqueName of a container).
		/// </summary>
		public string GetUniqueName(AlfaObjectDef aDef, string aName)
		{
			IList container = aDef == null ? null : this.GetAllContainers()[aDef.GetDefContainer()] as IList;
			return container == null ? aName : GetUniqueName(container, aName);
		}

		/// <summary>
		/// Removes the definitions that belong to a deleted class only: its class settings.
		/// </summary>
		public void DeleteClass(string aClassName)
		{
			for (int i = this.ClassSettingsArray.Count - 1; i >= 0; i--)
			{
				AlfaClassSettings cs = this.ClassSettingsArray[i];
				if (cs != null && cs.ClassName == aClassName)
				{
					RemoveObjectFromArray(cs);
				}
			}
		}
	}
}

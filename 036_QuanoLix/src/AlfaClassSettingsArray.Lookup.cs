using System;
using System.Collections.Generic;

namespace QuanoLix
{
	public partial class AlfaClassSettingsArray
	{
		public new IEnumerator<AlfaClassSettings> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		/// <summary>
		/// The settings named aName of the class aClassName (given as class name or as
		/// "Class:Stereotype"); null when there are none.
		/// </summary>
		public AlfaClassSettings Find(string aClassName, string aName)
		{
			for (int i = 0; i < Count; i++)
			{
				AlfaClassSettings cs = this[i];
				if (cs.Name == aName && (cs.ClassName == aClassName || cs.ClassNameAndStereotype == aClassName))
					return cs;
			}
			return null;
		}

		/// <summary>The default settings of the class without a stereotype (see FindDefaultByClass).</summary>
		public AlfaClassSettings FindDefaultByClass(string aClassName)
		{
			return FindDefaultByClass(aClassName, "");
		}

		/// <summary>
		/// Determines the default settings of every class and stereotype again after the array
		/// was filled or saved: the first settings marked default stay default, the IsDefault flag
		/// of any later settings of the same class and stereotype is cleared. FindDefaultByClass
		/// returns the same settings before and after.
		/// </summary>
		public void RescanDefault()
		{
			HashSet<string> classesWithDefault = new HashSet<string>(StringComparer.Ordinal);
			for (int i = 0; i < Count; i++)
			{
				AlfaClassSettings cs = this[i];
				if (cs == null || !cs.IsDefault)
					continue;
				string key = cs.ClassName + "\u0001" + (cs.Stereotype ?? "");
				if (!classesWithDefault.Add(key))
					cs.IsDefault = false;
			}
		}
	}
}

using System;

namespace AlfaCore
{
	public partial class AlfaClassArray
	{
		/// <summary>The first class, in list order, that the predicate accepts; null when none does.</summary>
		public AlfaClass Find(Predicate<AlfaClass> match)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] is AlfaClass aClass && match(aClass))
					return aClass;
			}
			return null;
		}

		/// <summary>
		/// True when the list holds a class of that name; the name is compared without case, as the
		/// model source finds a class by name.
		/// </summary>
		public bool Contains(string aClassName)
		{
			return Find(aClass => string.Equals(aClass.Name, aClassName, StringComparison.OrdinalIgnoreCase)) != null;
		}
	}
}

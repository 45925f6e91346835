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
	}
}

using System;
using System.Collections.Generic;

namespace QuanoLix
{
	public partial class AlfaClassSettingsArray
	{
		/// <summary>All class settings, in list order, that the predicate accepts (an empty list when none does).</summary>
		public List<AlfaClassSettings> FindAll(Predicate<AlfaClassSettings> match)
		{
			List<AlfaClassSettings> result = new List<AlfaClassSettings>();
			for (int i = 0; i < Count; i++)
			{
				if (this[i] is AlfaClassSettings settings && match(settings))
					result.Add(settings);
			}
			return result;
		}

		/// <summary>The first class settings, in list order, that the predicate accepts; null when none does.</summary>
		public AlfaClassSettings Find(Predicate<AlfaClassSettings> match)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] is AlfaClassSettings settings && match(settings))
					return settings;
			}
			return null;
		}

		/// <summary>The names of the classes that have class settings, each once, in list order.</summary>
		public AlfaStrArray GetAllClasses()
		{
			AlfaStrArray classes = new AlfaStrArray();
			for (int i = 0; i < Count; i++)
			{
				string className = this[i].ClassName;
				if (!string.IsNullOrEmpty(className) && classes.IndexOf(className) == -1)
					classes.Add(className);
			}
			return classes;
		}
	}
}

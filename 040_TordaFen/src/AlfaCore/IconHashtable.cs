using System;
using System.Collections;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The icons of one icon type, keyed by icon name (the icon manager keeps one such table per
	/// type, so a name may stand once under each type).
	/// </summary>
	public class IconHashtable : Hashtable
	{
		public IconHashtable()
			: base(StringComparer.Ordinal)
		{
		}

		/// <summary>
		/// The icon of that name, or null when the table holds none (or the name is empty).
		/// </summary>
		public AlfaIcon FindByName(string aName)
		{
			if (string.IsNullOrEmpty(aName))
			{
				return null;
			}
			return this[aName] as AlfaIcon;
		}
	}
}

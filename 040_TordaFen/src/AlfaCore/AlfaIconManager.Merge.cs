using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The icons as part of a meta model: adding icons, merging another manager's icons and
	/// removing the configuration's own icons. Nothing is stored until SaveIntoDatabase.
	/// </summary>
	public partial class AlfaIconManager
	{
		/// <summary>Puts the icon into the table of its type, replacing one of the same name.</summary>
		public void AddIcon(AlfaIcon anIcon)
		{
			GetHashtableByType(anIcon.IconType)[anIcon.Name] = anIcon;
		}

		/// <summary>Takes all icons of another manager, replacing those of the same name and type.</summary>
		public void MergeContent(AlfaIconManager aManager)
		{
			AlfaIconArray icons = aManager.GetAllIcons();
			for (int i = 0; i < icons.Count; i++)
				AddIcon(icons[i]);
		}

		/// <summary>
		/// Merges a configuration's icons: with <paramref name="bRemoveConfig"/> the configuration's
		/// own icons held so far go first; an icon of the same name and type is replaced when it is
		/// public or <paramref name="bSystem"/> is set.
		/// </summary>
		public void MergeContent(AlfaIconManager aManager, bool bRemoveConfig, bool bSystem = false)
		{
			if (bRemoveConfig)
				RemoveConfiguration();
			AlfaIconArray icons = aManager.GetAllIcons();
			for (int i = 0; i < icons.Count; i++)
			{
				AlfaIcon old = GetIcon(icons[i].Name, icons[i].IconType);
				if (old == null || bSystem || old.IsPublic)
					AddIcon(icons[i]);
			}
		}

		/// <summary>True when the manager holds no icon of any type.</summary>
		public bool IsEmpty()
		{
			lock (tablesLock)
			{
				foreach (IconHashtable table in tables.Values)
				{
					if (table.Count > 0)
						return false;
				}
			}
			return true;
		}

		/// <summary>Removes the configuration's own (private) icons.</summary>
		public void RemoveConfiguration()
		{
			lock (tablesLock)
			{
				foreach (IconHashtable table in tables.Values)
				{
					List<object> keys = new List<object>();
					foreach (object key in table.Keys)
					{
						AlfaIcon icon = table[key] as AlfaIcon;
						if (icon != null && icon.IsPrivate)
							keys.Add(key);
					}
					foreach (object key in keys)
						table.Remove(key);
				}
			}
		}
	}
}

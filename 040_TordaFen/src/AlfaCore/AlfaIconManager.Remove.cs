using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The public icons of a type (those a configuration may edit) and the removal of icons, as
	/// the icon designer deletes them: from the manager and from the database at once.
	/// </summary>
	public partial class AlfaIconManager
	{
		/// <summary>
		/// The public icons of one type, sorted by name.
		/// </summary>
		public AlfaIconArray GetPublicIconArray(AlfaIconType anIconType)
		{
			AlfaIconArray result = new AlfaIconArray();
			AlfaIconArray icons = GetAllIcons(anIconType);
			for (int i = 0; i < icons.Count; i++)
			{
				if (icons[i].IsPublic)
					result.Add(icons[i]);
			}
			return result;
		}

		/// <summary>
		/// Takes the icon out of the table of its type; with <paramref name="bFromDatabase"/> its
		/// stored instance is deleted as well (there is nothing to delete without a database).
		/// </summary>
		public void RemoveIcon(AlfaIcon anIcon, bool bFromDatabase)
		{
			AlfaIconArray icons = new AlfaIconArray();
			icons.Add(anIcon);
			RemoveIcons(icons, bFromDatabase);
		}

		/// <summary>
		/// Removes every icon of the type, from the manager and the database.
		/// </summary>
		public void RemoveAllIcons(AlfaIconType anIconType)
		{
			RemoveIcons(GetAllIcons(anIconType), true);
		}

		/// <summary>
		/// Removes the public icons of the type, from the manager and the database; the others stay.
		/// </summary>
		public void RemoveAllPublicIcons(AlfaIconType anIconType)
		{
			RemoveIcons(GetPublicIconArray(anIconType), true);
		}

		private void RemoveIcons(AlfaIconArray icons, bool bFromDatabase)
		{
			for (int i = 0; i < icons.Count; i++)
			{
				GetHashtableByType(icons[i].IconType).Remove(icons[i].Name);
			}

			if (!bFromDatabase || icons.Count == 0 || ms == null || ms.DB == null)
				return;

			// The stored instances are found by name and icon type, as SaveIcon finds them.
			HashSet<string> keys = new HashSet<string>();
			for (int i = 0; i < icons.Count; i++)
				keys.Add((int)icons[i].IconType + ":" + icons[i].Name);

			AlfaClass lrClass = this.CheckModel();
			AlfaInstArray lrInstances = new AlfaInstArray(100);
			ms.ReloadAllClassInstances(lrClass, lrInstances);

			ms.StartInMemoryTransaction(true);
			bool bSuccess = false;
			try
			{
				for (int i = 0; i < lrInstances.Count; i++)
				{
					AlfaStrValue nameValue = lrInstances[i].GetStrValue(PROP_NAME);
					AlfaIntValue typeValue = lrInstances[i].GetIntValue(PROP_ICONTYPE);
					if (nameValue != null && typeValue != null && keys.Contains(typeValue.Datum + ":" + nameValue.Datum))
						ms.DeleteInstance(lrInstances[i].Reference);
				}
				bSuccess = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bSuccess, false);
			}
		}
	}
}

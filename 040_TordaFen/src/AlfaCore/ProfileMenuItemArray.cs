using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// The items of a profile menu or of a profile menu item; added items get the owner as Parent.
	/// </summary>
	public class ProfileMenuItemArray : List<ProfileMenuItem>
	{
		private readonly ProfileMenuItem owner;

		public ProfileMenuItemArray()
		{
		}

		public ProfileMenuItemArray(ProfileMenuItem anOwner)
		{
			owner = anOwner;
		}

		public new void Add(ProfileMenuItem anItem)
		{
			anItem.Parent = owner;
			base.Add(anItem);
		}

		/// <summary>Collects the targets of all items (recursively) into aFunctions, once each.</summary>
		public void GetBusinessFunctions(AlfaStrArray aFunctions)
		{
			foreach (ProfileMenuItem item in this)
			{
				if (!string.IsNullOrWhiteSpace(item.Target) && !aFunctions.Contains(item.Target))
					aFunctions.Add(item.Target);
				item.Items.GetBusinessFunctions(aFunctions);
			}
		}
	}
}

namespace AlfaCore
{
	public partial class ProfileMenu
	{
		/// <summary>
		/// Gives the menu the default items: the bookmarks and the continue entries, both filled at
		/// runtime. aReplace drops the present items first.
		/// </summary>
		public void CreateDefaultMenu(bool aReplace)
		{
			if (aReplace)
				items.Clear();
			items.Add(new ProfileMenuItem { Type = ProfileMenuItem.Types.Bookmarks, Caption = "Bookmarks" });
			items.Add(new ProfileMenuItem { Type = ProfileMenuItem.Types.Continue, Caption = "Continue" });
		}

		/// <summary>Appends a bookmarks (favorites) item, filled at runtime with the user's bookmarks.</summary>
		public ProfileMenuItem CreateFavoritesItem()
		{
			ProfileMenuItem item = new ProfileMenuItem { Type = ProfileMenuItem.Types.Bookmarks, Caption = "Bookmarks" };
			items.Add(item);
			return item;
		}
	}
}

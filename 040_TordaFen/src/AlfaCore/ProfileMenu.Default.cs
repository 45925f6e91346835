using QuanoLix;

namespace AlfaCore
{
	public partial class ProfileMenu
	{
		/// <summary>
		/// Gives the menu the default items in place of the present ones: with aWithGuidePage a home
		/// item on the profile's guide page first, then the bookmarks and the continue entries, both
		/// filled at runtime.
		/// </summary>
		public void CreateDefaultMenu(bool aWithGuidePage)
		{
			items.Clear();
			if (aWithGuidePage)
				items.Add(new ProfileMenuItem { Caption = "Home", TargetType = AlfaViewType.GuidePageView });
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

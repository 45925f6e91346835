/*
 * Names the two bookmark tabs; FolderBookmarks is 0, the default value.
 */
namespace PrideRen
{
	public enum  BookmarkDesktopTab
	{
		FolderBookmarks,
		AllBookmarks
	}
}

/*
 * Tab index values for UI areas, rising from MainMenu at 100 to ObjectNavigator at 15000.
 */
namespace TelbeVo {
	public enum UITabIndex {MainMenu=100, GPMenu=500, GuidePageStart=700, View=1000, ObjectViewTabs=1100, Message=3000, BookmarkDlg=4000, Customize=5000, ObjectNavigator=15000 };
}

/*
 * Holds string constants naming masthead controls. The search box and search category each have a
 * control name and a separate id value; for example, SearchBox pairs with Search1.
 */
namespace PrideRen
{
  public static class MastHeadControls
  {
    public const string NewButton = "MastHeadNew";
    public const string SearchBox = "SearchBox";
    public const string ProfileSwitcher = "ProfileSwitcher";
    public const string SearchCategory = "SearchCategory";
    public const string SearchBoxID = "Search1";
    public const string SearchCategoryID = "SearchCategory1";
    public const string MastHeadLogo = "MastHeadLogo";
    public const string MastHeadNotificationsButton = "MastHeadNotificationsButton";
  }
}

/*
 * Holds the command strings used by the masthead menu. A nested Prefixes class keeps values that
 * end in an underscore apart from the whole command strings below it, and one constant is a view
 * name rather than a command. Most values equal their field names, so the exceptions matter when
 * matching incoming strings.
 */
namespace PrideRen
{
  public static class MastHeadMenuCommands
  {
    /// <summary>
    /// Each value here ends with an underscore, unlike every constant in the outer class.
    /// </summary>
    public static class Prefixes
    {
      public const string SetProfile = "SetProfile_";
      public const string ChangeMandate = "ChangeMandate_";
      public const string RequestProfile = "RequestProfile_";
      public const string SelectLanguage = "SelectLanguage_";
    }

    public const string Language = "Language";
    public const string Home = "Home";
    /// <summary>
    /// The string value is spelled HomeToSplach, not as the field name, so matching code must use
    /// this constant rather than retype the name.
    /// </summary>
    public const string HomeToSplash = "HomeToSplach";
    public const string HomeToGV = "HomeToGV";
    public const string HomeToGP = "HomeToGP";
    public const string HomeToDash = "HomeToDash";
    public const string Logout = "Logout";
    public const string Restart = "Restart";
    public const string RereadMM = "RereadMM";
    public const string CreateBookmark = "CreateBookmark";
    public const string SplashScreen = "SplashScreen";
    public const string ChangePassword = "ChangePassword";
    public const string RequestTeamsAuthorizationCode = "RequestTeamsAuthorizationCode";
    public const string UserSettings = "UserSettings";
    public const string MyContentItems = "MyContentItems";
    public const string UserPersonalInfo = "UserPersonalInfo";
    public const string ShowBookmarkView = "ShowBookmarkView";
    public const string CollaborationExplorer = "CollaborationExplorer";
    public const string ShowDesignInfo = "ShowDesignInfo";
    public const string ContextHelp = "ContextHelp";
    public const string SuperUserAssistance = "SuperUserAssistance";
    public const string ExpandHelp = "ExpandHelp";
    public const string MailExpressView = "MailExpressView";
    public const string About = "About";
    public const string AboutSession = "AboutSession";
    public const string EssTest = "EssTest";
    public const string DevExpressDashboartTest = "DevExpressDashboartTest";
    public const string ShowCurrentViewBookmarks = "ShowCurrentViewBookmarks";
    public const string RecGuidedNavFlow = "RecGuidedNavFlow";
    public const string PlayGuidedNavFlow = "PlayGuidedNavFlow";
    public const string New = "New";
    public const string User = "User";
    public const string Search = "Search";
    public const string SearchMore = "SearchMore";
    public const string SearchItem = "SearchItem";
    public const string Help = "Help";
    public const string Suggestions = "Suggestions";
    public const string Support = "Support";
    /// <summary>
    /// Holds a view name, USER_ContentRepositoryItems, not a menu command; its value differs from
    /// its field name.
    /// </summary>
    public const string UserContentRepoItems_ViewName = "USER_ContentRepositoryItems";
  }
}

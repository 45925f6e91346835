namespace ObdaLix
{
  /// <summary>
  /// Names of the container and web control types, compared exactly with the control's Type
  /// string. They are the strings stored in view definitions (QuanoLix.ControlTypeNames holds the
  /// same values); UserItem is the former top-level type of a user item presentation.
  /// </summary>
  public static class ObdaLixControlTypes
  {
    public const string Tab = "Tab";
    public const string Page = "Page";
    public const string Html = "Html";
    public const string TableOfContent = "TableOfContent";
    public const string UserItem = "UserItem";
    public const string eventNotificationCenter = "EventNotificationCenter";
  }
}

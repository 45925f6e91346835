namespace ObdaLix
{
  /// <summary>
  /// Names of control sub-types, compared exactly with the control's SubType string. EmbeddedHtml,
  /// Url, IDocument and SolutionDocument name where an HTML control takes its content from;
  /// HtmlView, ObjectProfile and VisioDiagram are presentation sub-types that render as HTML.
  /// </summary>
  public static class ObdaLixControlSubTypes
  {
    public const string EmbeddedHtml = "EmbeddedHtml";
    public const string Url = "Url";
    public const string IDocument = "IDocument";
    public const string SolutionDocument = "SolutionDocument";
    public const string HtmlView = "HtmlView";
    public const string ObjectProfile = "ObjectProfile";
    public const string VisioDiagram = "VisioDiagram";
  }
}

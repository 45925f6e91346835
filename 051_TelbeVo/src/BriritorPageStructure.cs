/*
 * Holds the fixed element ids and URL parameter names that the page markup and other code refer to
 * through these shared names.
 */
namespace TelbeVo
{
  using System.Web;
  using QuanoLix;
  using ZendeLin;

  public static class BriritorPageStructure
  {
    public const string BodyId = "mainbody";
    public const string PageRootId = "page_root";
    public const string RuntimeStyleId = "runtime_styles";
    public static string EnforceSingleSignOnUrlParam = "torlafen_ess";
    public static string EnforceStandardLoginUrlParam = "torlafen_esl";
  }
}

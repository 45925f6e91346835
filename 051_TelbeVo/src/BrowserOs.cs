/*
 * Identifies the client browser's operating system, with Unknown as the zero default.
 */
namespace TelbeVo {

  public enum BrowserOs { Unknown=0, Windows=1, Android=2, iPad=3 }
}

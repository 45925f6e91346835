using System.Windows.Forms;
using BellaTra;

namespace ITPlanDesign
{
  /// <summary>
  /// Translates the texts of a designer window in the "ITPlan" solution scope, as the designers
  /// call it once their window is set up; hands on to FormsTr.TranslateSolutionControl, as 029's
  /// designer does.
  /// </summary>
  public static class SolFormsTr
  {
    public static void TranslateControl(Control aCnt)
    {
      FormsTr.TranslateSolutionControl("ITPlan", aCnt);
    }
  }
}

using System.Windows.Forms;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;

namespace BellaTra
{
  /// <summary>
  /// Super step Sql Builder for creation of DbView
  /// </summary>
  public class AlfaSqlBuilderDbViewExDlg : AlfaSqlBuilderExDlg
  {
    /// <summary>
    /// Order matters: the model source and view mode must be set before InitControls builds the
    /// controls, and translation runs last so it reaches every created control.
    /// </summary>
    public AlfaSqlBuilderDbViewExDlg(AlfaModelSource aMS)
    {
      MS = aMS;
      DbViewMode = true;
      InitControls();
      FormsTr.TranslateControl(this);
    }

  } // TorlafenSqlBuilderDbViewExDlg
}

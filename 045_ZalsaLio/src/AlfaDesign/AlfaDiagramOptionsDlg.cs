using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
  /// <summary>
  /// The model's diagram options (grid, rulers, margins, page format, connections ...) in a
  /// property grid. The grid edits a copy; OK copies it into the options given, which the
  /// diagram tool tree then stores as the model's "DiagramOptions" XML object.
  /// </summary>
  public class AlfaDiagramOptionsDlg : Form
  {
    private readonly AlfaDiagramOptions options;
    private readonly AlfaDiagramOptions edited = new AlfaDiagramOptions();

    public AlfaDiagramOptionsDlg(AlfaModelSource aMS, AlfaDiagramOptions anOptions)
    {
      options = anOptions;
      edited.Set(anOptions);

      Text = Tr.Translate("Diagram Options");
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = false;

      PropertyGrid grid = new PropertyGrid();
      grid.Dock = DockStyle.Fill;
      grid.ToolbarVisible = false;
      grid.SelectedObject = edited;

      Button btnOk = new Button();
      btnOk.Text = Tr.Translate("OK");
      btnOk.DialogResult = DialogResult.OK;
      btnOk.Click += (s, e) => options.Set(edited);
      Button btnCancel = new Button();
      btnCancel.Text = Tr.Translate("Cancel");
      btnCancel.DialogResult = DialogResult.Cancel;
      FlowLayoutPanel buttons = new FlowLayoutPanel();
      buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Dock = DockStyle.Bottom;
      buttons.Height = 35;
      buttons.Controls.Add(btnCancel);
      buttons.Controls.Add(btnOk);

      Controls.Add(grid);
      Controls.Add(buttons);
      AcceptButton = btnOk;
      CancelButton = btnCancel;
      ClientSize = new Size(400, 480);
    }
  }
}

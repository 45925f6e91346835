using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
  /// <summary>
  /// The aliases of an alias file in their order, which the user rearranges with Up and Down.
  /// Aliases is the new order, the same aliases as the list given (which stays as it was).
  /// </summary>
  public class AlfaOrderObjectsDlg : Form
  {
    private readonly ListBox listBox;
    private readonly AlfaMSAliasArray aliases;

    public AlfaOrderObjectsDlg(AlfaMSAliasArray anAliases)
    {
      aliases = new AlfaMSAliasArray(anAliases.Count);
      for (int i = 0; i < anAliases.Count; i++)
        aliases.Add(anAliases[i]);

      Text = Tr.Translate("Sort");
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = false;

      listBox = new ListBox();
      listBox.Dock = DockStyle.Fill;
      listBox.IntegralHeight = false;
      for (int i = 0; i < aliases.Count; i++)
        listBox.Items.Add(aliases[i].Name);

      Button btnUp = new Button();
      btnUp.Text = Tr.Translate("Up");
      btnUp.Click += (s, e) => MoveSelected(-1);
      Button btnDown = new Button();
      btnDown.Text = Tr.Translate("Down");
      btnDown.Click += (s, e) => MoveSelected(1);
      Button btnOk = new Button();
      btnOk.Text = Tr.Translate("OK");
      btnOk.DialogResult = DialogResult.OK;
      Button btnCancel = new Button();
      btnCancel.Text = Tr.Translate("Cancel");
      btnCancel.DialogResult = DialogResult.Cancel;

      FlowLayoutPanel buttons = new FlowLayoutPanel();
      buttons.FlowDirection = FlowDirection.TopDown;
      buttons.Dock = DockStyle.Right;
      buttons.Width = 90;
      buttons.Controls.Add(btnUp);
      buttons.Controls.Add(btnDown);
      buttons.Controls.Add(btnOk);
      buttons.Controls.Add(btnCancel);

      Controls.Add(listBox);
      Controls.Add(buttons);
      AcceptButton = btnOk;
      CancelButton = btnCancel;
      ClientSize = new Size(360, 300);
    }

    /// <summary>The aliases in the order the user left them.</summary>
    public AlfaMSAliasArray Aliases
    {
      get { return aliases; }
    }

    /// <summary>Moves the selected alias aStep places (-1 up, 1 down) in the list and the order.</summary>
    private void MoveSelected(int aStep)
    {
      int index = listBox.SelectedIndex;
      int target = index + aStep;
      if (index < 0 || target < 0 || target >= aliases.Count)
        return;
      AlfaMSAlias alias = aliases[index];
      aliases.RemoveAt(index);
      aliases.Insert(target, alias);
      object item = listBox.Items[index];
      listBox.Items.RemoveAt(index);
      listBox.Items.Insert(target, item);
      listBox.SelectedIndex = target;
    }
  }
}

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
  /// <summary>
  /// The objects of a diagram in their drawing order (first drawn first, the last lies on top),
  /// which the user rearranges with Up and Down. Reordered is the new order, the same objects as
  /// the list given; the diagram control rebuilds the diagram's object list from it on OK.
  /// </summary>
  public class AlfaReorderObjectsDlg : Form
  {
    private readonly ListBox listBox;
    private readonly ArrayList reordered;

    public AlfaReorderObjectsDlg(AlfaDiagramObjectArray anObjects)
      : this(anObjects, Tr.Translate("Reorder Objects"), anObject => GetItemText((AlfaDiagramObject)anObject))
    {
    }

    /// <summary>The items of a list in their order, each shown as aText gives it, under aCaption.</summary>
    protected AlfaReorderObjectsDlg(ICollection anItems, string aCaption, Func<object, string> aText)
    {
      reordered = new ArrayList(anItems);

      Text = aCaption;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      MinimizeBox = false;

      listBox = new ListBox();
      listBox.Dock = DockStyle.Fill;
      listBox.IntegralHeight = false;
      listBox.Format += (s, e) => e.Value = aText(e.ListItem);
      foreach (object obj in reordered)
        listBox.Items.Add(obj);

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

    /// <summary>The objects in the order the user left them.</summary>
    public ArrayList Reordered
    {
      get { return reordered; }
    }

    /// <summary>An object as the list shows it: its design name, else its type name, and its id.</summary>
    private static string GetItemText(AlfaDiagramObject anObject)
    {
      string name = string.IsNullOrEmpty(anObject.DesignName) ? anObject.DisplayName : anObject.DesignName;
      return name + " (" + anObject.UniqueIdStr + ")";
    }

    /// <summary>Moves the selected object aStep places (-1 up, 1 down) in the list and the order.</summary>
    private void MoveSelected(int aStep)
    {
      int index = listBox.SelectedIndex;
      int target = index + aStep;
      if (index < 0 || target < 0 || target >= reordered.Count)
        return;
      object obj = reordered[index];
      reordered.RemoveAt(index);
      reordered.Insert(target, obj);
      listBox.Items.RemoveAt(index);
      listBox.Items.Insert(target, obj);
      listBox.SelectedIndex = target;
    }
  }
}

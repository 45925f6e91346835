using System.Windows.Forms;
using ITPlanSolution;

namespace ITPlanDesign
{
  /// <summary>
  /// Translates the texts of a designer window in the "ITPlan" solution scope (SolTr), as the
  /// designers call it once their window is set up: the control's text, then its children, tool
  /// strip items and list view column headers.
  /// </summary>
  public static class SolFormsTr
  {
    public static void TranslateControl(Control aCnt)
    {
      aCnt.Text = SolTr.Translate(aCnt.Text);
      for (int i = 0; i < aCnt.Controls.Count; i++)
        TranslateControl(aCnt.Controls[i]);

      if (aCnt is ToolStrip aStrip)
      {
        for (int i = 0; i < aStrip.Items.Count; i++)
          TranslateItem(aStrip.Items[i]);
      }
      else if (aCnt is ListView aListView)
      {
        for (int i = 0; i < aListView.Columns.Count; i++)
          aListView.Columns[i].Text = SolTr.Translate(aListView.Columns[i].Text);
      }
    }

    private static void TranslateItem(ToolStripItem anItem)
    {
      if (!string.IsNullOrEmpty(anItem.Text))
        anItem.Text = SolTr.Translate(anItem.Text);
      if (!string.IsNullOrEmpty(anItem.ToolTipText))
        anItem.ToolTipText = SolTr.Translate(anItem.ToolTipText);
      if (anItem is ToolStripDropDownItem aDropDown)
      {
        for (int i = 0; i < aDropDown.DropDownItems.Count; i++)
          TranslateItem(aDropDown.DropDownItems[i]);
      }
    }
  }
}

/*
 * Builds a read-only comparison window for one repository object: the left pane shows the object
 * written out as XML, the right pane the repository's stored text. The constructor lays out and
 * fills everything once; the two static helpers give both panes the same text box and caption
 * style.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using ZendeLin.MMRepository;

namespace AlfaDesign
{
  /// <summary>
  /// Shows one object of the repository changes side by side: on the left as the database holds
  /// it (the object's XML), on the right as the repository holds it (its repository content).
  /// Taking one of the two stays with the changes dialog (Keep Local, Take Repository).
  /// </summary>
  public class RepositoryConflictDlg : Form
  {
    private readonly TextBox localTextBox;
    private readonly TextBox repoTextBox;

    public RepositoryConflictDlg(RepositoryManager aRepoManager, RepositoryObjectInfo anInfo)
    {
      if (anInfo == null)
        throw new AlfaSystemException(Tr.Translate("No object selected."));

      this.localTextBox = CreateTextBox();
      this.repoTextBox = CreateTextBox();

      SplitContainer split = new SplitContainer();
      split.Dock = DockStyle.Fill;
      // Each text box is added before its caption because the control added last is docked first,
      // so the caption takes the top strip and the text box fills the rest.
      split.Panel1.Controls.Add(this.localTextBox);
      split.Panel1.Controls.Add(CreateCaption(Tr.Translate("Database")));
      split.Panel2.Controls.Add(this.repoTextBox);
      split.Panel2.Controls.Add(CreateCaption(string.Format(Tr.Translate("Repository ({0})"), aRepoManager.CurrentBranch)));

      Button btnClose = new Button();
      btnClose.Text = Tr.Translate("Close");
      btnClose.DialogResult = DialogResult.Cancel;
      btnClose.Dock = DockStyle.Right;
      Panel bottom = new Panel();
      bottom.Dock = DockStyle.Bottom;
      bottom.Height = 36;
      bottom.Padding = new Padding(6);
      bottom.Controls.Add(btnClose);

      // The bottom panel is added after the split for the same docking reason, so it claims the
      // bottom strip before the split fills the form.
      this.Controls.Add(split);
      this.Controls.Add(bottom);
      this.CancelButton = btnClose;
      this.ClientSize = new Size(1000, 640);
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = anInfo.ObjectType + " " + anInfo.TechName;

      IAlfaXmlSerializable local = anInfo.Object as IAlfaXmlSerializable;
      // An object that is not XML-serialisable leaves the left pane empty rather than throwing.
      this.localTextBox.Text = local != null ? XmlSerializableUtils.WriteXml(local) : "";
      this.repoTextBox.Text = anInfo.RepoContent ?? "";
      // The splitter is placed at half the container's width as measured here, after the form size
      // is set.
      split.SplitterDistance = split.Width / 2;
    }

    private static TextBox CreateTextBox()
    {
      TextBox textBox = new TextBox();
      textBox.Multiline = true;
      textBox.ReadOnly = true;
      // With wrapping off and both scroll bars, long XML lines stay on one row and scroll
      // sideways.
      textBox.WordWrap = false;
      textBox.ScrollBars = ScrollBars.Both;
      textBox.Dock = DockStyle.Fill;
      textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
      return textBox;
    }

    private static Label CreateCaption(string aText)
    {
      Label label = new Label();
      label.Text = aText;
      label.Dock = DockStyle.Top;
      label.Height = 22;
      return label;
    }
  }
}

/*
 * A modal dialog in which the user picks users in an embedded user data set panel and gets back
 * those that may receive the named profile. On closing with OK, each selected reference is read
 * through the user manager. Named users go into UsersToAttach, and anonymous ones are listed in a
 * warning. If the user declines the warning, the list is cleared and closing is cancelled, so the
 * selection can be changed before trying again.
 */
using System;
using System.Windows.Forms;

using QuanoLix;

namespace AlfaDesign
{
  using AlfaCore;
  using BellaTra;

  public class AlfaUserProfileAttachDialog : Form
  {
    public AlfaUserProfileAttachDialog(String profileName, AlfaUserManager userManager, int maxUsers)
		{
      this.userManager = userManager;

      toAttach = new AlfaRefArray();

      userPanel = new AlfaUserDataSetPanel(AlfaRunTimeEnv.ModelSource, AlfaRunTimeEnv.ModelSource.Alias, maxUsers, false, this);

      userPanel.Dock = DockStyle.Fill;

      SuspendLayout();

      int width = 800;
      int height = 600;

      this.Size = new System.Drawing.Size(width, height);
      this.StartPosition = FormStartPosition.CenterScreen;
      this.ShowInTaskbar = false;

      // Title
      Text = Tr.Translate("Attach Users to") + " '" + profileName + "' " + Tr.Translate("User Profile");

      buttonPanel = new Panel();

      buttonPanel.Dock = DockStyle.Bottom;

      buttonPanel.Width = width;
      // The button strip takes a tenth of the height: 600 * 0.1 = 60 px.
      buttonPanel.Height = (int)(height * 0.1);

      // Buttons
      this.btnOK = new Button();
      this.btnCancel = new Button();

      btnCancel.Text = "Cancel";
      btnCancel.FlatStyle = FlatStyle.Flat;
      btnCancel.DialogResult = DialogResult.Cancel;
      btnCancel.DialogResult = DialogResult.Cancel;
      // With the default button width of 75, Cancel lands at 800 - 75 - 20 = 705, and OK to its
      // left at 800 - 75 - 75 - 40 = 610. The right anchors keep both near the corner when the
      // dialog is resized.
      btnCancel.Location = new System.Drawing.Point(width - btnCancel.Width - 20, 20);
      btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

      buttonPanel.Controls.Add(btnCancel);

      btnOK.Text = "OK";
      btnOK.FlatStyle = FlatStyle.Flat;
      btnOK.DialogResult = DialogResult.OK;
      btnOK.Location = new System.Drawing.Point(width - btnOK.Width- btnCancel.Width - 40, 20);
      btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

      buttonPanel.Controls.Add(btnOK);

      Controls.Add(buttonPanel);

      Controls.Add(userPanel);

      // Esc closes with DialogResult.Cancel, which OnClosing ignores.
      this.CancelButton = btnCancel;

      ResumeLayout(true);
    }

    public AlfaRefArray UsersToAttach
		{
			get
			{
        return toAttach;
      }
    }

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
      AlfaStrArray wrongUserNames = new AlfaStrArray();

      // Only an OK close filters the selection; any other close leaves toAttach as it is.
      if (DialogResult == DialogResult.OK)
      {
        if (userPanel.DataSet.Selection.Count > 0)
        {
          for (int i = 0; i < userPanel.DataSet.Selection.Count; i++)
          {
            AlfaReference AR = userPanel.DataSet.Selection[i];

            AlfaUser T = userManager.ReadUser(AR);

            // A reference for which ReadUser returns null is skipped, neither attached nor
            // reported.
            if (T != null)
            {
              if (T.Type == UserType.Anonymous)
              {
                wrongUserNames.Add(T.Name);

                continue;
              }

              toAttach.Add(AR);
            }
          }
        }

        if (wrongUserNames.Count > 0)
        {
          String strNames = "";

          for (int i = 0; i < wrongUserNames.Count; i++)
          {
            // Each name ends with CRLF, so the warning shows one user per line.
            strNames += wrongUserNames[i] + "\r\n";
          }

          if (!AlfaGui.ShowWarningYesNo(
            Tr.Translate("User profiles can only be attached to named users.") + "\r\n" +
            Tr.Translate("The following users are anonymous users and cannot be attached") + " (UserName):\r\n\r\n" +
            strNames + "\r\n" +
            Tr.Translate("Do you want to proceed?")
            ))
          {
            // toAttach accumulates across closing attempts, so it is cleared before the dialog
            // stays open. Otherwise a later OK would add the same references twice.
            toAttach.Clear();

            e.Cancel = true;
          }
        }
      }

      // Raises the Closing event with e, which may already be cancelled.
      base.OnClosing(e);
		}

    private AlfaUserDataSetPanel userPanel;
    private Panel buttonPanel;
    private Button btnOK;
    private Button btnCancel;

    private AlfaRefArray toAttach;
    private AlfaUserManager userManager;
	}
}

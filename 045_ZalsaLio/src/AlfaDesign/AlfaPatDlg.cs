/*
 * Shows the user's present token masked. When the dialog closes with OK, it hands the trimmed
 * entry to the user manager.
 */
using System;
using System.Windows.Forms;

using QuanoLix;

using AlfaCore;

using BellaTra;

namespace AlfaDesign
{
	/// <summary>
	/// Sets a user's personal access token (the TFS one) through the user manager. OK stores the
	/// entered token; a failure keeps the dialog open.
	/// </summary>
	public class AlfaPatDlg : Form
	{
		AlfaUserManager userManager;
		AlfaUser user;
		TextBox edtPat;
		Button btnOK;
		Button btnCancel;

		public AlfaPatDlg(AlfaUserManager userManager, AlfaUser user)
		{
			this.userManager = userManager;
			this.user = user;
			InitializeComponent();
			edtPat.Text = user.PersonalAccessToken;
			FormsTr.TranslateControl(this);
		}

		void OnClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
				return;
			try
			{
				// An exception from ChangePat cancels the close and is shown, so the user can
				// correct the entry.
				userManager.ChangePat(user, edtPat.Text.Trim());
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				AlfaGui.ShowError(this, ex);
			}
		}

		void InitializeComponent()
		{
			Label label = new Label();
			label.Text = "Personal Access Token";
			label.AutoSize = true;
			label.Location = new System.Drawing.Point(12, 15);
			this.edtPat = new TextBox();
			this.edtPat.UseSystemPasswordChar = true;
			this.edtPat.Location = new System.Drawing.Point(12, 35);
			this.edtPat.Width = 360;
			this.btnOK = new Button();
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 70);
			this.btnCancel = new Button();
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(297, 70);
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 105);
			this.Controls.Add(label);
			this.Controls.Add(this.edtPat);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Change Personal Access Token";
			this.FormClosing += new FormClosingEventHandler(this.OnClosing);
		}
	}
}

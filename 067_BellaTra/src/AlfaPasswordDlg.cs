using System;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace BellaTra;

/// <summary>
/// Sets a new password for a user through AlfaUserManager.ChangePassword, which checks the
/// confirmation, the old password (when one is given), the password criteria and the recent
/// passwords, and stores the new one. The dialog stays open on a refused password and shows why.
/// </summary>
/// <remarks>
/// Its callers: the application server forces the user who has just logged in to change the
/// password (062 AlfaServerForm), and the user administration sets the password of a selected user
/// (045 AlfaUserDataSetPanel). Both pass true for bWithoutOldPassword: the user's identity is
/// already established (by the login just made, or by the administrator's rights), so the old
/// password is not asked and null is handed on, which ChangePassword takes as "no old password
/// check". With false the old password is asked and checked.
/// </remarks>
public class AlfaPasswordDlg : Form
{
	private readonly AlfaUserManager userManager;
	private readonly AlfaUser user;
	private readonly bool bWithoutOldPassword;
	private Label lblOld;
	private Label lblNew;
	private Label lblConfirm;
	private TextBox oldPassword;
	private TextBox newPassword;
	private TextBox confirmPassword;
	private Button OkBtn;
	private Button CancelBtn;

	public AlfaPasswordDlg(AlfaUserManager aUserManager, AlfaUser anUser, bool bWithoutOldPassword)
	{
		userManager = aUserManager;
		user = anUser;
		this.bWithoutOldPassword = bWithoutOldPassword;
		InitializeComponent();
		FormsTr.TranslateControl(this);
	}

	private void InitializeComponent()
	{
		lblOld = new Label();
		lblNew = new Label();
		lblConfirm = new Label();
		oldPassword = new TextBox();
		newPassword = new TextBox();
		confirmPassword = new TextBox();
		OkBtn = new Button();
		CancelBtn = new Button();
		SuspendLayout();

		int y = 16;
		if (!bWithoutOldPassword)
		{
			AddRow(lblOld, oldPassword, "Old password:", ref y);
		}
		AddRow(lblNew, newPassword, "New password:", ref y);
		AddRow(lblConfirm, confirmPassword, "Confirm password:", ref y);

		OkBtn.Text = "OK";
		OkBtn.FlatStyle = FlatStyle.Flat;
		OkBtn.Location = new System.Drawing.Point(168, y + 8);
		OkBtn.Size = new System.Drawing.Size(87, 29);
		OkBtn.Click += OnOk;
		CancelBtn.Text = "Cancel";
		CancelBtn.FlatStyle = FlatStyle.Flat;
		CancelBtn.DialogResult = DialogResult.Cancel;
		CancelBtn.Location = new System.Drawing.Point(264, y + 8);
		CancelBtn.Size = new System.Drawing.Size(87, 29);
		Controls.Add(OkBtn);
		Controls.Add(CancelBtn);

		AcceptButton = OkBtn;
		CancelButton = CancelBtn;
		ClientSize = new System.Drawing.Size(368, y + 52);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = user != null ? Tr.Translate("Change Password") + " - " + user.Name : Tr.Translate("Change Password");
		ResumeLayout(false);
	}

	private void AddRow(Label aLabel, TextBox aBox, string aCaption, ref int y)
	{
		aLabel.Text = aCaption;
		aLabel.Location = new System.Drawing.Point(12, y + 3);
		aLabel.Size = new System.Drawing.Size(130, 20);
		aBox.UseSystemPasswordChar = true;
		aBox.Location = new System.Drawing.Point(150, y);
		aBox.Size = new System.Drawing.Size(201, 23);
		Controls.Add(aLabel);
		Controls.Add(aBox);
		y += 32;
	}

	private void OnOk(object sender, EventArgs e)
	{
		try
		{
			string oldPwd = bWithoutOldPassword ? null : oldPassword.Text;
			userManager.ChangePassword(user, newPassword.Text, confirmPassword.Text, oldPwd, DateTime.Now);
			DialogResult = DialogResult.OK;
			Close();
		}
		catch (Exception ex)
		{
			// A refused password keeps the dialog open, so that another one can be entered.
			LogHelper.WriteDebug(LogSubjects.Security, ex.Message, ex);
			AlfaGui.ShowError(this, ex);
		}
	}
}

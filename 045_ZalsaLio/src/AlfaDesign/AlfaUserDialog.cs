/*
 * Fills its text boxes and a checked list from the user, then writes them back and saves when the
 * dialog closes with OK. The constructor keeps the user, the mandate list, the user manager and
 * the model source, builds the controls, then loads the values through GetFromUser. OnClosing runs
 * PutIntoUser and SaveUser; any exception they throw cancels the close and is shown to the user.
 */
using System;
using System.Windows.Forms;

using QuanoLix;

using AlfaCore;

using BellaTra;

namespace AlfaDesign
{
	/// <summary>
	/// Edits a user of the repository: its login name, person names, e-mail, description and the
	/// mandates it belongs to. OK saves the user (a new one gets its instance) with the checked
	/// mandates; a failing check keeps the dialog open.
	/// </summary>
	public class AlfaUserDialog : Form
	{
		Button btnOK;
		Button btnCancel;
		TableLayoutPanel layout;
		TextBox txtUserName;
		TextBox edtFirstName;
		TextBox edtLastName;
		TextBox edtEMail;
		TextBox edtDescription;
		CheckedListBox lstMandates;

		AlfaUser user;
		AlfaRefArray mandates;
		AlfaUserManager userManager;
		AlfaModelSource ms;

		public AlfaUserDialog(AlfaUser user, AlfaRefArray mandates, AlfaUserManager userManager, AlfaModelSource ms)
		{
			this.user = user;
			this.mandates = mandates;
			this.userManager = userManager;
			this.ms = ms;
			InitializeComponent();
			GetFromUser();
			FormsTr.TranslateControl(this);
		}

		void GetFromUser()
		{
			txtUserName.Text = user.Name;
			edtFirstName.Text = user.PersonFirstName;
			edtLastName.Text = user.PersonName;
			edtEMail.Text = user.EMail;
			edtDescription.Text = user.Description;
			for (int i = 0; i < mandates.Count; i++)
			{
				// Each item shows the mandate's NAME value but carries its reference, which
				// GetCheckedMandates returns; it starts checked if the user already holds that
				// mandate.
				NamedTObject<AlfaReference> entry = new NamedTObject<AlfaReference>(Convert.ToString(ms.GetValue(mandates[i], "NAME")), mandates[i]);
				lstMandates.Items.Add(entry, user.Mandates.Contains(mandates[i]));
			}
		}

		void PutIntoUser()
		{
			// The name is trimmed first, so a name of only spaces counts as empty.
			string name = txtUserName.Text.Trim();
			if (name.Length == 0)
			{
				txtUserName.Focus();
				// The exception is caught in OnClosing, which cancels the close, so the dialog
				// stays open with the name field focused.
				throw new Exception(Tr.Translate("You must define a user name."));
			}
			// A new user has no reference yet, so its name is checked against an empty one.
			userManager.CheckUserName(user.Reference, name);
			user.Name = name;
			user.PersonFirstName = edtFirstName.Text.Trim();
			user.PersonName = edtLastName.Text.Trim();
			user.EMail = edtEMail.Text.Trim();
			// The description is stored untrimmed, unlike the other fields.
			user.Description = edtDescription.Text;
		}

		AlfaRefArray GetCheckedMandates()
		{
			AlfaRefArray result = new AlfaRefArray();
			foreach (NamedTObject<AlfaReference> entry in lstMandates.CheckedItems)
				result.Add(entry.Object);
			return result;
		}

		void OnClosing(object sender, FormClosingEventArgs e)
		{
			// Cancel or any other non-OK close skips both the checks and the save.
			if (DialogResult != DialogResult.OK)
				return;
			try
			{
				// The fields are written into the user before SaveUser runs, so if the save fails
				// the user object still holds the edited values.
				PutIntoUser();
				userManager.SaveUser(user, GetCheckedMandates());
			}
			catch (Exception ex)
			{
				e.Cancel = true;
				AlfaGui.ShowError(this, ex);
			}
		}

		TextBox AddRow(string aCaption, int aRow)
		{
			Label label = new Label();
			label.Text = aCaption;
			label.AutoSize = true;
			label.Anchor = System.Windows.Forms.AnchorStyles.Left;
			TextBox box = new TextBox();
			box.Dock = DockStyle.Fill;
			layout.Controls.Add(label, 0, aRow);
			layout.Controls.Add(box, 1, aRow);
			return box;
		}

		void InitializeComponent()
		{
			this.layout = new TableLayoutPanel();
			this.layout.ColumnCount = 2;
			this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			this.layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.layout.Dock = DockStyle.Fill;
			this.layout.Padding = new Padding(8);
			this.txtUserName = AddRow("User Name", 0);
			this.edtFirstName = AddRow("First Name", 1);
			this.edtLastName = AddRow("Last Name", 2);
			this.edtEMail = AddRow("E-Mail", 3);
			this.edtDescription = AddRow("Description", 4);
			Label mandatesLabel = new Label();
			mandatesLabel.Text = "Mandates";
			mandatesLabel.AutoSize = true;
			this.lstMandates = new CheckedListBox();
			this.lstMandates.CheckOnClick = true;
			this.lstMandates.Dock = DockStyle.Fill;
			this.layout.Controls.Add(mandatesLabel, 0, 5);
			this.layout.Controls.Add(this.lstMandates, 1, 5);
			this.btnOK = new Button();
			this.btnOK.Text = "OK";
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnCancel = new Button();
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.Dock = DockStyle.Bottom;
			buttons.AutoSize = true;
			buttons.Controls.Add(this.btnCancel);
			buttons.Controls.Add(this.btnOK);
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(420, 340);
			this.Controls.Add(this.layout);
			this.Controls.Add(buttons);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "User";
			this.FormClosing += new FormClosingEventHandler(this.OnClosing);
		}
	}
}

/*
 * Edits a system user's names, email, user name and REST API settings in a modal form. The
 * constructor copies the user into the controls through GetFromUser. Closing with OK runs
 * PutIntoUser to validate and write the fields back, then saves through ms.UserManager. Any
 * exception from those steps cancels the close and is shown, so the dialog stays open for
 * correction. The API access checkbox enables or disables every API control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;

using QuanoLix;

using AlfaCore;
using AlfaCore.Rest;

using BellaTra;

namespace AlfaDesign
{
	public class AlfaSystemUserDialog : Form
	{
		IContainer m_components;
        Button btnOK;
		Button btnCancel;
		Panel panel1;
		TabControl tabControl;
		TabPage tabProperties;
		Label labUserName;
		Label labEMail;
		Label labName;
		Label labFirstName;
		TextBox txtUserName;
		TextBox edtEMail;
		TextBox edtLastName;
		TextBox edtFirstName;
		AlfaModelSource ms;
		AlfaSystemUser user;
		TabPage permissionTabPage;
		Button btnGenerateApiPassword;
		TextBox txtApiPassword;
		Label label2;
		TextBox txtApiUsername;
		Label label1;
		CheckedListBox apiOptions;
		TextBox apiTokenDuration;
		Label lblTokenDuration;
		Label label3;
		CheckBox cbxApiAccess;

		/// <summary>
		/// True when the user's reference is empty; PutIntoUser uses it to choose how name
		/// uniqueness is checked.
		/// </summary>
		bool bNew;

		public AlfaSystemUserDialog(AlfaModelSource ms, AlfaSystemUser user)
		{
			InitializeComponent();
			this.ms = ms;
			this.user = user;
			this.bNew = user.Reference.IsEmpty;

			// Must follow InitializeComponent, because it writes into the controls created there.
			GetFromUser();

            FormsTr.TranslateControl(this);
		}
	
		void GetFromUser()
		{
			edtFirstName.Text = user.FirstName;
			edtLastName.Text = user.LastName;
			txtUserName.Text = user.UserName;

			edtEMail.Text = user.Email;
			apiTokenDuration.Text = user.ApiTokenDuration.ToString();
			txtApiUsername.Text = txtUserName.Text;
			txtApiPassword.Text = user.GetPlainPassword().Item2;
			cbxApiAccess.Checked = user.HasApiAccess;

			// Each nonzero enum value becomes one list item, pre-checked when the user already has
			// that REST access.
			foreach(NamedTObject<RestEndPointMethods> entry in EnumExtensions.GetEnumValueWithDescription<RestEndPointMethods> (true, false))
			{
				// Skips the zero-valued entry (no access).
				if ((ulong)entry.Object > 0)
				{
					apiOptions.Items.Add(entry, user.UserPermissions.HasRestAccess(entry.Object));
				}
			}

			// Called directly because CheckedChanged does not fire when the box stays at its
			// default unchecked state.
			EnableApiOptions (cbxApiAccess.Checked);
        }

		void PutIntoUser()
		{
            // A blank or whitespace-only name switches to the first tab, focuses the field and
            // throws; OnClosing shows the message.
            if (!( (txtUserName.Text.Trim() as string).Trim().Length > 0 ) )
			{
				tabControl.SelectedTab = tabProperties;
				txtUserName.Focus();
				throw new Exception (Tr.Translate ("You must define a user name."));
			}

			// Names are stored trimmed and upper-cased, so " jsmith " becomes "JSMITH".
			user.UserName = txtUserName.Text.Trim().ToUpperInvariant();
	
			if (bNew)
			{
				ms.UserManager.CheckSystemUserName (AlfaReference.Empty, user.UserName);
			} 
			else 
			{
				// An existing user may keep its own name; only a match with a different reference
				// is a clash.
				AlfaSystemUser check = ms.UserManager.ReadSystemUser (user.UserName);
				if (check != null && ! check.Reference.Equals (user.Reference))
				{
					throw new Exception (Tr.Translate ("User with name '") + user.UserName + "' " + Tr.Translate ("already exists."));
				}
			}

			user.FirstName = edtFirstName.Text.Trim();
			user.LastName = edtLastName.Text.Trim();

			// An empty email skips validation and is stored as empty.
			if (!String.IsNullOrEmpty(edtEMail.Text.Trim())) {
				try {
					SecurityUtils.ValidateEMail(edtEMail.Text.Trim());
				} catch (Exception ex) {
					LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
					tabControl.SelectedTab = tabProperties;
                    edtEMail.Focus();
                    throw new Exception(Tr.Translate("Invalid email."));
                }
            }

			user.Email = edtEMail.Text.Trim();

			try {
				// Blank input defaults to 20; non-numeric text such as "abc" makes Parse throw.
				if (apiTokenDuration.Text.Trim() != "") {
					user.ApiTokenDuration = Int32.Parse(apiTokenDuration.Text.Trim());
				} else {
					user.ApiTokenDuration = 20;
				}
			}
			catch(Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
				tabControl.SelectedTab = this.permissionTabPage;
                apiTokenDuration.Focus();
                throw new Exception(Tr.Translate("Invalid API token duration value."));
			}

			// The password is written whether or not API access is checked.
			user.SetPassword("", txtApiPassword.Text);
			user.HasApiAccess = cbxApiAccess.Checked;

			// Permissions are cleared and rebuilt from the checked items only when access is on;
			// otherwise the stored permissions are left unchanged.
			if (user.HasApiAccess) {
				user.UserPermissions.RestUsage.ClearAccess();
				for (int i=0; i < apiOptions.Items.Count; i++) {
					bool bChecked = apiOptions.GetItemChecked (i);
					if (bChecked) {
						NamedTObject<RestEndPointMethods> obj = apiOptions.Items[i] as NamedTObject<RestEndPointMethods>;
						user.UserPermissions.RestUsage.SetAccess (obj.Object, bChecked);
					}
				}
			}
		}

		void OnGenerateApiPassword(object sender, EventArgs e)
		{
			// Uses the user object's fields, which still hold the loaded values because
			// PutIntoUser runs only on closing.
			string token = AlfaTokenGenerator.GetSecretKey ($"{user.UserName}_{user.Email}_{user.FirstName}_{user.LastName}");
			txtApiPassword.Text = token;
		}

		void cbxApiAccess_CheckedChanged(object sender, EventArgs e)
		{
			EnableApiOptions(cbxApiAccess.Checked);
		}

		void EnableApiOptions(bool bEnabled)
		{
			apiTokenDuration.Enabled = bEnabled;
			apiOptions.Enabled = bEnabled;
			txtApiUsername.Enabled = bEnabled;
			txtApiPassword.Enabled = bEnabled;
			btnGenerateApiPassword.Enabled = bEnabled;
		}

        void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Only an OK result validates and saves; setting e.Cancel keeps the form open after a
            // failure.
            if (DialogResult == DialogResult.OK)
            {
                try
                {
                    PutIntoUser();
                    ms.UserManager.SaveSystemUser(user);
                }
                catch(Exception ex)
                {
                    e.Cancel = true;
                    AlfaGui.ShowError(this, ex);
                }
            }
		}

		void OnUserNameChanged(object sender, EventArgs e)
		{
			// Mirrors the raw text, untrimmed and not upper-cased.
			txtApiUsername.Text = txtUserName.Text;
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(m_components != null)
				{
					m_components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
			private void InitializeComponent()
			{
				this.btnOK = new Button();
				this.btnCancel = new Button();
				this.panel1 = new Panel();
				this.tabControl = new TabControl();
				this.tabProperties = new TabPage();
				this.labUserName = new Label();
				this.labEMail = new Label();
				this.labName = new Label();
				this.labFirstName = new Label();
				this.txtUserName = new TextBox();
				this.edtEMail = new TextBox();
				this.edtLastName = new TextBox();
				this.edtFirstName = new TextBox();
				this.permissionTabPage = new TabPage();
				this.btnGenerateApiPassword = new Button();
				this.txtApiPassword = new TextBox();
				this.label2 = new Label();
				this.txtApiUsername = new TextBox();
				this.label1 = new Label();
				this.apiOptions = new CheckedListBox();
				this.apiTokenDuration = new TextBox();
				this.lblTokenDuration = new Label();
				this.label3 = new Label();
				this.cbxApiAccess = new CheckBox();
				this.panel1.SuspendLayout();
				this.tabControl.SuspendLayout();
				this.tabProperties.SuspendLayout();
				this.permissionTabPage.SuspendLayout();
				this.SuspendLayout();
				this.btnOK.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
				this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
				this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnOK.Font = new System.Drawing.Font("Arial", 8.25f);
				this.btnOK.Location = new System.Drawing.Point(285, 10);
				this.btnOK.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.btnOK.Name = "btnOK";
				this.btnOK.Size = new System.Drawing.Size(86, 25);
				this.btnOK.TabIndex = 16;
				this.btnOK.Text = "OK";
				this.btnOK.UseVisualStyleBackColor = true;
				this.btnCancel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
				this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
				this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25f);
				this.btnCancel.Location = new System.Drawing.Point(391, 10);
				this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.btnCancel.Name = "btnCancel";
				this.btnCancel.Size = new System.Drawing.Size(82, 25);
				this.btnCancel.TabIndex = 15;
				this.btnCancel.Text = "Cancel";
				this.btnCancel.UseVisualStyleBackColor = true;
				this.panel1.Controls.Add(this.btnOK);
				this.panel1.Controls.Add(this.btnCancel);
				this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
				this.panel1.Location = new System.Drawing.Point(0, 678);
				this.panel1.Name = "panel1";
				this.panel1.Size = new System.Drawing.Size(493, 50);
				this.panel1.TabIndex = 51;
				this.tabControl.Controls.Add(this.tabProperties);
                this.tabControl.Controls.Add(this.permissionTabPage);
				this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
				this.tabControl.Location = new System.Drawing.Point(0, 0);
				this.tabControl.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.tabControl.Name = "tabControl";
				this.tabControl.SelectedIndex = 0;
				this.tabControl.Size = new System.Drawing.Size(493, 678);
				this.tabControl.TabIndex = 52;
				this.tabProperties.Controls.Add(this.labUserName);
				this.tabProperties.Controls.Add(this.labEMail);
				this.tabProperties.Controls.Add(this.labName);
				this.tabProperties.Controls.Add(this.labFirstName);
				this.tabProperties.Controls.Add(this.txtUserName);
				this.tabProperties.Controls.Add(this.edtEMail);
				this.tabProperties.Controls.Add(this.edtLastName);
				this.tabProperties.Controls.Add(this.edtFirstName);
				this.tabProperties.Location = new System.Drawing.Point(4, 22);
				this.tabProperties.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.tabProperties.Name = "tabProperties";
				this.tabProperties.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
				this.tabProperties.Size = new System.Drawing.Size(485, 652);
				this.tabProperties.TabIndex = 0;
				this.tabProperties.Text = "Basic Data";
				this.labUserName.AutoSize = true;
				this.labUserName.Location = new System.Drawing.Point(11, 152);
				this.labUserName.Name = "labUserName";
				this.labUserName.Size = new System.Drawing.Size(60, 13);
				this.labUserName.TabIndex = 48;
				this.labUserName.Text = "User Name";
				this.labEMail.AutoSize = true;
				this.labEMail.Location = new System.Drawing.Point(14, 80);
				this.labEMail.Name = "labEMail";
				this.labEMail.Size = new System.Drawing.Size(32, 13);
				this.labEMail.TabIndex = 46;
				this.labEMail.Text = "Email";
				this.labName.AutoSize = true;
				this.labName.Location = new System.Drawing.Point(252, 18);
				this.labName.Name = "labName";
				this.labName.Size = new System.Drawing.Size(35, 13);
				this.labName.TabIndex = 44;
				this.labName.Text = "Name";
				this.labFirstName.AutoSize = true;
				this.labFirstName.Location = new System.Drawing.Point(14, 18);
				this.labFirstName.Name = "labFirstName";
				this.labFirstName.Size = new System.Drawing.Size(57, 13);
				this.labFirstName.TabIndex = 43;
				this.labFirstName.Text = "First Name";
				this.txtUserName.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(251)), ((System.Byte)(193)), ((System.Byte)(117)));
				this.txtUserName.Location = new System.Drawing.Point(15, 175);
				this.txtUserName.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.txtUserName.Name = "txtUserName";
				this.txtUserName.Size = new System.Drawing.Size(454, 20);
				this.txtUserName.TabIndex = 8;
				this.txtUserName.TextChanged += new System.EventHandler(OnUserNameChanged);
				this.edtEMail.Location = new System.Drawing.Point(15, 103);
				this.edtEMail.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.edtEMail.Name = "edtEMail";
				this.edtEMail.Size = new System.Drawing.Size(454, 20);
				this.edtEMail.TabIndex = 3;
				this.edtLastName.BackColor = System.Drawing.SystemColors.Window;
				this.edtLastName.Location = new System.Drawing.Point(255, 38);
				this.edtLastName.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.edtLastName.Name = "edtLastName";
				this.edtLastName.Size = new System.Drawing.Size(214, 20);
				this.edtLastName.TabIndex = 1;
				this.edtFirstName.Location = new System.Drawing.Point(15, 38);
				this.edtFirstName.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.edtFirstName.Name = "edtFirstName";
				this.edtFirstName.Size = new System.Drawing.Size(214, 20);
				this.edtFirstName.TabIndex = 0;
				this.permissionTabPage.BackColor = System.Drawing.SystemColors.Control;
				this.permissionTabPage.Controls.Add(this.btnGenerateApiPassword);
				this.permissionTabPage.Controls.Add(this.txtApiPassword);
				this.permissionTabPage.Controls.Add(this.label2);
				this.permissionTabPage.Controls.Add(this.txtApiUsername);
				this.permissionTabPage.Controls.Add(this.label1);
				this.permissionTabPage.Controls.Add(this.apiOptions);
				this.permissionTabPage.Controls.Add(this.apiTokenDuration);
				this.permissionTabPage.Controls.Add(this.lblTokenDuration);
				this.permissionTabPage.Controls.Add(this.label3);
				this.permissionTabPage.Controls.Add(this.cbxApiAccess);
				this.permissionTabPage.Location = new System.Drawing.Point(4, 22);
				this.permissionTabPage.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.permissionTabPage.Name = "permissionTabPage";
				this.permissionTabPage.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
				this.permissionTabPage.Size = new System.Drawing.Size(485, 652);
				this.permissionTabPage.TabIndex = 2;
				this.permissionTabPage.Text = "API Permissions";
				this.btnGenerateApiPassword.Location = new System.Drawing.Point(22, 279);
				this.btnGenerateApiPassword.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.btnGenerateApiPassword.Name = "btnGenerateApiPassword";
				this.btnGenerateApiPassword.Size = new System.Drawing.Size(196, 35);
				this.btnGenerateApiPassword.TabIndex = 4;
				this.btnGenerateApiPassword.Text = "Generate Password";
				this.btnGenerateApiPassword.UseVisualStyleBackColor = true;
				this.btnGenerateApiPassword.Click += new System.EventHandler(OnGenerateApiPassword);
				this.txtApiPassword.Location = new System.Drawing.Point(22, 232);
				this.txtApiPassword.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.txtApiPassword.Name = "txtApiPassword";
				this.txtApiPassword.ReadOnly = true;
				this.txtApiPassword.Size = new System.Drawing.Size(450, 20);
				this.txtApiPassword.TabIndex = 3;
				this.label2.AutoSize = true;
				this.label2.Location = new System.Drawing.Point(17, 207);
				this.label2.Name = "label2";
				this.label2.Size = new System.Drawing.Size(73, 13);
				this.label2.TabIndex = 72;
				this.label2.Text = "API Password";
				this.txtApiUsername.Location = new System.Drawing.Point(22, 172);
				this.txtApiUsername.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.txtApiUsername.Name = "txtApiUsername";
				this.txtApiUsername.ReadOnly = true;
				this.txtApiUsername.Size = new System.Drawing.Size(450, 20);
				this.txtApiUsername.TabIndex = 2;
				this.label1.AutoSize = true;
				this.label1.Location = new System.Drawing.Point(17, 147);
				this.label1.Name = "label1";
				this.label1.Size = new System.Drawing.Size(80, 13);
				this.label1.TabIndex = 70;
				this.label1.Text = "API User Name";
				this.apiOptions.CheckOnClick = true;
				this.apiOptions.FormattingEnabled = true;
				this.apiOptions.Location = new System.Drawing.Point(20, 365);
				this.apiOptions.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.apiOptions.Name = "apiOptions";
				this.apiOptions.Size = new System.Drawing.Size(452, 259);
				this.apiOptions.TabIndex = 5;
				this.apiTokenDuration.Location = new System.Drawing.Point(21, 105);
				this.apiTokenDuration.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.apiTokenDuration.MaxLength = 4;
				this.apiTokenDuration.Name = "apiTokenDuration";
				this.apiTokenDuration.Size = new System.Drawing.Size(236, 20);
				this.apiTokenDuration.TabIndex = 1;
				this.lblTokenDuration.AutoSize = true;
				this.lblTokenDuration.Location = new System.Drawing.Point(16, 80);
				this.lblTokenDuration.Name = "lblTokenDuration";
				this.lblTokenDuration.Size = new System.Drawing.Size(161, 13);
				this.lblTokenDuration.TabIndex = 67;
				this.lblTokenDuration.Text = "API v2 Token Duration (minutes)";
				this.label3.AutoSize = true;
				this.label3.Location = new System.Drawing.Point(18, 339);
				this.label3.Name = "label3";
				this.label3.Size = new System.Drawing.Size(101, 13);
				this.label3.TabIndex = 65;
				this.label3.Text = "API Access Options";
				this.cbxApiAccess.AutoSize = true;
				this.cbxApiAccess.Location = new System.Drawing.Point(21, 31);
				this.cbxApiAccess.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
				this.cbxApiAccess.Name = "cbxApiAccess";
				this.cbxApiAccess.Size = new System.Drawing.Size(118, 17);
				this.cbxApiAccess.TabIndex = 0;
				this.cbxApiAccess.Text = "Has API v2 Access";
				this.cbxApiAccess.UseVisualStyleBackColor = true;
				this.cbxApiAccess.CheckedChanged += new System.EventHandler(cbxApiAccess_CheckedChanged);
				this.ClientSize = new System.Drawing.Size(493, 728);
				this.Controls.Add(this.tabControl);
				this.Controls.Add(this.panel1);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
				this.Name = "AlfaSystemUserDialog";
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
				this.Text = "System User";
				this.FormClosing += OnClosing;
				this.panel1.ResumeLayout(false);
				this.tabControl.ResumeLayout(false);
				this.tabProperties.ResumeLayout(false);
				this.tabProperties.PerformLayout();
				this.permissionTabPage.ResumeLayout(false);
				this.permissionTabPage.PerformLayout();
				this.ResumeLayout(false);
			}
		#endregion

	}
}

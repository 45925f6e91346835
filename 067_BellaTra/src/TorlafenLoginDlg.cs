/*
 * A modal login form: it lists the server aliases read by the alias manager, collects a user name
 * and password, and on OK writes the choice back into the login info given to the constructor. On
 * Load, CompleteBeforeShow fills and selects the alias list, pre-fills the user name and shrinks
 * the form by hiding the development panel. OnLoad then hides rows or disables OK as the options
 * require. Text edits and alias changes re-check the OK button and the forgot-password link. The
 * forgot-password link also closes with OK, and ResetPassword tells that exit apart from a normal
 * OK.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using MibeNor.Model.Configuration;

namespace BellaTra;

public class AlfaLoginDlg : Form
{
	private Button OkBtn;
	private Button CancelBtn;
	/// <summary>
	/// Filled by ReadXml in CompleteBeforeShow; its Aliases order matches the combo box items, so a
	/// selected index maps straight to an alias.
	/// </summary>
	private AlfaMSAliasManager mng = new AlfaMSAliasManager();
	private bool bShowAliasSelector = true;
	private bool bFillUserNameOnShow = true;
	private bool bShowRemoteAliases = true;
	/// <summary>
	/// Set only by the forgot-password link, so after an OK result it separates a reset request
	/// from a normal login.
	/// </summary>
	private bool bResetPassword = false;
	private bool bEnableEmptyUserName;
	private bool bCaseSensitiveUserName;
	private bool bShowForgotPasswordLabel = true;
	private DeveloperMode devMode;
	private Label label1;
	private Label label2;
	private Label label3;
	private ComboBox alias;
	private TextBox username;
	private TextBox password;
	private PictureBox pictureBox1;
	private Label lblForgotPass;
	private AlfaPropertyGrid propGrid;
	/// <summary>
	/// Read for the pre-filled user name and written by OnClosed when the dialog ends with OK.
	/// </summary>
	private AlfaLoginInfo loginInfo;
	/// <summary>
	/// Tracks the selected alias, or null when the selection index falls outside the alias list.
	/// </summary>
	private AlfaMSAlias msAlias;
	private int dlgHeight;
	private Panel panel1;
	private Panel panel2;
	private Panel gridPanel;
	private GroupBox devGroup;
	private System.ComponentModel.Container components;

	public bool ResetPassword => bResetPassword;

	public bool ShowAliasSelector
	{
		get
		{
			return bShowAliasSelector;
		}
		set
		{
			bShowAliasSelector = value;
		}
	}

	public bool ShowForgotPasswordLabel
	{
		get
		{
			return bShowForgotPasswordLabel;
		}
		set
		{
			bShowForgotPasswordLabel = value;
			if (!bShowForgotPasswordLabel)
			{
				lblForgotPass.Visible = false;
			}
		}
	}

	public bool ShowRemoteAlias
	{
		get
		{
			return bShowRemoteAliases;
		}
		set
		{
			bShowRemoteAliases = value;
		}
	}

	public bool EnableEmptyUserName
	{
		get
		{
			return bEnableEmptyUserName;
		}
		set
		{
			bEnableEmptyUserName = value;
		}
	}
	public bool FillUserNameOnShow
	{
		get
		{
			return bFillUserNameOnShow;
		}
		set
		{
			bFillUserNameOnShow = value;
		}
	}
	public bool CaseSensitiveUserName
	{
		get
		{
			return bCaseSensitiveUserName;
		}
		set
		{
			bCaseSensitiveUserName = value;
		}
	}
	public string UserNameControlCaption
	{
		get
		{
			return label2.Text;
		}
		set
		{
			label2.Text = value;
		}
	}

	public AlfaLoginDlg(AlfaLoginInfo anInfo, DeveloperMode aDevMode)
	{
		// Stored before InitializeComponent, and the text is translated only after every control
		// exists.
		devMode = aDevMode;
		InitializeComponent();

		loginInfo = anInfo;
		dlgHeight = Height;		
		FormsTr.TranslateControl(this);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaLoginDlg));
		OkBtn = new System.Windows.Forms.Button();
		CancelBtn = new System.Windows.Forms.Button();
		label1 = new System.Windows.Forms.Label();
		alias = new System.Windows.Forms.ComboBox();
		label2 = new System.Windows.Forms.Label();
		username = new System.Windows.Forms.TextBox();
		label3 = new System.Windows.Forms.Label();
		password = new System.Windows.Forms.TextBox();
		pictureBox1 = new System.Windows.Forms.PictureBox();
		panel1 = new System.Windows.Forms.Panel();
		lblForgotPass = new System.Windows.Forms.Label();
		panel2 = new System.Windows.Forms.Panel();
		gridPanel = new System.Windows.Forms.Panel();
		devGroup = new System.Windows.Forms.GroupBox();
		((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
		panel1.SuspendLayout();
		panel2.SuspendLayout();
		gridPanel.SuspendLayout();
		SuspendLayout();
		// 
		// OkBtn
		// 
		OkBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
		OkBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		OkBtn.Location = new System.Drawing.Point(268, 20);
		OkBtn.Name = "OkBtn";
		OkBtn.Size = new System.Drawing.Size(87, 29);
		OkBtn.TabIndex = 0;
		OkBtn.Text = "OK";
		// 
		// CancelBtn
		// 
		CancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
		CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		CancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		CancelBtn.Location = new System.Drawing.Point(364, 20);
		CancelBtn.Name = "CancelBtn";
		CancelBtn.Size = new System.Drawing.Size(87, 29);
		CancelBtn.TabIndex = 1;
		CancelBtn.Text = "Cancel";
		// 
		// label1
		// 
		label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		label1.Location = new System.Drawing.Point(29, 10);
		label1.Name = "label1";
		label1.Size = new System.Drawing.Size(278, 20);
		label1.TabIndex = 2;
		label1.Text = "Connect to the Server:";
		label1.Click += new System.EventHandler(label1_Click);
		// 
		// alias
		// 
		alias.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		alias.Location = new System.Drawing.Point(29, 39);
		alias.Name = "alias";
		alias.Size = new System.Drawing.Size(413, 23);
		alias.TabIndex = 3;
		alias.SelectedValueChanged += new System.EventHandler(OnAliasSelectionChanged);
		// 
		// label2
		// 
		label2.Location = new System.Drawing.Point(29, 71);
		label2.Name = "label2";
		label2.Size = new System.Drawing.Size(278, 20);
		label2.TabIndex = 4;
		label2.Text = "User Name:";
		// 
		// username
		// 
		username.Location = new System.Drawing.Point(29, 96);
		username.Name = "username";
		username.Size = new System.Drawing.Size(413, 23);
		username.TabIndex = 5;
		username.TextChanged += new System.EventHandler(OnTextChanged);
		// 
		// label3
		// 
		label3.Location = new System.Drawing.Point(29, 129);
		label3.Name = "label3";
		label3.Size = new System.Drawing.Size(278, 20);
		label3.TabIndex = 6;
		label3.Text = "Password:";
		// 
		// password
		// 
		password.Location = new System.Drawing.Point(29, 154);
		password.Name = "password";
		password.Size = new System.Drawing.Size(413, 23);
		password.TabIndex = 7;
		password.UseSystemPasswordChar = true;
		password.TextChanged += new System.EventHandler(OnTextChanged);
		// 
		// pictureBox1
		// 
		pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
		pictureBox1.Image = BellaTra.Properties.Resources.login_dialog;
		pictureBox1.Location = new System.Drawing.Point(0, 10);
		pictureBox1.Name = "pictureBox1";
		pictureBox1.Size = new System.Drawing.Size(472, 118);
		pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
		pictureBox1.TabIndex = 12;
		pictureBox1.TabStop = false;
		// 
		// panel1
		// 
		panel1.Controls.Add(lblForgotPass);
		panel1.Controls.Add(alias);
		panel1.Controls.Add(label1);
		panel1.Controls.Add(label2);
		panel1.Controls.Add(username);
		panel1.Controls.Add(password);
		panel1.Controls.Add(label3);
		panel1.Dock = System.Windows.Forms.DockStyle.Top;
		panel1.Location = new System.Drawing.Point(0, 128);
		panel1.Name = "panel1";
		panel1.Size = new System.Drawing.Size(472, 217);
		panel1.TabIndex = 14;
		// 
		// lblForgotPass
		// 
		lblForgotPass.AutoSize = true;
		lblForgotPass.Cursor = System.Windows.Forms.Cursors.Hand;
		lblForgotPass.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		lblForgotPass.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
		lblForgotPass.ForeColor = System.Drawing.Color.Blue;
		lblForgotPass.Location = new System.Drawing.Point(29, 191);
		lblForgotPass.Name = "lblForgotPass";
		lblForgotPass.Size = new System.Drawing.Size(110, 13);
		lblForgotPass.TabIndex = 8;
		lblForgotPass.Text = "I forgot my password";
		lblForgotPass.Click += new System.EventHandler(lblForgotPass_Click_1);
		// 
		// panel2
		// 
		panel2.Controls.Add(CancelBtn);
		panel2.Controls.Add(OkBtn);
		panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
		panel2.Location = new System.Drawing.Point(0, 477);
		panel2.Name = "panel2";
		panel2.Size = new System.Drawing.Size(472, 69);
		panel2.TabIndex = 15;
		// 
		// gridPanel
		// 
		gridPanel.Controls.Add(devGroup);
		gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
		gridPanel.Location = new System.Drawing.Point(0, 345);
		gridPanel.Name = "gridPanel";
		gridPanel.Size = new System.Drawing.Size(472, 132);
		gridPanel.TabIndex = 16;
		// 
		// devGroup
		// 
		devGroup.BackColor = System.Drawing.Color.Gainsboro;
		devGroup.Dock = System.Windows.Forms.DockStyle.Fill;
		devGroup.Location = new System.Drawing.Point(0, 0);
		devGroup.Name = "devGroup";
		devGroup.Size = new System.Drawing.Size(472, 132);
		devGroup.TabIndex = 17;
		devGroup.TabStop = false;
		devGroup.Text = "Development Info";
		// 
		// TorlafenLoginDlg
		// 
		AcceptButton = OkBtn;
		AutoScaleBaseSize = new System.Drawing.Size(6, 16);
		BackColor = System.Drawing.Color.Gainsboro;
		CancelButton = CancelBtn;
		ClientSize = new System.Drawing.Size(472, 546);
		Controls.Add(gridPanel);
		Controls.Add(panel2);
		Controls.Add(panel1);
		Controls.Add(pictureBox1);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
		Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		Name = "AlfaLoginDlg";
		Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
		StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		Text = "Login";
		Closed += new System.EventHandler(OnClosed);
		Load += new System.EventHandler(OnLoad);
		((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
		panel1.ResumeLayout(false);
		panel1.PerformLayout();
		panel2.ResumeLayout(false);
		gridPanel.ResumeLayout(false);
		ResumeLayout(false);

	}

	private void OnLoad(object sender, EventArgs e)
	{
		CompleteBeforeShow();

		// With the selector hidden, the method returns early, so the no-alias warning below is
		// never shown in that mode.
		if (!bShowAliasSelector)
		{
			label1.Visible = false;
			alias.Visible = false;
			lblForgotPass.Visible = false;
			return;
		}
		else
		{
			// CompleteBeforeShow selected the first alias; with none there is no selection and the
			// warning below follows.
			AlfaMSAlias tmpAlias = alias.SelectedIndex >= 0 ? mng.Aliases[alias.SelectedIndex] : null;
			if (tmpAlias == null || !tmpAlias.ServerOptions.EnableForgotPass)
			{
				this.lblForgotPass.Visible = false;
			}
		}

		// Runs after CompleteBeforeShow, so an empty or unreadable alias file ends here with OK
		// disabled.
		if (mng == null || mng.Aliases == null || mng.Aliases.Count == 0)
		{
			OkBtn.Enabled = false;
			AlfaGui.ShowWarning(Tr.Translate("No alias definition found. Login is not possible."));
		}
	}

	private void OnTextChanged(object sender, EventArgs e)
	{
		// validate
		OkBtn.Enabled = false;
		// OK needs a non-empty user name (unless allowed) and at least one alias; the password is
		// not checked, so an empty one still passes.
		if (!bEnableEmptyUserName && (username.Text == null || username.Text == ""))
		{
			return;
		}
		if (mng == null || mng.Aliases == null || mng.Aliases.Count == 0)
		{
			return;
		}
		OkBtn.Enabled = true;
    }

    protected bool CompleteBeforeShow()
    {
	    try
	    {
		    SetLoginImage();
		    // A failed read or a missing alias list lands in the catch, leaving the combo box
		    // empty.
		    mng.ReadXml();

		    if (mng.Aliases.Count > 0)
		    {
			    for (int i = 0; i < mng.Aliases.Count; i++)
			    {
				    AlfaMSAlias m = (AlfaMSAlias) mng.Aliases[i];
				    // Example: alias "Prod" with caption "Sales" shows as "Prod : Sales"; a blank
				    // caption shows just "Prod".
				    string itemText = !string.IsNullOrWhiteSpace(m.SolutionCaption)
					    ? m.Name + " : " + m.SolutionCaption
					    : m.Name;
				    alias.Items.Add(itemText);
			    }
			    alias.SelectedIndex = 0;
			    this.msAlias = (AlfaMSAlias) mng.Aliases[0];
		    }
	    }
	    catch (Exception ex)
	    {
		    LogHelper.WriteDebug((LogSubjects.Security), ex.Message, ex);
	    }

	    if (bFillUserNameOnShow)
	    {
		    // Outside developer mode the name comes from the caller's login info; otherwise the
		    // command-line user is used, and only if it is non-empty.
		    if (devMode == DeveloperMode.OFF)
		    {
			    username.Text = loginInfo.Username;
		    }
		    else
		    {
			    string tmp = AlfaRunTimeEnv.GetCommandLineUser();
			    if (tmp != "")
			    {
				    username.Text = tmp;
			    }
		    }
	    }

	    username.Focus();
	    ActiveControl = username;

	    if (devMode == DeveloperMode.OFF)
	    {
		    propGrid = new AlfaPropertyGrid(AlfaRunTimeEnv.ModelSource);
		    propGrid.Dock = DockStyle.Fill;
		    devGroup.Controls.Add(this.propGrid);
		    propGrid.SelectedObject = null;
	    }

	    gridPanel.Hide();
	    // Shrinks the form by the hidden panel's height, e.g. 132 pixels at the designer size.
	    this.Size = new System.Drawing.Size(Size.Width, Size.Height - gridPanel.Height);

	    SetDesignInfo();
	    return false;
    }

    public void SetLoginImage()
    {
	    try
	    {
		    // read our logo
		    FileInfo fInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "SolutionLogin.gif");
		    // A missing file keeps the built-in image; any load error is logged and also keeps it.
		    if (!fInfo.Exists)
		    {
			    return;
		    }
		    FileStream fStream = new FileStream(fInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
		    Image bmp = Image.FromStream(fStream);
		    fStream.Dispose();
		    if (pictureBox1.Image != null)
		    {
			    // Disposes the image being replaced before the new one is assigned.
			    pictureBox1.Image.Dispose();
		    }
		    pictureBox1.Image = bmp;
	    }
	    catch (Exception ex)
	    {
		    LogHelper.WriteDebug((LogSubjects.Security), ex.Message, ex);
	    }
	}

	private void OnClosed(object sender, EventArgs e)
	{
		// Cancel or a plain close copies nothing into the login info.
		if (DialogResult != DialogResult.OK)
		{
			return;
		}

		loginInfo.Alias = (AlfaMSAlias) mng.Aliases[alias.SelectedIndex];

		if (!bCaseSensitiveUserName)
		{
			loginInfo.Username = username.Text;
		}
		else
		{
			// Case-sensitive mode hands the typed name to the login info's own setter instead of
			// the Username property.
			loginInfo.SetUsernameCaseSensitive(username.Text);
		}
		loginInfo.Password = password.Text;		
	}

	private void OnAliasSelectionChanged(object sender, EventArgs e)
	{
		int index = this.alias.SelectedIndex;

		if (index >= 0 && index < this.mng.Aliases.Count)
		{
			this.msAlias = (AlfaMSAlias) mng.Aliases[index];
		}
		else
		{
			this.msAlias = null;
		}

		SetDesignInfo();
		SetChangePasswordLabel(index);
	}

	private void SetDesignInfo()
	{
	}

	private void SetChangePasswordLabel(int index)
	{
		if (!this.bShowForgotPasswordLabel)
		{
			this.lblForgotPass.Visible = false;
			return;
		}
		else
		{
			this.lblForgotPass.Visible = true;
		}

		AlfaMSAlias aliasInfo = null;
		try
		{
			// An out-of-range index, such as -1 with nothing selected, is caught here and hides
			// the link.
			aliasInfo = (AlfaMSAlias)this.mng.Aliases[index];
		}
		catch (Exception e)
		{
			LogHelper.WriteDebug((LogSubjects.Security), e.Message, e);
			aliasInfo = null;
		}

		if (aliasInfo == null)
		{
			this.lblForgotPass.Visible = false;
			return;
		}

		// The link stays visible only when all three checks pass: the index resolves to an alias,
		// that alias uses standard authentication, and its server options enable forgot-password.
		if (aliasInfo.AuthConfiguration.AuthenticationMode != AuthenticationModes.Standard)
		{
			this.lblForgotPass.Visible = false;
        }
        AlfaMSAlias alfaMSAlias = (AlfaMSAlias)mng.Aliases[alias.SelectedIndex];
        if (alfaMSAlias == null || !alfaMSAlias.ServerOptions.EnableForgotPass)
        {
            lblForgotPass.Visible = false;
        }
    }

	private void label1_Click(object sender, EventArgs e)
	{

	}

    private void lblForgotPass_Click_1(object sender, EventArgs e)
    {
        bResetPassword = true;
        // Setting DialogResult closes the modal dialog, and OnClosed(e) raises Closed, so the
        // handler copies the alias, user name and password as for OK.
        DialogResult = DialogResult.OK;
        OnClosed(e);
    }
}

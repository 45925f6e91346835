/*
 * Collects a login name and password for one database server alias, stores them on that alias and
 * asks the database manager to connect to it. If the connection succeeds, the dialog closes with
 * OK; if any exception is thrown, the message is shown and the dialog stays open. Cancel closes
 * the dialog through the button's DialogResult. The constructor reads the alias's server name, so
 * the alias must be non-null when the dialog is built.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZendeLin;
using AlfaCore;
using BellaTra;
using QuanoLix;
using MibeNor;

namespace ZalraNo {
    // ---------------------------------------------------------------------
    public class AlfaSrvLoginDialog : System.Windows.Forms.Form {
        private System.Windows.Forms.TextBox edtLoginName;
        private System.Windows.Forms.TextBox edtPassword;
        private System.Windows.Forms.Label labLoginName;
        private System.Windows.Forms.Label labPassword;
        private AlfaButtonControl connectBtn;
        private AlfaButtonControl cancelBtn;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// The caller passes in this alias object, and the dialog writes the entered credentials
        /// onto it.
        /// </summary>
        private AlfaDbServerAlias serverEntry;
        private AlfaDatabase db;
        private AlfaDbManager dbManager;
        private System.Windows.Forms.Label srvNameLbl;
        private System.Windows.Forms.GroupBox loginGrpBox;
        private PictureBox dbImage;

        // ---------------------------------------------------------------------
        public AlfaSrvLoginDialog(AlfaDbServerAlias aServerAlias, AlfaDbManager aDbManager) {
            InitializeComponent();
            serverEntry = aServerAlias;
            this.dbManager = aDbManager;
            srvNameLbl.Text = serverEntry.ServerName;
            // Runs after InitializeComponent so the resource image is already loaded, then
            // replaces it with a transparent copy.
            dbImage.Image=AlfaImageUtils.CreateTransparentBitmap(dbImage.Image);
            // Translates the control texts only after every control exists.
            FormsTr.TranslateControl(this);
        }
        // ---------------------------------------------------------------------
        public AlfaDatabase Database {
            get { return db; }
        }
        // ---------------------------------------------------------------------
        public AlfaDbServerAlias ServerEntry {
            get { return serverEntry; }
            set { serverEntry = value; }
        }
        // ---------------------------------------------------------------------
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaSrvLoginDialog));
            this.srvNameLbl = new System.Windows.Forms.Label();
            this.loginGrpBox = new System.Windows.Forms.GroupBox();
            this.labPassword = new System.Windows.Forms.Label();
            this.edtPassword = new System.Windows.Forms.TextBox();
            this.edtLoginName = new System.Windows.Forms.TextBox();
            this.labLoginName = new System.Windows.Forms.Label();
            this.connectBtn = new BellaTra.AlfaButtonControl();
            this.cancelBtn = new BellaTra.AlfaButtonControl();
            this.dbImage = new System.Windows.Forms.PictureBox();
            this.loginGrpBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dbImage)).BeginInit();
            this.SuspendLayout();
            // 
            // srvNameLbl
            // 
            this.srvNameLbl.Location=new System.Drawing.Point(56, 16);
            this.srvNameLbl.Name="srvNameLbl";
            this.srvNameLbl.Size=new System.Drawing.Size(176, 23);
            this.srvNameLbl.TabIndex=0;
            this.srvNameLbl.Text="<server name>";
            // 
            // loginGrpBox
            // 
            this.loginGrpBox.Controls.Add(this.labPassword);
            this.loginGrpBox.Controls.Add(this.edtPassword);
            this.loginGrpBox.Controls.Add(this.edtLoginName);
            this.loginGrpBox.Controls.Add(this.labLoginName);
            this.loginGrpBox.Location=new System.Drawing.Point(16, 48);
            this.loginGrpBox.Name="loginGrpBox";
            this.loginGrpBox.Size=new System.Drawing.Size(288, 96);
            this.loginGrpBox.TabIndex=1;
            this.loginGrpBox.TabStop=false;
            this.loginGrpBox.Text="Login";
            // 
            // labPassword
            // 
            this.labPassword.Location=new System.Drawing.Point(8, 56);
            this.labPassword.Name="labPassword";
            this.labPassword.Size=new System.Drawing.Size(100, 23);
            this.labPassword.TabIndex=3;
            this.labPassword.Text="Password:";
            // 
            // edtPassword
            // 
            this.edtPassword.AcceptsReturn=true;
            this.edtPassword.AcceptsTab=true;
            this.edtPassword.Location=new System.Drawing.Point(112, 56);
            this.edtPassword.Name="edtPassword";
            this.edtPassword.PasswordChar='*';
            this.edtPassword.Size=new System.Drawing.Size(160, 20);
            this.edtPassword.TabIndex=1;
            // 
            // edtLoginName
            // 
            this.edtLoginName.AcceptsReturn=true;
            this.edtLoginName.AcceptsTab=true;
            this.edtLoginName.Location=new System.Drawing.Point(112, 24);
            this.edtLoginName.Name="edtLoginName";
            this.edtLoginName.Size=new System.Drawing.Size(160, 20);
            this.edtLoginName.TabIndex=0;
            // 
            // labLoginName
            // 
            this.labLoginName.Location=new System.Drawing.Point(8, 24);
            this.labLoginName.Name="labLoginName";
            this.labLoginName.Size=new System.Drawing.Size(100, 23);
            this.labLoginName.TabIndex=2;
            this.labLoginName.Text="Login Name :";
            // 
            // connectBtn
            // 
            this.connectBtn.Active=false;
            this.connectBtn.BackColor=System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.connectBtn.Cursor=System.Windows.Forms.Cursors.Hand;
            this.connectBtn.DrawPictureFrame=true;
            this.connectBtn.DropDownList=null;
            this.connectBtn.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
            this.connectBtn.Font=new System.Drawing.Font("Arial", 8.25F);
            this.connectBtn.Location=new System.Drawing.Point(144, 168);
            this.connectBtn.Name="connectBtn";
            this.connectBtn.Picture=null;
            this.connectBtn.PopupAlignment=System.Windows.Forms.DockStyle.Right;
            this.connectBtn.PushButton=false;
            this.connectBtn.Size=new System.Drawing.Size(75, 23);
            this.connectBtn.StringAlignment=System.Drawing.StringAlignment.Center;
            this.connectBtn.TabIndex=2;
            this.connectBtn.Text="OK";
            this.connectBtn.Type=BellaTra.AlfaButtonControlType.Simple;
            this.connectBtn.UserData=null;
            this.connectBtn.UseVisualStyleBackColor=false;
            this.connectBtn.Click+=new System.EventHandler(this.OnConnectBtnClick);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Active=false;
            this.cancelBtn.BackColor=System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.cancelBtn.Cursor=System.Windows.Forms.Cursors.Hand;
            this.cancelBtn.DialogResult=System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.DrawPictureFrame=true;
            this.cancelBtn.DropDownList=null;
            this.cancelBtn.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
            this.cancelBtn.Font=new System.Drawing.Font("Arial", 8.25F);
            this.cancelBtn.Location=new System.Drawing.Point(232, 168);
            this.cancelBtn.Name="cancelBtn";
            this.cancelBtn.Picture=null;
            this.cancelBtn.PopupAlignment=System.Windows.Forms.DockStyle.Right;
            this.cancelBtn.PushButton=false;
            this.cancelBtn.Size=new System.Drawing.Size(75, 23);
            this.cancelBtn.StringAlignment=System.Drawing.StringAlignment.Center;
            this.cancelBtn.TabIndex=3;
            this.cancelBtn.Text="Cancel";
            this.cancelBtn.Type=BellaTra.AlfaButtonControlType.Simple;
            this.cancelBtn.UserData=null;
            this.cancelBtn.UseVisualStyleBackColor=false;
            // 
            // dbImage
            // 
            this.dbImage.Image=((System.Drawing.Image)(resources.GetObject("dbImage.Image")));
            this.dbImage.Location=new System.Drawing.Point(24, 16);
            this.dbImage.Name="dbImage";
            this.dbImage.Size=new System.Drawing.Size(16, 16);
            this.dbImage.TabIndex=5;
            this.dbImage.TabStop=false;
            // 
            // TorlafenSrvLoginDialog
            // 
            this.AcceptButton=this.connectBtn;
            this.AutoScaleBaseSize=new System.Drawing.Size(5, 13);
            this.BackColor=System.Drawing.ColorTranslator.FromHtml("#E7ECEE");
            this.ClientSize=new System.Drawing.Size(322, 208);
            this.Controls.Add(this.dbImage);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.connectBtn);
            this.Controls.Add(this.loginGrpBox);
            this.Controls.Add(this.srvNameLbl);
            this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon=((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name="AlfaSrvLoginDialog";
            this.StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text="Login to Database Server";
            this.Enter+=new System.EventHandler(this.OnConnectBtnClick);
            this.loginGrpBox.ResumeLayout(false);
            this.loginGrpBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dbImage)).EndInit();
            this.ResumeLayout(false);

        }
        private void OnConnectBtnClick(object sender, EventArgs e) {
            try {
				this.Cursor=Cursors.WaitCursor;
                // The credentials are written before connecting, so they stay on the alias even
                // when ConnectServer throws.
                serverEntry.UserName = edtLoginName.Text;
                serverEntry.UserPassword = edtPassword.Text;
                dbManager.ConnectServer(serverEntry);
				this.Cursor=Cursors.Default;
				// Setting DialogResult closes a modal form, and this line is reached only when
				// ConnectServer returns without throwing.
				DialogResult=DialogResult.OK;
            } catch (Exception ex) {
                AlfaGui.ShowError(ex.Message);
            } finally {
				// Restores the cursor on the exception path as well.
				this.Cursor=Cursors.Default;
			}
        }
    }
}

using System.Windows.Forms;
namespace BellaTra
#pragma warning disable CS1591

{
    partial class GenerateUserHashForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            cmbUser = new ComboBox();
            btnOK = new Button();
            btnGenerateToken = new Button();
            edtToken = new TextBox();
            label2 = new Label();
            label3 = new Label();
            btnCopyClipboard = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(69, 24);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(288, 16);
            label1.TabIndex = 3;
            label1.Text = "Select User";
            // 
            // cmbUser
            // 
            cmbUser.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbUser.Location = new System.Drawing.Point(69, 48);
            cmbUser.Name = "cmbUser";
            cmbUser.Size = new System.Drawing.Size(288, 21);
            cmbUser.TabIndex = 2;
            cmbUser.SelectedIndexChanged += OnUserChange;
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(364, 153);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 7;
            btnOK.Text = "OK";
            btnOK.Click += GenerateUserHashForm_FormClosing;
            // 
            // btnGenerateToken
            // 
            btnGenerateToken.Location = new System.Drawing.Point(151, 75);
            btnGenerateToken.Name = "btnGenerateToken";
            btnGenerateToken.Size = new System.Drawing.Size(133, 23);
            btnGenerateToken.TabIndex = 8;
            btnGenerateToken.Text = "Generate Token";
            btnGenerateToken.Click += OnGenerate;
            // 
            // edtToken
            // 
            edtToken.Location = new System.Drawing.Point(69, 117);
            edtToken.Name = "edtToken";
            edtToken.ReadOnly = true;
            edtToken.ShortcutsEnabled = false;
            edtToken.Size = new System.Drawing.Size(288, 20);
            edtToken.TabIndex = 9;
            edtToken.TextAlign = HorizontalAlignment.Center;
            edtToken.WordWrap = false;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(172, 101);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(91, 13);
            label2.TabIndex = 10;
            label2.Text = "Generated Token";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Enabled = false;
            label3.Location = new System.Drawing.Point(172, 343);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(85, 13);
            label3.TabIndex = 12;
            label3.Text = "Generated Code";
            label3.Visible = false;
            // 
            // btnCopyClipboard
            // 
            btnCopyClipboard.Location = new System.Drawing.Point(363, 106);
            btnCopyClipboard.Name = "btnCopyClipboard";
            btnCopyClipboard.Size = new System.Drawing.Size(75, 41);
            btnCopyClipboard.TabIndex = 14;
            btnCopyClipboard.Text = "Copy to Clipboard";
            btnCopyClipboard.UseVisualStyleBackColor = true;
            btnCopyClipboard.Click += OnCopyToClipboard;
            // 
            // GenerateUserHashForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnOK;
            ClientSize = new System.Drawing.Size(451, 189);
            Controls.Add(btnCopyClipboard);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(edtToken);
            Controls.Add(btnGenerateToken);
            Controls.Add(btnOK);
            Controls.Add(label1);
            Controls.Add(cmbUser);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "GenerateUserHashForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Generate User REST API V1 Token";
            TopMost = true;
            Load += OnLoad;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbUser;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnGenerateToken;
        private System.Windows.Forms.TextBox edtToken;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnCopyClipboard;
    }
}
#pragma warning restore CS1591

using System.Windows.Forms;
namespace BellaTra
#pragma warning disable CS1591

{
    partial class HelpLInksRemoveDlg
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
            btnNo = new Button();
            btnYes = new Button();
            cbxBFun = new CheckBox();
            cbxExplorers = new CheckBox();
            cbxObjectViews = new CheckBox();
            cbxViews = new CheckBox();
            SuspendLayout();
            // 
            // btnNo
            // 
            btnNo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnNo.DialogResult = DialogResult.No;
            btnNo.Location = new System.Drawing.Point(388, 181);
            btnNo.Name = "btnNo";
            btnNo.Size = new System.Drawing.Size(75, 23);
            btnNo.TabIndex = 9;
            btnNo.Text = "No";
            // 
            // btnYes
            // 
            btnYes.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnYes.DialogResult = DialogResult.Yes;
            btnYes.Location = new System.Drawing.Point(307, 181);
            btnYes.Name = "btnYes";
            btnYes.Size = new System.Drawing.Size(75, 23);
            btnYes.TabIndex = 8;
            btnYes.Text = "Yes";
            // 
            // cbxBFun
            // 
            cbxBFun.AutoSize = true;
            cbxBFun.Location = new System.Drawing.Point(50, 31);
            cbxBFun.Name = "cbxBFun";
            cbxBFun.Size = new System.Drawing.Size(117, 17);
            cbxBFun.TabIndex = 10;
            cbxBFun.Text = "Business Functions";
            cbxBFun.UseVisualStyleBackColor = true;
            // 
            // cbxExplorers
            // 
            cbxExplorers.AutoSize = true;
            cbxExplorers.Location = new System.Drawing.Point(50, 54);
            cbxExplorers.Name = "cbxExplorers";
            cbxExplorers.Size = new System.Drawing.Size(69, 17);
            cbxExplorers.TabIndex = 11;
            cbxExplorers.Text = "Explorers";
            cbxExplorers.UseVisualStyleBackColor = true;
            // 
            // cbxObjectViews
            // 
            cbxObjectViews.AutoSize = true;
            cbxObjectViews.Location = new System.Drawing.Point(50, 77);
            cbxObjectViews.Name = "cbxObjectViews";
            cbxObjectViews.Size = new System.Drawing.Size(88, 17);
            cbxObjectViews.TabIndex = 12;
            cbxObjectViews.Text = "Object Views";
            cbxObjectViews.UseVisualStyleBackColor = true;
            // 
            // cbxViews
            // 
            cbxViews.AutoSize = true;
            cbxViews.Location = new System.Drawing.Point(50, 100);
            cbxViews.Name = "cbxViews";
            cbxViews.Size = new System.Drawing.Size(82, 17);
            cbxViews.TabIndex = 13;
            cbxViews.Text = "Page Views";
            cbxViews.UseVisualStyleBackColor = true;
            // 
            // HelpLInksRemoveDlg
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(473, 216);
            Controls.Add(cbxViews);
            Controls.Add(cbxObjectViews);
            Controls.Add(cbxExplorers);
            Controls.Add(cbxBFun);
            Controls.Add(btnNo);
            Controls.Add(btnYes);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "HelpLInksRemoveDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Remove Help Links from...";
            FormClosing += OnClosing;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.CheckBox cbxBFun;
        private System.Windows.Forms.CheckBox cbxExplorers;
        private System.Windows.Forms.CheckBox cbxObjectViews;
        private System.Windows.Forms.CheckBox cbxViews;
    }
}
#pragma warning restore CS1591

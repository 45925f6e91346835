namespace EvlaVex.RedisService
{
    partial class RedisServiceDlg
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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

        private System.Windows.Forms.Button btnRedisExec;
        private System.Windows.Forms.RadioButton rbtnWrite;
        private System.Windows.Forms.RadioButton rbtnRead;
        private System.Windows.Forms.ComboBox cmbxMetaModel;
        private System.Windows.Forms.Label lblComboxBox;
        private System.Windows.Forms.RadioButton rbtnRemove;

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRedisExec = new System.Windows.Forms.Button();
            this.rbtnWrite = new System.Windows.Forms.RadioButton();
            this.rbtnRead = new System.Windows.Forms.RadioButton();
            this.cmbxMetaModel = new System.Windows.Forms.ComboBox();
            this.lblComboxBox = new System.Windows.Forms.Label();
            this.rbtnRemove = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // btnRedisExec
            // 
            this.btnRedisExec.Location = new System.Drawing.Point(479, 111);
            this.btnRedisExec.Name = "btnRedisExec";
            this.btnRedisExec.Size = new System.Drawing.Size(115, 31);
            this.btnRedisExec.TabIndex = 1;
            this.btnRedisExec.Text = "Execute";
            this.btnRedisExec.UseVisualStyleBackColor = true;
            this.btnRedisExec.Click += new System.EventHandler(this.OnExecute);
            // 
            // rbtnWrite
            // 
            this.rbtnWrite.AutoSize = true;
            this.rbtnWrite.Location = new System.Drawing.Point(12, 123);
            this.rbtnWrite.Name = "rbtnWrite";
            this.rbtnWrite.Size = new System.Drawing.Size(120, 19);
            this.rbtnWrite.TabIndex = 3;
            this.rbtnWrite.TabStop = true;
            this.rbtnWrite.Text = "Write Meta Model";
            this.rbtnWrite.UseVisualStyleBackColor = true;
            this.rbtnWrite.CheckedChanged += new System.EventHandler(this.CheckedRbtnWrite);
            // 
            // rbtnRead
            // 
            this.rbtnRead.AutoSize = true;
            this.rbtnRead.Location = new System.Drawing.Point(138, 123);
            this.rbtnRead.Name = "rbtnRead";
            this.rbtnRead.Size = new System.Drawing.Size(118, 19);
            this.rbtnRead.TabIndex = 4;
            this.rbtnRead.TabStop = true;
            this.rbtnRead.Text = "Read Meta Model";
            this.rbtnRead.UseVisualStyleBackColor = true;
            this.rbtnRead.CheckedChanged += new System.EventHandler(this.CheckedRbtnRead);
            // 
            // cmbxMetaModel
            // 
            this.cmbxMetaModel.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.cmbxMetaModel.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cmbxMetaModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbxMetaModel.FormattingEnabled = true;
            this.cmbxMetaModel.Location = new System.Drawing.Point(12, 45);
            this.cmbxMetaModel.Name = "cmbxMetaModel";
            this.cmbxMetaModel.Size = new System.Drawing.Size(401, 23);
            this.cmbxMetaModel.Sorted = true;
            this.cmbxMetaModel.TabIndex = 21;
            this.cmbxMetaModel.SelectedIndexChanged += new System.EventHandler(this.sldCmbxMetaModel);
            // 
            // lblComboxBox
            // 
            this.lblComboxBox.AutoSize = true;
            this.lblComboxBox.Location = new System.Drawing.Point(12, 27);
            this.lblComboxBox.Name = "lblComboxBox";
            this.lblComboxBox.Size = new System.Drawing.Size(105, 15);
            this.lblComboxBox.TabIndex = 22;
            this.lblComboxBox.Text = "Select Meta Model";
            // 
            // rbtnRemove
            // 
            this.rbtnRemove.AutoSize = true;
            this.rbtnRemove.Location = new System.Drawing.Point(262, 123);
            this.rbtnRemove.Name = "rbtnRemove";
            this.rbtnRemove.Size = new System.Drawing.Size(135, 19);
            this.rbtnRemove.TabIndex = 23;
            this.rbtnRemove.TabStop = true;
            this.rbtnRemove.Text = "Remove Meta Model";
            this.rbtnRemove.UseVisualStyleBackColor = true;
            this.rbtnRemove.CheckedChanged += new System.EventHandler(this.CheckedRbtnRemove);
            // 
            // RedisServiceDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(606, 151);
            this.Controls.Add(this.rbtnRemove);
            this.Controls.Add(this.lblComboxBox);
            this.Controls.Add(this.cmbxMetaModel);
            this.Controls.Add(this.rbtnRead);
            this.Controls.Add(this.rbtnWrite);
            this.Controls.Add(this.btnRedisExec);
            this.Name = "RedisServiceDlg";
            this.Text = "RedisServiceDlg";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

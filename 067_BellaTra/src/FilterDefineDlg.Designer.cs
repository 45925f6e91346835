namespace BellaTra
{
    partial class FilterDefineDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterDefineDlg));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.labOperation = new System.Windows.Forms.Label();
            this.cmbOperation = new System.Windows.Forms.ComboBox();
            this.labColumn = new System.Windows.Forms.Label();
            this.edtColumn = new System.Windows.Forms.TextBox();
            this.labArgument = new System.Windows.Forms.Label();
            this.edtValue = new System.Windows.Forms.TextBox();
            this.labOperationComments = new System.Windows.Forms.Label();
            this.labArgComment = new System.Windows.Forms.Label();
            this.colorPanel = new System.Windows.Forms.Panel();
            this.labTest = new System.Windows.Forms.Label();
            this.labBgText = new System.Windows.Forms.Label();
            this.labFgText = new System.Windows.Forms.Label();
            this.bgColorPanel = new System.Windows.Forms.Panel();
            this.labBgColor = new System.Windows.Forms.Label();
            this.fgColorPanel = new System.Windows.Forms.Panel();
            this.labFgColor = new System.Windows.Forms.Label();
            this.picturePanel = new System.Windows.Forms.Panel();
            this.cmbRenderStyle = new System.Windows.Forms.ComboBox();
            this.cmbAlignment = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.cmbIconType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbIcons = new AlfaIconSelector();
            this.labIcon = new System.Windows.Forms.Label();
            this.fontStylePanel = new System.Windows.Forms.Panel();
            this.chkUnderline = new System.Windows.Forms.CheckBox();
            this.chkItalic = new System.Windows.Forms.CheckBox();
            this.chkBold = new System.Windows.Forms.CheckBox();
            this.edtLegendItemText = new System.Windows.Forms.TextBox();
            this.labLegendItemText = new System.Windows.Forms.Label();
            this.labelIconAltText = new System.Windows.Forms.Label();
            this.edtIconAltText = new System.Windows.Forms.TextBox();
            this.colorPanel.SuspendLayout();
            this.picturePanel.SuspendLayout();
            this.fontStylePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new System.Drawing.Point(458, 540);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Location = new System.Drawing.Point(373, 540);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            // 
            // labOperation
            // 
            this.labOperation.AutoSize = true;
            this.labOperation.Location = new System.Drawing.Point(21, 9);
            this.labOperation.Name = "labOperation";
            this.labOperation.Size = new System.Drawing.Size(53, 13);
            this.labOperation.TabIndex = 0;
            this.labOperation.Text = "Operation";
            // 
            // cmbOperation
            // 
            this.cmbOperation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbOperation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOperation.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbOperation.FormattingEnabled = true;
            this.cmbOperation.Location = new System.Drawing.Point(24, 25);
            this.cmbOperation.Name = "cmbOperation";
            this.cmbOperation.Size = new System.Drawing.Size(502, 21);
            this.cmbOperation.TabIndex = 1;
            this.cmbOperation.SelectedIndexChanged += new System.EventHandler(this.OnOperationChanged);
            // 
            // labColumn
            // 
            this.labColumn.AutoSize = true;
            this.labColumn.Location = new System.Drawing.Point(21, 206);
            this.labColumn.Name = "labColumn";
            this.labColumn.Size = new System.Drawing.Size(71, 13);
            this.labColumn.TabIndex = 4;
            this.labColumn.Text = "Column name";
            // 
            // edtColumn
            // 
            this.edtColumn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.edtColumn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtColumn.Location = new System.Drawing.Point(21, 220);
            this.edtColumn.Name = "edtColumn";
            this.edtColumn.Size = new System.Drawing.Size(505, 20);
            this.edtColumn.TabIndex = 2;
            // 
            // labArgument
            // 
            this.labArgument.AutoSize = true;
            this.labArgument.Location = new System.Drawing.Point(21, 249);
            this.labArgument.Name = "labArgument";
            this.labArgument.Size = new System.Drawing.Size(52, 13);
            this.labArgument.TabIndex = 6;
            this.labArgument.Text = "Argument";
            // 
            // edtValue
            // 
            this.edtValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.edtValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtValue.Location = new System.Drawing.Point(21, 265);
            this.edtValue.Name = "edtValue";
            this.edtValue.Size = new System.Drawing.Size(505, 20);
            this.edtValue.TabIndex = 3;
            // 
            // labOperationComments
            // 
            this.labOperationComments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labOperationComments.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.labOperationComments.Location = new System.Drawing.Point(21, 49);
            this.labOperationComments.Name = "labOperationComments";
            this.labOperationComments.Size = new System.Drawing.Size(502, 53);
            this.labOperationComments.TabIndex = 3;
            this.labOperationComments.Text = "Comments for Operation";
            // 
            // labArgComment
            // 
            this.labArgComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labArgComment.Location = new System.Drawing.Point(21, 288);
            this.labArgComment.Name = "labArgComment";
            this.labArgComment.Size = new System.Drawing.Size(502, 61);
            this.labArgComment.TabIndex = 8;
            this.labArgComment.Text = "arg comment";
            // 
            // colorPanel
            // 
            this.colorPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.colorPanel.Controls.Add(this.labTest);
            this.colorPanel.Controls.Add(this.labBgText);
            this.colorPanel.Controls.Add(this.labFgText);
            this.colorPanel.Controls.Add(this.bgColorPanel);
            this.colorPanel.Controls.Add(this.labBgColor);
            this.colorPanel.Controls.Add(this.fgColorPanel);
            this.colorPanel.Controls.Add(this.labFgColor);
            this.colorPanel.Location = new System.Drawing.Point(12, 432);
            this.colorPanel.Name = "colorPanel";
            this.colorPanel.Size = new System.Drawing.Size(299, 133);
            this.colorPanel.TabIndex = 18;
            // 
            // labTest
            // 
            this.labTest.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labTest.Location = new System.Drawing.Point(170, 52);
            this.labTest.Name = "labTest";
            this.labTest.Size = new System.Drawing.Size(100, 23);
            this.labTest.TabIndex = 22;
            this.labTest.Text = "Formatted Cell";
            this.labTest.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labBgText
            // 
            this.labBgText.AutoSize = true;
            this.labBgText.Location = new System.Drawing.Point(49, 83);
            this.labBgText.Name = "labBgText";
            this.labBgText.Size = new System.Drawing.Size(31, 13);
            this.labBgText.TabIndex = 7;
            this.labBgText.Text = "Color";
            // 
            // labFgText
            // 
            this.labFgText.AutoSize = true;
            this.labFgText.Location = new System.Drawing.Point(49, 41);
            this.labFgText.Name = "labFgText";
            this.labFgText.Size = new System.Drawing.Size(31, 13);
            this.labFgText.TabIndex = 6;
            this.labFgText.Text = "Color";
            // 
            // bgColorPanel
            // 
            this.bgColorPanel.BackColor = System.Drawing.Color.Red;
            this.bgColorPanel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.bgColorPanel.Location = new System.Drawing.Point(15, 83);
            this.bgColorPanel.Name = "bgColorPanel";
            this.bgColorPanel.Size = new System.Drawing.Size(17, 18);
            this.bgColorPanel.TabIndex = 20;
            this.bgColorPanel.Click += new System.EventHandler(this.OnSelectBgColor);
            // 
            // labBgColor
            // 
            this.labBgColor.AutoSize = true;
            this.labBgColor.Location = new System.Drawing.Point(12, 62);
            this.labBgColor.Name = "labBgColor";
            this.labBgColor.Size = new System.Drawing.Size(92, 13);
            this.labBgColor.TabIndex = 19;
            this.labBgColor.Text = "Background Color";
            // 
            // fgColorPanel
            // 
            this.fgColorPanel.BackColor = System.Drawing.Color.Red;
            this.fgColorPanel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.fgColorPanel.Location = new System.Drawing.Point(15, 41);
            this.fgColorPanel.Name = "fgColorPanel";
            this.fgColorPanel.Size = new System.Drawing.Size(17, 18);
            this.fgColorPanel.TabIndex = 17;
            this.fgColorPanel.Click += new System.EventHandler(this.OnSelectFgColor);
            // 
            // labFgColor
            // 
            this.labFgColor.AutoSize = true;
            this.labFgColor.Location = new System.Drawing.Point(9, 12);
            this.labFgColor.Name = "labFgColor";
            this.labFgColor.Size = new System.Drawing.Size(55, 13);
            this.labFgColor.TabIndex = 16;
            this.labFgColor.Text = "Text Color";
            // 
            // picturePanel
            // 
            this.picturePanel.Controls.Add(this.cmbRenderStyle);
            this.picturePanel.Controls.Add(this.cmbAlignment);
            this.picturePanel.Controls.Add(this.label2);
            this.picturePanel.Controls.Add(this.label21);
            this.picturePanel.Controls.Add(this.cmbIconType);
            this.picturePanel.Controls.Add(this.label1);
            this.picturePanel.Controls.Add(this.cmbIcons);
            this.picturePanel.Controls.Add(this.labIcon);
            this.picturePanel.Location = new System.Drawing.Point(12, 364);
            this.picturePanel.Name = "picturePanel";
            this.picturePanel.Size = new System.Drawing.Size(526, 150);
            this.picturePanel.TabIndex = 19;
            // 
            // cmbRenderStyle
            // 
            this.cmbRenderStyle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbRenderStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRenderStyle.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbRenderStyle.FormattingEnabled = true;
            this.cmbRenderStyle.Location = new System.Drawing.Point(96, 60);
            this.cmbRenderStyle.Name = "cmbRenderStyle";
            this.cmbRenderStyle.Size = new System.Drawing.Size(418, 21);
            this.cmbRenderStyle.TabIndex = 23;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Render Style:";
            // 
            // cmbAlignment
            // 
            this.cmbAlignment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAlignment.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbAlignment.FormattingEnabled = true;
            this.cmbAlignment.Location = new System.Drawing.Point(96, 85);
            this.cmbAlignment.Name = "cmbAlignment";
            this.cmbAlignment.Size = new System.Drawing.Size(418, 21);
            this.cmbAlignment.TabIndex = 25;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(9, 88);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(71, 13);
            this.label21.TabIndex = 24;
            this.label21.Text = "Alignment:";
            // 
            // cmbIconType
            // 
            this.cmbIconType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbIconType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIconType.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbIconType.FormattingEnabled = true;
            this.cmbIconType.Location = new System.Drawing.Point(96, 10);
            this.cmbIconType.Name = "cmbIconType";
            this.cmbIconType.Size = new System.Drawing.Size(418, 21);
            this.cmbIconType.TabIndex = 6;
            this.cmbIconType.SelectedIndexChanged += new System.EventHandler(this.OnIconTypeChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(58, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Icon Type:";
            // 
            // cmbIcons
            // 
            this.cmbIcons.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbIcons.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIcons.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmbIcons.FormattingEnabled = true;
            this.cmbIcons.IconType = QuanoLix.AlfaIconType.HelpContentImage;
            this.cmbIcons.ItemHeight = 16;
            this.cmbIcons.Location = new System.Drawing.Point(96, 35);
            this.cmbIcons.Name = "cmbIcons";
            this.cmbIcons.Size = new System.Drawing.Size(418, 22);
            this.cmbIcons.TabIndex = 5;
            // 
            // labIcon
            // 
            this.labIcon.AutoSize = true;
            this.labIcon.Location = new System.Drawing.Point(9, 38);
            this.labIcon.Name = "labIcon";
            this.labIcon.Size = new System.Drawing.Size(31, 13);
            this.labIcon.TabIndex = 0;
            this.labIcon.Text = "Icon:";
            // 
            // fontStylePanel
            // 
            this.fontStylePanel.Controls.Add(this.chkUnderline);
            this.fontStylePanel.Controls.Add(this.chkItalic);
            this.fontStylePanel.Controls.Add(this.chkBold);
            this.fontStylePanel.Location = new System.Drawing.Point(24, 359);
            this.fontStylePanel.Name = "fontStylePanel";
            this.fontStylePanel.Size = new System.Drawing.Size(172, 119);
            this.fontStylePanel.TabIndex = 22;
            // 
            // chkUnderline
            // 
            this.chkUnderline.AutoSize = true;
            this.chkUnderline.Location = new System.Drawing.Point(19, 100);
            this.chkUnderline.Name = "chkUnderline";
            this.chkUnderline.Size = new System.Drawing.Size(71, 17);
            this.chkUnderline.TabIndex = 2;
            this.chkUnderline.Text = "Underline";
            this.chkUnderline.UseVisualStyleBackColor = true;
            // 
            // chkItalic
            // 
            this.chkItalic.AutoSize = true;
            this.chkItalic.Location = new System.Drawing.Point(19, 56);
            this.chkItalic.Name = "chkItalic";
            this.chkItalic.Size = new System.Drawing.Size(48, 17);
            this.chkItalic.TabIndex = 1;
            this.chkItalic.Text = "Italic";
            this.chkItalic.UseVisualStyleBackColor = true;
            // 
            // chkBold
            // 
            this.chkBold.AutoSize = true;
            this.chkBold.Location = new System.Drawing.Point(19, 12);
            this.chkBold.Name = "chkBold";
            this.chkBold.Size = new System.Drawing.Size(47, 17);
            this.chkBold.TabIndex = 0;
            this.chkBold.Text = "Bold";
            this.chkBold.UseVisualStyleBackColor = true;
            // 
            // edtLegendItemText
            // 
            this.edtLegendItemText.Location = new System.Drawing.Point(21, 123);
            this.edtLegendItemText.Name = "edtLegendItemText";
            this.edtLegendItemText.Size = new System.Drawing.Size(501, 20);
            this.edtLegendItemText.TabIndex = 20;
            // 
            // labLegendItemText
            // 
            this.labLegendItemText.AutoSize = true;
            this.labLegendItemText.Location = new System.Drawing.Point(21, 107);
            this.labLegendItemText.Name = "labLegendItemText";
            this.labLegendItemText.Size = new System.Drawing.Size(90, 13);
            this.labLegendItemText.TabIndex = 21;
            this.labLegendItemText.Text = "Legend Item Text";
            // 
            // labelIconAltText
            // 
            this.labelIconAltText.AutoSize = true;
            this.labelIconAltText.Location = new System.Drawing.Point(21, 156);
            this.labelIconAltText.Name = "labelIconAltText";
            this.labelIconAltText.Size = new System.Drawing.Size(67, 13);
            this.labelIconAltText.TabIndex = 23;
            this.labelIconAltText.Text = "Icon Alt Text";
            // 
            // edtIconAltText
            // 
            this.edtIconAltText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.edtIconAltText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtIconAltText.Location = new System.Drawing.Point(21, 172);
            this.edtIconAltText.Name = "edtIconAltText";
            this.edtIconAltText.Size = new System.Drawing.Size(505, 20);
            this.edtIconAltText.TabIndex = 24;
            // 
            // FilterDefineDlg
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 577);
            this.Controls.Add(this.edtIconAltText);
            this.Controls.Add(this.labelIconAltText);
            this.Controls.Add(this.fontStylePanel);
            this.Controls.Add(this.labLegendItemText);
            this.Controls.Add(this.edtLegendItemText);
            this.Controls.Add(this.picturePanel);
            this.Controls.Add(this.colorPanel);
            this.Controls.Add(this.labArgComment);
            this.Controls.Add(this.labOperationComments);
            this.Controls.Add(this.edtValue);
            this.Controls.Add(this.labArgument);
            this.Controls.Add(this.edtColumn);
            this.Controls.Add(this.labColumn);
            this.Controls.Add(this.cmbOperation);
            this.Controls.Add(this.labOperation);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(500, 460);
            this.Name = "FilterDefineDlg";
            this.Text = "Filter Definition";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.colorPanel.ResumeLayout(false);
            this.colorPanel.PerformLayout();
            this.picturePanel.ResumeLayout(false);
            this.picturePanel.PerformLayout();
            this.fontStylePanel.ResumeLayout(false);
            this.fontStylePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label labOperation;
        private System.Windows.Forms.ComboBox cmbOperation;
        private System.Windows.Forms.Label labColumn;
        private System.Windows.Forms.TextBox edtColumn;
        private System.Windows.Forms.Label labArgument;
        private System.Windows.Forms.TextBox edtValue;
        private System.Windows.Forms.Label labOperationComments;
        private System.Windows.Forms.Label labArgComment;
        private System.Windows.Forms.Panel colorPanel;
        private System.Windows.Forms.Label labTest;
        private System.Windows.Forms.Label labBgText;
        private System.Windows.Forms.Label labFgText;
        private System.Windows.Forms.Panel bgColorPanel;
        private System.Windows.Forms.Label labBgColor;
        private System.Windows.Forms.Panel fgColorPanel;
        private System.Windows.Forms.Label labFgColor;
        private System.Windows.Forms.Panel picturePanel;
        private System.Windows.Forms.Label labIcon;
        private AlfaIconSelector cmbIcons;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbIconType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.ComboBox cmbRenderStyle;
        private System.Windows.Forms.ComboBox cmbAlignment;
        private System.Windows.Forms.TextBox edtLegendItemText;
        private System.Windows.Forms.Label labLegendItemText;
        private System.Windows.Forms.Panel fontStylePanel;
        private System.Windows.Forms.CheckBox chkUnderline;
        private System.Windows.Forms.CheckBox chkItalic;
        private System.Windows.Forms.CheckBox chkBold;
        private System.Windows.Forms.Label labelIconAltText;
        private System.Windows.Forms.TextBox edtIconAltText;
    }
}

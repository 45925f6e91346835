namespace Briritor.Install.Admin.BriritorConfigForms
{
    partial class CopyFilesForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyFilesForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lbl_Progress = new System.Windows.Forms.Label();
            this.pbar_Progress = new System.Windows.Forms.ProgressBar();
            this.copyBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lbl_Progress, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pbar_Progress, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(800, 69);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // lbl_Progress
            // 
            this.lbl_Progress.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_Progress.AutoSize = true;
            this.lbl_Progress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbl_Progress.Location = new System.Drawing.Point(3, 3);
            this.lbl_Progress.Margin = new System.Windows.Forms.Padding(3);
            this.lbl_Progress.Name = "lbl_Progress";
            this.lbl_Progress.Size = new System.Drawing.Size(794, 28);
            this.lbl_Progress.TabIndex = 0;
            this.lbl_Progress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pbar_Progress
            // 
            this.pbar_Progress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbar_Progress.Location = new System.Drawing.Point(3, 37);
            this.pbar_Progress.Name = "pbar_Progress";
            this.pbar_Progress.Size = new System.Drawing.Size(794, 29);
            this.pbar_Progress.TabIndex = 1;
            // 
            // copyBackgroundWorker
            // 
            this.copyBackgroundWorker.WorkerReportsProgress = true;
            // 
            // CopyFilesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 69);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyFilesForm";
            this.Text = "Copy Additional Files";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CopyFilesForm_FormClosed);
            this.Load += new System.EventHandler(this.CopyFilesForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lbl_Progress;
        private System.Windows.Forms.ProgressBar pbar_Progress;
        private System.ComponentModel.BackgroundWorker copyBackgroundWorker;
    }
}

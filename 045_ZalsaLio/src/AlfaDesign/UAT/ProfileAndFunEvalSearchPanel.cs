/*
 * A search bar docked to the top of its parent that gathers an alias, a license model and a date
 * range, then signals the host through OnUpdate. The constructor fills the alias list from the
 * manager and sets the range to the whole previous calendar month. The calendar buttons open a
 * dialog beside the button and write the picked date into a read-only text box. The public
 * properties turn those boxes and combo indexes back into values, so a handler for OnUpdate reads
 * them when Update is clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;

namespace AlfaDesign.UAT
{
    public class ProfileAndFunEvalSearchPanel : UserControl
    {
        private System.ComponentModel.IContainer components;

        private Label label3;
        private Button OnToDateBtn;
        private TextBox toDate;
        private Button fromDateBtn;
        private TextBox fromDate;
        private Label lblPwdExpDate;
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also assign or invoke
        /// it; it is raised with the Update button as sender.
        /// </summary>
        public System.EventHandler OnUpdate;
        private Button button1;
        /// <summary>
        /// Kept so SelectedAlias can turn the displayed alias name back into its alias object.
        /// </summary>
        protected AlfaMSAliasManager manager;
        private Label label1;
        private ComboBox cmbAliases;
        private ComboBox cmbModels;
        private Label label2;

        public ProfileAndFunEvalSearchPanel(AlfaMSAliasManager aManager) : base()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            manager = aManager;
            this.Dock = DockStyle.Top;
            // Fill Aliases combobox
            foreach (AlfaMSAlias alias in aManager.Aliases)
            { cmbAliases.Items.Add(alias.Name); }
            // Setting SelectedIndex to 0 on an empty combo box throws, so the first alias is
            // preselected only when at least one exists.
            if (aManager.Aliases.Count > 0)
            { cmbAliases.SelectedIndex = 0; }

            DateTime today = DateTime.Today;
            // The previous month is taken first and then snapped to day 1. If today is the 31st,
            // AddMonths(-1) clamps to that month's last day, and the snap still lands on its 1st.
            DateTime fromMonth = today.AddMonths(-1);
            fromMonth = new DateTime(fromMonth.Year, fromMonth.Month, 1);

            // The end is the last day of the same month, so in a leap year a February range runs
            // from the 1st to the 29th.
            DateTime toMonth = new DateTime(fromMonth.Year, fromMonth.Month, DateTime.DaysInMonth(fromMonth.Year, fromMonth.Month));

            fromDate.Text = fromMonth.ToShortDateString();
            toDate.Text = toMonth.ToShortDateString();
            // SelectedModel maps by index, so these three items must stay in this order: blank is
            // None, then Planningit, then Briritor.
            cmbModels.Items.Add("");
            cmbModels.Items.Add(Tr.Translate("planningIT License Model (9.6 and earlier)"));
            cmbModels.Items.Add(Tr.Translate("Briritor License Model (9.7 and later)"));
            cmbModels.SelectedIndex = 0;
        }

        public AlfaMSAlias SelectedAlias
        {
            get
            {
                if (cmbAliases.SelectedItem == null)
                { return null; }
                // Returns null when nothing is selected; otherwise the alias is found by its
                // displayed name.
                return manager.Aliases.FindByName(cmbAliases.SelectedItem.ToString());
            }
        }

        public AlfaCore.UAT.LicenseModels SelectedModel
        {
            get
            {
                // With no selection the index is -1, which falls through to Briritor.
                if (cmbModels.SelectedIndex == 0)
                {
                        return AlfaCore.UAT.LicenseModels.None;
                }
                else if (cmbModels.SelectedIndex == 1)
                {
                    return AlfaCore.UAT.LicenseModels.Planningit;
                }
                else
                    return AlfaCore.UAT.LicenseModels.Briritor;
            }
        }

        public DateTime FromDate
        {
            get
            {
                // On a parse failure the error is logged and DateTime.MinValue is returned.
                // Callers must treat MinValue as meaning no valid date. Parse uses the current
                // culture, as ToShortDateString does when the box is filled.
                DateTime dtFrom = DateTime.MinValue;
                try
                {
                    dtFrom = DateTime.Parse(fromDate.Text);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                }
                return dtFrom;
            }
        }

        public DateTime ToDate
        {
            get
            {
                DateTime dtTo = DateTime.MinValue;
                try
                {
                    dtTo = DateTime.Parse(toDate.Text);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                }
                return dtTo;
            }
        }

        private void OnFromDateSelected(object sender, EventArgs e)
        {
            try
            {
                Control btn = (Control)sender;
                // Starts at today so the dialog still opens on a sensible date if the box text
                // cannot be parsed.
                DateTime lastLoginDate = DateTime.Today;
                try
                {
                    lastLoginDate = DateTime.Parse(fromDate.Text);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                }
                AlfaCalendarDlg dlg = new AlfaCalendarDlg();
                if (lastLoginDate != DateTime.MinValue)
                {
                    dlg.SelectedDate = lastLoginDate;
                }
                // The button's position is converted from its parent's coordinates to screen
                // coordinates, because the dialog is a separate top-level window.
                Point pt = new Point(btn.Left, btn.Top);
                pt = btn.Parent.PointToScreen(pt);
                // A button lower than 400 screen pixels gets the dialog above it; otherwise the
                // dialog opens below. For example, a button at Y 500 places the dialog's top at
                // 500 minus the dialog height.
                if (pt.Y > 400)
                {
                    dlg.Location = new Point(pt.X, pt.Y - dlg.Height);
                }
                else
                {
                    dlg.Location = new Point(pt.X, pt.Y + btn.Height);
                }
                dlg.Text = Tr.Translate("From Date");
                dlg.ShowDialog();
                dlg.Dispose();
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    lastLoginDate = dlg.SelectedDate;
                    fromDate.Text = lastLoginDate.ToShortDateString();
                    // The box changes only on OK, so cancelling keeps the earlier date.
                    fromDate.Focus();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        /// <summary>
        /// Same flow as OnFromDateSelected, but it reads and writes the To Date box.
        /// </summary>
        private void OnToDateSelected(object sender, EventArgs e)
        {
            try
            {
                Control btn = (Control)sender;
                DateTime lastLoginDate = DateTime.Today;
                try
                {
                    lastLoginDate = DateTime.Parse(toDate.Text);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
                }
                AlfaCalendarDlg dlg = new AlfaCalendarDlg();
                if (lastLoginDate != DateTime.MinValue)
                {
                    dlg.SelectedDate = lastLoginDate;
                }
                Point pt = new Point(btn.Left, btn.Top);
                pt = btn.Parent.PointToScreen(pt);
                if (pt.Y > 400)
                {
                    dlg.Location = new Point(pt.X, pt.Y - dlg.Height);
                }
                else
                {
                    dlg.Location = new Point(pt.X, pt.Y + btn.Height);
                }
                dlg.Text = Tr.Translate("To Date");
                dlg.ShowDialog();
                dlg.Dispose();
                if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    lastLoginDate = dlg.SelectedDate;
                    toDate.Text = lastLoginDate.ToShortDateString();
                    toDate.Focus();
                }
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(this, ex);
            }
        }

        private void OnUpdateBtnClicked(object sender, EventArgs e)
        {
            // Without a subscriber the click does nothing.
            if (OnUpdate != null) //send the data from the alfasearch pnl 
            {
                OnUpdate(sender, e);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProfileAndFunEvalSearchPanel));
            this.label3 = new System.Windows.Forms.Label();
            this.OnToDateBtn = new System.Windows.Forms.Button();
            this.toDate = new System.Windows.Forms.TextBox();
            this.fromDateBtn = new System.Windows.Forms.Button();
            this.fromDate = new System.Windows.Forms.TextBox();
            this.lblPwdExpDate = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbAliases = new System.Windows.Forms.ComboBox();
            this.cmbModels = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(551, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 13);
            this.label3.TabIndex = 62;
            this.label3.Text = "To Date";
            // 
            // OnToDateBtn
            // 
            this.OnToDateBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.OnToDateBtn.Image = ((System.Drawing.Image)(resources.GetObject("OnToDateBtn.Image")));
            this.OnToDateBtn.Location = new System.Drawing.Point(647, 24);
            this.OnToDateBtn.Name = "OnToDateBtn";
            this.OnToDateBtn.Size = new System.Drawing.Size(17, 17);
            this.OnToDateBtn.TabIndex = 61;
            this.OnToDateBtn.UseVisualStyleBackColor = true;
            this.OnToDateBtn.Click += new System.EventHandler(this.OnToDateSelected);
            // 
            // toDate
            // 
            this.toDate.Location = new System.Drawing.Point(554, 23);
            this.toDate.Name = "toDate";
            this.toDate.ReadOnly = true;
            this.toDate.Size = new System.Drawing.Size(87, 20);
            this.toDate.TabIndex = 1;
            // 
            // fromDateBtn
            // 
            this.fromDateBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.fromDateBtn.Image = ((System.Drawing.Image)(resources.GetObject("fromDateBtn.Image")));
            this.fromDateBtn.Location = new System.Drawing.Point(531, 24);
            this.fromDateBtn.Name = "fromDateBtn";
            this.fromDateBtn.Size = new System.Drawing.Size(17, 17);
            this.fromDateBtn.TabIndex = 58;
            this.fromDateBtn.UseVisualStyleBackColor = true;
            this.fromDateBtn.Click += new System.EventHandler(this.OnFromDateSelected);
            // 
            // fromDate
            // 
            this.fromDate.Location = new System.Drawing.Point(438, 23);
            this.fromDate.Name = "fromDate";
            this.fromDate.ReadOnly = true;
            this.fromDate.Size = new System.Drawing.Size(87, 20);
            this.fromDate.TabIndex = 0;
            // 
            // lblPwdExpDate
            // 
            this.lblPwdExpDate.AutoSize = true;
            this.lblPwdExpDate.Location = new System.Drawing.Point(438, 7);
            this.lblPwdExpDate.Name = "lblPwdExpDate";
            this.lblPwdExpDate.Size = new System.Drawing.Size(56, 13);
            this.lblPwdExpDate.TabIndex = 59;
            this.lblPwdExpDate.Text = "From Date";
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(679, 22);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Update";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.OnUpdateBtnClicked);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 63;
            this.label1.Text = "Select Alias";
            // 
            // cmbAliases
            // 
            this.cmbAliases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAliases.FormattingEnabled = true;
            this.cmbAliases.Location = new System.Drawing.Point(16, 24);
            this.cmbAliases.Name = "cmbAliases";
            this.cmbAliases.Size = new System.Drawing.Size(202, 21);
            this.cmbAliases.TabIndex = 64;
            // 
            // cmbModels
            // 
            this.cmbModels.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbModels.FormattingEnabled = true;
            this.cmbModels.Location = new System.Drawing.Point(228, 23);
            this.cmbModels.Name = "cmbModels";
            this.cmbModels.Size = new System.Drawing.Size(202, 21);
            this.cmbModels.TabIndex = 66;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(225, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(109, 13);
            this.label2.TabIndex = 65;
            this.label2.Text = "Select License Model";
            // 
            // ProfileAndFunEvalSearchPanel
            // 
            this.Controls.Add(this.cmbModels);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbAliases);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.OnToDateBtn);
            this.Controls.Add(this.toDate);
            this.Controls.Add(this.fromDateBtn);
            this.Controls.Add(this.fromDate);
            this.Controls.Add(this.lblPwdExpDate);
            this.Name = "ProfileAndFunEvalSearchPanel";
            this.Size = new System.Drawing.Size(765, 60);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
	}
}

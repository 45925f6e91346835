using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Small dialog with a month calendar to pick one date; callers place it under the field it
    /// fills (Location) and, on OK, read the picked date from SelectedDate.
    /// </summary>
    public class AlfaCalendarDlg : System.Windows.Forms.Form
    {
        /// <summary>The calendar the date is picked in.</summary>
        private System.Windows.Forms.MonthCalendar calendar;
        /// <summary>Button to take the picked date.</summary>
        private System.Windows.Forms.Button btnOk;
        /// <summary>Button to close without taking a date.</summary>
        private System.Windows.Forms.Button btnCancel;

        public AlfaCalendarDlg()
        {
            InitializeComponent();
            FormsTr.TranslateControl(this);
        }

        /// <summary>The date shown as picked when the dialog opens; after OK the date the user picked.</summary>
        public DateTime SelectedDate
        {
            get { return calendar.SelectionStart.Date; }
            set
            {
                calendar.SetDate(value.Date);
            }
        }

        /// <summary>A double click on a date takes it, the same as OK.</summary>
        private void OnCalendarDateSelected(object sender, DateRangeEventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.calendar = new System.Windows.Forms.MonthCalendar();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // calendar
            //
            this.calendar.Location = new Point(9, 9);
            this.calendar.MaxSelectionCount = 1;
            this.calendar.Name = "calendar";
            this.calendar.TabIndex = 0;
            this.calendar.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.OnCalendarDateSelected);
            //
            // btnOk
            //
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(72, 180);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            //
            // btnCancel
            //
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(153, 180);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            //
            // AlfaCalendarDlg
            //
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(237, 212);
            this.Controls.Add(this.calendar);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlfaCalendarDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Date";
            this.ResumeLayout(false);
        }
    }
}

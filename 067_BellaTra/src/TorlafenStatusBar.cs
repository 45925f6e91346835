/*
 * A status strip with five fixed-width, sunken-bordered text slots: two standard slots, the second
 * in bold, two design slots and a database-info slot that can turn red as a warning. Callers fill
 * each slot through its setter.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
    public class AlfaStatusBar : StatusStrip
    {
        public AlfaStatusBar()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// AutoSize is off on every label, so widths stay at 200, 200, 200, 109 and 109 pixels
        /// whatever the text length.
        /// </summary>
        private void InitializeComponent()
        {
            this.sbStandard1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbStandard2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbDesign1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbDesign2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbDBInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbStandard1.AutoSize = false;
            this.sbStandard1.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.sbStandard1.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.sbStandard1.Name = "sbStandard1";
            this.sbStandard1.Size = new System.Drawing.Size(200, 19);
            this.sbStandard1.Text = "No current database.";
            this.sbStandard2.AutoSize = false;
            this.sbStandard2.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.sbStandard2.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.sbStandard2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.sbStandard2.Name = "sbStandard2";
            this.sbStandard2.Size = new System.Drawing.Size(200, 19);
            this.sbDesign1.AutoSize = false;
            this.sbDesign1.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.sbDesign1.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.sbDesign1.Name = "sbDesign1";
            this.sbDesign1.Size = new System.Drawing.Size(200, 19);
            this.sbDesign2.AutoSize = false;
            this.sbDesign2.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.sbDesign2.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.sbDesign2.Name = "sbDesign2";
            this.sbDesign2.Size = new System.Drawing.Size(109, 19);
            this.sbDBInfo.AutoSize = false;
            this.sbDBInfo.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)
                        | System.Windows.Forms.ToolStripStatusLabelBorderSides.Bottom)));
            this.sbDBInfo.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.sbDBInfo.Name = "sbExtensions";
            this.sbDBInfo.Size = new System.Drawing.Size(109, 19);
            // TorlafenStatusBar
            this.AutoSize = false;
            this.BackColor = System.Drawing.Color.Transparent;
            this.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.Size = new System.Drawing.Size(900, 24);
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sbStandard1,
            this.sbStandard2,
            this.sbDesign1,
            this.sbDesign2,
            this.sbDBInfo});
        }

        ToolStripStatusLabel sbStandard1;
        ToolStripStatusLabel sbStandard2;
        ToolStripStatusLabel sbDesign1;
        ToolStripStatusLabel sbDesign2;
        ToolStripStatusLabel sbDBInfo;

        public void SetStandardText1(string aText)
        {
            sbStandard1.Text = aText;
        }
        public void SetStandardText2(string aText)
        {
            sbStandard2.Text = aText;
        }
        public void SetDesignText1(string aText)
        {
            sbDesign1.Text = aText;
        }
        public void SetDesignText2(string aText)
        {
            sbDesign2.Text = aText;
        }
        public void ClearDesignInfo()
        {
            sbDesign1.Text = "";
            sbDesign2.Text = "";
        }
        public void ClearDBInfo()
        {
            sbDBInfo.Text = "";
            // Copying the design label's colour undoes any red set by SetDBInfo.
            sbDBInfo.ForeColor = sbDesign1.ForeColor;
        }
        public void SetDBInfo(string aText, bool bWaring)
        {
            sbDBInfo.Text = aText;
            // A false flag leaves the current colour, so an earlier red stays until ClearDBInfo
            // runs.
            if (bWaring)
                sbDBInfo.ForeColor = System.Drawing.Color.Red;
        }
   }
}

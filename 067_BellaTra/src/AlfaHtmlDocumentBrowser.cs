/*
 * Shows an HTML page in a modal dialog whose Close button doubles as its Escape key; Init picks
 * the navigation form from whether the name is an existing file, and SetTitle only sets the
 * caption.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BellaTra
{
    /// <summary>
    /// Dialog that shows one HTML document (e.g. a help file) in a browser control; Init names the
    /// document, SetTitle the window caption.
    /// </summary>
    public class AlfaHtmlDocumentBrowser : System.Windows.Forms.Form
    {
        private System.Windows.Forms.WebBrowser browser;
        private System.Windows.Forms.Button btnClose;

        public AlfaHtmlDocumentBrowser()
        {
            InitializeComponent();
            // Translation runs after InitializeComponent, because the controls and their captions
            // must exist first.
            FormsTr.TranslateControl(this);
        }

        /// <summary>Shows the HTML file at aFileName (a path or a URL).</summary>
        public void Init(string aFileName)
        {
            // A null or empty name leaves the browser showing whatever it had.
            if (String.IsNullOrEmpty(aFileName))
                return;

            // An existing file is made absolute first, because new Uri would throw on a relative
            // path.
            if (File.Exists(aFileName))
                browser.Navigate(new Uri(Path.GetFullPath(aFileName)));
            else
                browser.Navigate(aFileName);
        }

        /// <summary>Sets the caption of the window.</summary>
        public void SetTitle(string aTitle)
        {
            Text = aTitle;
        }

        private void InitializeComponent()
        {
            this.browser = new System.Windows.Forms.WebBrowser();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // browser
            //
            this.browser.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.browser.Location = new Point(0, 0);
            this.browser.Name = "browser";
            this.browser.Size = new Size(784, 520);
            this.browser.TabIndex = 0;
            //
            // btnClose
            //
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(701, 528);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            //
            // AlfaHtmlDocumentBrowser
            //
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(784, 559);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.btnClose);
            this.MinimizeBox = false;
            this.Name = "AlfaHtmlDocumentBrowser";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}

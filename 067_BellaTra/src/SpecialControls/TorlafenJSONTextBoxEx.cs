using QuaneniaSoftware.Products;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.JavaScript.Implementation;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;
using QuanoLix;
using System;
using System.Windows.Forms;

namespace BellaTra.SpecialControls
{
    public partial class AlfaJSONTextBoxEx : UserControl
    {
        /// <summary>
        /// The static constructor runs once, before the first instance, so the license is
        /// registered before InitializeComponent creates the SyntaxEditor.
        /// </summary>
        static AlfaJSONTextBoxEx()
        {
            QuaneniaLicenseManager.RegisterLicense(@"Example Licensee", @"YOUR-LICENSE-KEY");
        }
        public AlfaJSONTextBoxEx()
        {
            InitializeComponent();
            // Collapsing the second panel lets the editor fill the whole control.
            this.ShowErrors = false;
            this.InternalInit();
        }

        private bool hasPendingParseData;

        private string xsd = "";

        /// <summary>
        /// Get or Set the text of the control
        /// </summary>
        public override string Text
        {
            // Text is forwarded to the editor, so the base UserControl text is never used.
            get { return this.xmlEditor.Text; }
            set { this.xmlEditor.Text = value; }
        }

        /// <summary>
        /// Gets or sets the visible true/false for line number
        /// </summary>
        public bool ShowLineNumber
        {
            get { return this.xmlEditor.IsLineNumberMarginVisible; }
            set { this.xmlEditor.IsLineNumberMarginVisible = value; }
        }

        /// <summary>
        /// Set if the error control is shown or not
        /// </summary>
        public bool ShowErrors
        {
            // ShowErrors is the inverse of Panel2Collapsed, so the split container holds the only
            // state.
            get { return !this.splitContainer1.Panel2Collapsed; }
            set { this.splitContainer1.Panel2Collapsed = !value; }
        }

        #region events

        /// <summary>
        /// Create a wrapper for the text changed event
        /// </summary>
        public new event EventHandler TextChanged;

        #endregion

        #region private method

        private void InternalInit()
        {
            JsonSyntaxLanguage language = new JsonSyntaxLanguage(true);
            this.xmlEditor.Document.Language = language;

            //Event
            this.xmlEditor.TextChanged += this.OnDocumentTextChanged;
            this.xmlEditor.DocumentParseDataChanged += this.XmlEditor_DocumentParseDataChanged;
            this.xmlEditor.UserInterfaceUpdate += this.XmlEditor_UserInterfaceUpdate;

            this.ShowErrors = false;

        }

        /// <summary>
        /// Parse-data changes only set a flag, and this handler clears it on the next UI update.
        /// </summary>
        void XmlEditor_UserInterfaceUpdate(object sender, EventArgs e)
        {
            if (this.hasPendingParseData)
            {
                // Clear the pending flag
                this.hasPendingParseData = false;
            }
        }

        void XmlEditor_DocumentParseDataChanged(object sender, EventArgs e)
        {
            // Refresh the error list during the next UI update, and not now
            this.hasPendingParseData = true;
        }

        #endregion

        #region event handler

        private void OnLoad(object sender, EventArgs e)
        {
        }

        private void OnDocumentTextChanged(object sender, EventArgs args)
        {

            // Subscribers receive the inner editor as sender, not this control.
            TextChanged?.Invoke(xmlEditor, args);
        }

        #endregion
    }
}

/*
 * Hosts a syntax editor set up for XML with a schema resolver and a schema-mode validator, and
 * shows its parse errors in a list below it. A change in parse data only sets a flag. The editor's
 * next UI update then copies the errors into the list view. Double-clicking a row moves the caret
 * to that error. Text changes are passed on through this control's own TextChanged event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using QuaneniaSoftware.Products;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Languages.Xml.Implementation;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;
using QuaneniaSoftware.Text.Languages.Xml;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.LLParser;
using QuanoLix;

namespace BellaTra.SpecialControls
{
    public partial class AlfaXMLTextBox : UserControl
    {
        #region CTOR&DTOR

        static AlfaXMLTextBox()
        {
            // Runs once for the type, before the first instance is built, so the editor library is
            // licensed before InitializeComponent creates it.
            QuaneniaLicenseManager.RegisterLicense(@"Example Licensee", @"YOUR-LICENSE-KEY");
        }
        public AlfaXMLTextBox()
        {
            InitializeComponent();
            // Collapses the error panel, so callers must set ShowErrors to true to see the list.
            this.ShowErrors = false;
            this.InternalInit();
        }        
                

        #endregion

        #region PROPERTIES
        /// <summary>
        /// Created in InternalInit and reused by the Xsd setter, so the constructor must run
        /// InternalInit before Xsd is assigned.
        /// </summary>
        private XmlSchemaResolver xmlSchemaResolver;
        private bool hasPendingParseData;
        private string xsd = "";

        /// <summary>
        /// Get or Set the text of the control
        /// </summary>
        public override string Text
        {
            get { return this.xmlEditor.Text; }
            set { this.xmlEditor.Text = value; }
        }

        /// <summary>
        /// Set the Xsd string or the xsd path for validation
        /// </summary>
        public string Xsd
        {
            get { return this.xsd; }
            set
            {
                this.xsd = value;

                // Saved here so the finally block restores it even when loading the schema throws.
                var cursor = Cursor.Current;

                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    // An empty string clears SchemaSet. Any other value, null included, is passed
                    // to LoadSchemaFromString.
                    if (this.xsd != "")
                    {                        
                        this.xmlSchemaResolver.LoadSchemaFromString(this.xsd);
                    }
                    else
                    {                        
                        this.xmlSchemaResolver.SchemaSet = null;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is only logged. The setter does not rethrow, and the xsd field
                    // already holds the new value even though loading failed.
                    LogHelper.WriteDebug(LogSubjects.General,ex.Message,ex);
                }
                finally
                {
                    Cursor.Current = cursor;
                }
            }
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
            // Inverse of Panel2Collapsed: true means the error list panel is visible.
            get { return !this.splitContainer1.Panel2Collapsed; }
            set { this.splitContainer1.Panel2Collapsed = !value; }
        }

        #endregion

        #region events

        /// <summary>
        /// Create a wrapper for the text changed event
        /// </summary>
        public new event EventHandler TextChanged;

        #endregion

        #region private method

        private void InternalInit()
        {
            XmlValidator validator = new XmlValidator
            {
                Mode = XmlValidationMode.Schema
            };

            XmlSyntaxLanguage language = new XmlSyntaxLanguage();
            // The same resolver instance is registered with the language, so schemas loaded
            // through Xsd later affect validation.
            this.xmlSchemaResolver = new XmlSchemaResolver();
            language.RegisterXmlSchemaResolver(this.xmlSchemaResolver);
            language.RegisterXmlValidator(validator);
            this.xmlEditor.Document.Language = language;

            //Event
            this.xmlEditor.TextChanged += this.OnDocumentTextChanged;
            // This handler and the one below split the work: parse data can change off the UI
            // path, so the list is rebuilt only in UserInterfaceUpdate.
            this.xmlEditor.DocumentParseDataChanged += this.XmlEditor_DocumentParseDataChanged;
            this.xmlEditor.UserInterfaceUpdate += this.XmlEditor_UserInterfaceUpdate;
        }

        void XmlEditor_UserInterfaceUpdate(object sender, EventArgs e)
        {
            if (this.hasPendingParseData)
            {
                // Clear the pending flag
                this.hasPendingParseData = false;

                // If the parse data is not XmlParseData, for example null, the error list is
                // simply emptied.
                if (this.xmlEditor.Document.ParseData is XmlParseData)
                   this.RefreshErrorList(((XmlParseData)this.xmlEditor.Document.ParseData).Errors);
                else
                   this.RefreshErrorList(null);
            }
        }

        void RefreshErrorList(IEnumerable<QuaneniaSoftware.Text.Parsing.IParseError> errors)
        {
            // BeginUpdate and EndUpdate bracket the clear and refill, so the list redraws once.
            this.errListView.BeginUpdate();
            this.errListView.Items.Clear();

            if (errors != null)
            {
                foreach (var err in errors)
                {
                    // Each row holds the display line, the display character and the description,
                    // matching the three column headers in order.
                    ListViewItem item = new ListViewItem(new string[] { err.PositionRange.StartPosition.DisplayLine.ToString(),
                        err.PositionRange.StartPosition.DisplayCharacter.ToString(), err.Description });

                    // Keeps the error object, so a double-click can jump to its start position.
                    item.Tag = err;
  
                    errListView.Items.Add(item);
                }
            }

            this.errListView.EndUpdate();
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

        private void ErrListView_DoubleClick(object sender, EventArgs e)
        {
            // A double-click with nothing selected does nothing.
            if (this.errListView.SelectedItems.Count == 0)
            {
                return;
            }

            ListViewItem itm = this.errListView.SelectedItems[0];
            if (itm != null && itm.Tag != null)
            {
                // The cast holds because RefreshErrorList only ever stores IParseError values in
                // Tag.
                var err = (IParseError)itm.Tag;

                // Set the caret position to selected error
                this.xmlEditor.ActiveView.Selection.StartPosition = err.PositionRange.StartPosition;

                // Focus the text editor and make sure error is visible
                this.xmlEditor.Focus();
            }
        }

        private void OnDocumentTextChanged(object sender, EventArgs args)
        {
           
            // The editor, not this control, is passed as sender.
            TextChanged?.Invoke(xmlEditor, args);
        }

        #endregion
    }
}

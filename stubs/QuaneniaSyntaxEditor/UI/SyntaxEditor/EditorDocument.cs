// Stand-in for the Quanenia framework's EditorDocument (not served by NuGet): the code document of a
// SyntaxEditor.
using System;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public class EditorDocument : CodeDocument, IEditorDocument
    {
        private bool isReadOnly;

        /// <summary>Gets or sets the editor that shows the document, which takes applied text changes into its text box.</summary>
        internal SyntaxEditor Owner { get; set; }

        internal override void ApplyText(string text, bool retainSelection)
        {
            if (this.Owner != null)
            {
                this.Owner.ReplaceDocumentText(text, retainSelection);
            }
            else
            {
                base.ApplyText(text, retainSelection);
            }
        }

        /// <summary>Raised when <see cref="IsReadOnly"/> changes, so the editor can lock or unlock its text box.</summary>
        internal event EventHandler IsReadOnlyChanged;

        /// <summary>Gets or sets whether the editor refuses edits to the document.</summary>
        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set
            {
                if (this.isReadOnly == value)
                {
                    return;
                }
                this.isReadOnly = value;
                this.IsReadOnlyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

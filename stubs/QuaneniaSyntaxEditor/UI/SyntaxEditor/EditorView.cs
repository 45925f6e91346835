// Stand-in for the Quanenia framework's editor view (not served by NuGet): the single view of a
// SyntaxEditor; its selection is the selection of the editor's text box.
using System.Windows.Forms;
using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    internal sealed class EditorView : IEditorView, IEditorViewSelection
    {
        private readonly SyntaxEditor editor;
        private readonly TextBoxBase textBox;
        private readonly ViewIntelliPrompt intelliPrompt = new ViewIntelliPrompt();

        internal EditorView(SyntaxEditor editor, TextBoxBase textBox)
        {
            this.editor = editor;
            this.textBox = textBox;
        }

        public SyntaxEditor SyntaxEditor
        {
            get { return this.editor; }
        }

        public ITextSnapshot CurrentSnapshot
        {
            get { return this.editor.Document.CurrentSnapshot; }
        }

        public IEditorViewSelection Selection
        {
            get { return this; }
        }

        public IEditorViewIntelliPrompt IntelliPrompt
        {
            get { return this.intelliPrompt; }
        }

        public TextPosition StartPosition
        {
            get { return this.CurrentSnapshot.OffsetToPosition(this.textBox.SelectionStart); }
            set
            {
                this.textBox.SelectionStart = this.CurrentSnapshot.PositionToOffset(value);
                this.textBox.SelectionLength = 0;
                this.textBox.ScrollToCaret();
            }
        }

        public TextPosition EndPosition
        {
            get { return this.CurrentSnapshot.OffsetToPosition(this.textBox.SelectionStart + this.textBox.SelectionLength); }
        }

        private sealed class ViewIntelliPrompt : IEditorViewIntelliPrompt
        {
            public event EventHandler CompletionRequested;

            // The stand-in draws no popups: a request is handed to the host, and is handled when
            // someone listens.
            public bool RequestCompletionSession()
            {
                EventHandler handler = this.CompletionRequested;
                if (handler == null)
                {
                    return false;
                }
                handler(this, EventArgs.Empty);
                return true;
            }
        }
    }
}

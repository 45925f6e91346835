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

        /// <summary>
        /// Inserts text before the selection's start and after its end (each a change of the document),
        /// and keeps the selected text selected between them.
        /// </summary>
        public void InsertSurroundingText(string textBefore, string textAfter)
        {
            textBefore = textBefore ?? string.Empty;
            textAfter = textAfter ?? string.Empty;
            int start = this.textBox.SelectionStart;
            int length = this.textBox.SelectionLength;
            if (textAfter.Length > 0)
            {
                this.textBox.Select(start + length, 0);
                this.textBox.SelectedText = textAfter;
            }
            if (textBefore.Length > 0)
            {
                this.textBox.Select(start, 0);
                this.textBox.SelectedText = textBefore;
            }
            this.textBox.Select(start + textBefore.Length, length);
        }

        /// <summary>Inserts text at the caret, replacing the selection, as a change of the document.</summary>
        internal void ReplaceSelectedText(string text)
        {
            this.textBox.SelectedText = text ?? string.Empty;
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

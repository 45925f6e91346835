// Stand-in for the Quanenia framework's SyntaxEditor control (not served by NuGet): only the members this
// product calls. A WinForms control that shows its document's text in a plain multi-line text box with
// an optional line-number margin; each edit makes a new document snapshot, which the document's
// language parses, and the language is told of the change when it implements
// IEditorDocumentTextChangeEventSink, and so is the language's indent provider when it implements it.
// A line break typed with Enter is an Enter change, after which the indent provider's amount of
// whitespace is put at the caret; changes made with Ctrl+Z / Ctrl+Y (or Ctrl+Shift+Z) are undo / redo
// changes. A read-only document locks the text box; with AutoConvertTabsToSpaces the Tab key puts in
// spaces up to the next tab stop. No highlighting, outlining or IntelliPrompt is drawn.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Utility;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public class SyntaxEditor : Control
    {
        private readonly EditorDocument document = new EditorDocument();
        private readonly EditorTextBox textBox;
        private readonly LineNumberMargin margin;
        private readonly EditorView view;
        private bool updatingTextBox;
        private bool keyTyped;
        private bool enterKeyDown;
        private bool undoKeyDown;
        private bool redoKeyDown;
        private bool userInterfaceUpdatePending;

        public SyntaxEditor()
        {
            this.textBox = new EditorTextBox();
            this.textBox.Multiline = true;
            this.textBox.AcceptsReturn = true;
            this.textBox.AcceptsTab = true;
            this.textBox.WordWrap = false;
            this.textBox.ScrollBars = ScrollBars.Both;
            this.textBox.BorderStyle = BorderStyle.None;
            this.textBox.HideSelection = false;
            this.textBox.Font = new Font(FontFamily.GenericMonospace, 10f);
            this.textBox.Dock = DockStyle.Fill;
            this.textBox.TextChanged += this.OnTextBoxTextChanged;
            this.textBox.KeyPress += this.OnTextBoxKeyPress;
            this.textBox.KeyDown += this.OnTextBoxKeyDown;
            this.textBox.KeyUp += this.OnTextBoxKeyUp;
            this.textBox.Scrolled += (sender, e) => this.margin.Invalidate();

            this.margin = new LineNumberMargin(this.textBox);
            this.margin.Dock = DockStyle.Left;

            this.view = new EditorView(this, this.textBox);
            this.document.ParseDataChanged += this.OnDocumentParseDataChanged;
            this.document.IsReadOnlyChanged += this.OnDocumentIsReadOnlyChanged;
            this.document.Owner = this;

            this.Controls.Add(this.textBox);
            this.Controls.Add(this.margin);
            Application.Idle += this.OnApplicationIdle;
        }

        /// <summary>Raised after each change of the document's text, with the old and new snapshots.</summary>
        public event EventHandler<EditorSnapshotChangedEventArgs> DocumentTextChanged;

        /// <summary>Raised when the document's language has produced new parse data.</summary>
        public event EventHandler DocumentParseDataChanged;

        /// <summary>Raised when the application is idle after the text or the parse data changed.</summary>
        public event EventHandler UserInterfaceUpdate;

        public IEditorDocument Document
        {
            get { return this.document; }
        }

        public IEditorView ActiveView
        {
            get { return this.view; }
        }

        public bool IsLineNumberMarginVisible
        {
            get { return this.margin.Visible; }
            set { this.margin.Visible = value; }
        }

        public override string Text
        {
            get { return this.document.CurrentSnapshot.Text; }
            set
            {
                value = value ?? string.Empty;
                if (value == this.document.CurrentSnapshot.Text)
                {
                    return;
                }
                this.updatingTextBox = true;
                try
                {
                    this.textBox.Text = value;
                }
                finally
                {
                    this.updatingTextBox = false;
                }
                this.ChangeText(value, null, null);
            }
        }

        public override bool Focused
        {
            get { return this.textBox.Focused || base.Focused; }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.textBox.Focus();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.textBox.Font = this.Font;
            this.margin.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.Idle -= this.OnApplicationIdle;
                this.document.ParseDataChanged -= this.OnDocumentParseDataChanged;
                this.document.IsReadOnlyChanged -= this.OnDocumentIsReadOnlyChanged;
            }
            base.Dispose(disposing);
        }

        protected virtual void OnDocumentTextChanged(EditorSnapshotChangedEventArgs e)
        {
            this.DocumentTextChanged?.Invoke(this, e);
        }

        protected virtual void OnDocumentParseDataChanged(EventArgs e)
        {
            this.DocumentParseDataChanged?.Invoke(this, e);
        }

        protected virtual void OnUserInterfaceUpdate(EventArgs e)
        {
            this.UserInterfaceUpdate?.Invoke(this, e);
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e);
            // The flags tell the text change that follows this key what made it.
            this.enterKeyDown = !e.Handled && (e.KeyCode == Keys.Enter) && !e.Control && !e.Alt;
            this.undoKeyDown = !e.Handled && e.Control && !e.Shift && (e.KeyCode == Keys.Z);
            this.redoKeyDown = !e.Handled && e.Control && ((e.KeyCode == Keys.Y) || (e.Shift && (e.KeyCode == Keys.Z)));
        }

        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            this.enterKeyDown = false;
            this.undoKeyDown = false;
            this.redoKeyDown = false;
            this.OnKeyUp(e);
        }

        private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            this.OnKeyPress(e);
            if (!e.Handled && (e.KeyChar == '\t') && this.document.AutoConvertTabsToSpaces && !this.textBox.ReadOnly)
            {
                // Spaces up to the next tab stop, counted from the columns before the caret.
                int caret = this.textBox.SelectionStart;
                ITextSnapshotLine line = this.document.CurrentSnapshot.Lines[this.document.CurrentSnapshot.OffsetToPosition(caret).Line];
                int tabSize = this.document.TabSize > 0 ? this.document.TabSize : 4;
                int column = 0;
                for (int offset = line.StartOffset; offset < caret; offset++)
                {
                    column += this.document.CurrentSnapshot[offset] == '\t' ? tabSize - (column % tabSize) : 1;
                }
                e.Handled = true;
                this.keyTyped = true;
                this.view.ReplaceSelectedText(new string(' ', tabSize - (column % tabSize)));
                return;
            }
            if (!e.Handled && !char.IsControl(e.KeyChar))
            {
                this.keyTyped = true;
            }
        }

        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            bool typed = this.keyTyped;
            bool enter = this.enterKeyDown;
            bool undo = this.undoKeyDown;
            bool redo = this.redoKeyDown;
            this.keyTyped = false;
            this.enterKeyDown = false;
            this.undoKeyDown = false;
            this.redoKeyDown = false;
            if (this.updatingTextBox)
            {
                return;
            }
            ITextChange change = this.ChangeText(this.textBox.Text, this.view, typed, enter, undo, redo);
            if ((change != null) && (change.Type == TextChangeTypes.Enter))
            {
                this.IndentNewLine();
            }
        }

        /// <summary>Shows an applied text change's text; with retainSelection the selection keeps its offsets.</summary>
        internal void ReplaceDocumentText(string text, bool retainSelection)
        {
            int start = this.textBox.SelectionStart;
            int length = this.textBox.SelectionLength;
            this.Text = text;
            if (retainSelection)
            {
                start = Math.Min(start, this.textBox.TextLength);
                this.textBox.Select(start, Math.Min(length, this.textBox.TextLength - start));
            }
        }

        private void OnDocumentIsReadOnlyChanged(object sender, EventArgs e)
        {
            this.textBox.ReadOnly = this.document.IsReadOnly;
        }

        /// <summary>
        /// After Enter, puts the indent of the language's indent provider at the caret: the amount the
        /// provider computes in Smart mode, the previous line's indent in Block mode, nothing in None
        /// mode or without a provider.
        /// </summary>
        private void IndentNewLine()
        {
            IIndentProvider indentProvider = this.document.Language != null ? this.document.Language.GetService<IIndentProvider>() : null;
            if ((indentProvider == null) || (indentProvider.Mode == IndentMode.None) || this.document.IsReadOnly)
            {
                return;
            }
            ITextSnapshot snapshot = this.document.CurrentSnapshot;
            int caret = this.textBox.SelectionStart;
            int lineIndex = snapshot.OffsetToPosition(caret).Line;
            int defaultAmount = lineIndex > 0 ? snapshot.Lines[lineIndex - 1].IndentAmount : 0;
            int amount = indentProvider.Mode == IndentMode.Smart
                ? indentProvider.GetIndentAmount(new TextSnapshotOffset(snapshot, caret), defaultAmount)
                : defaultAmount;
            string indentText = StringHelper.GetIndentText(this.document.AutoConvertTabsToSpaces, this.document.TabSize, amount);
            if (indentText.Length > 0)
            {
                this.view.ReplaceSelectedText(indentText);
            }
        }

        private ITextChange ChangeText(string newText, object source, bool? typed)
        {
            return this.ChangeText(newText, source, typed, false, false, false);
        }

        private ITextChange ChangeText(string newText, object source, bool? typed, bool enter, bool undo, bool redo)
        {
            ITextSnapshot oldSnapshot = this.document.CurrentSnapshot;
            string oldText = oldSnapshot.Text;

            // The change is the part between the common prefix and the common suffix.
            int prefix = 0;
            int maxPrefix = Math.Min(oldText.Length, newText.Length);
            while (prefix < maxPrefix && oldText[prefix] == newText[prefix])
            {
                prefix++;
            }
            int suffix = 0;
            while (suffix < maxPrefix - prefix && oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
            {
                suffix++;
            }
            string deleted = oldText.Substring(prefix, oldText.Length - prefix - suffix);
            string inserted = newText.Substring(prefix, newText.Length - prefix - suffix);
            // An Enter change is the line break the Enter key put in (in place of any selection).
            bool isEnter = enter && ((inserted == "\r\n") || (inserted == "\n") || (inserted == "\r"));
            var change = new TextChange(oldSnapshot, source, prefix, deleted, inserted, isEnter ? TextChangeTypes.Enter : TextChangeTypes.Custom, undo, redo);
            string typedText = (typed == true && inserted.Length > 0) ? inserted : null;

            var sink = this.document.Language as IEditorDocumentTextChangeEventSink;
            var indentSink = (this.document.Language != null ? this.document.Language.GetService<IIndentProvider>() : null) as IEditorDocumentTextChangeEventSink;
            if (indentSink == sink)
            {
                indentSink = null;
            }
            if (sink != null)
            {
                sink.NotifyDocumentTextChanging(this, new EditorSnapshotChangingEventArgs(oldSnapshot, change));
            }
            if (indentSink != null)
            {
                indentSink.NotifyDocumentTextChanging(this, new EditorSnapshotChangingEventArgs(oldSnapshot, change));
            }

            this.document.SetText(newText);
            var args = new EditorSnapshotChangedEventArgs(oldSnapshot, this.document.CurrentSnapshot, change, typedText);
            this.OnDocumentTextChanged(args);
            if (sink != null)
            {
                sink.NotifyDocumentTextChanged(this, args);
            }
            if (indentSink != null)
            {
                indentSink.NotifyDocumentTextChanged(this, args);
            }
            this.OnTextChanged(EventArgs.Empty);
            this.userInterfaceUpdatePending = true;
            this.margin.Invalidate();
            return change;
        }

        private void OnDocumentParseDataChanged(object sender, EventArgs e)
        {
            this.OnDocumentParseDataChanged(e);
            this.userInterfaceUpdatePending = true;
        }

        private void OnApplicationIdle(object sender, EventArgs e)
        {
            if (this.userInterfaceUpdatePending && !this.IsDisposed)
            {
                this.userInterfaceUpdatePending = false;
                this.OnUserInterfaceUpdate(EventArgs.Empty);
            }
        }

        /// <summary>A text box that tells when its content scrolls, so the margin can follow.</summary>
        private sealed class EditorTextBox : TextBox
        {
            private const int WM_HSCROLL = 0x0114;
            private const int WM_VSCROLL = 0x0115;
            private const int WM_MOUSEWHEEL = 0x020A;
            private const int WM_KEYUP = 0x0101;

            public event EventHandler Scrolled;

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
                if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL || m.Msg == WM_MOUSEWHEEL || m.Msg == WM_KEYUP)
                {
                    this.Scrolled?.Invoke(this, EventArgs.Empty);
                }
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
                this.Scrolled?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Draws the one-based numbers of the lines the text box shows.</summary>
        private sealed class LineNumberMargin : Control
        {
            private readonly TextBox textBox;

            public LineNumberMargin(TextBox textBox)
            {
                this.textBox = textBox;
                this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
                this.BackColor = SystemColors.Control;
                this.ForeColor = Color.Teal;
                this.Width = 40;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Font font = this.textBox.Font;
                int lineCount = Math.Max(1, this.textBox.Lines.Length);
                int digits = lineCount.ToString(CultureInfo.InvariantCulture).Length;
                int width = TextRenderer.MeasureText(new string('0', Math.Max(2, digits)), font).Width + 8;
                if (this.Width != width)
                {
                    this.Width = width;
                    return;
                }
                if (this.textBox.TextLength == 0)
                {
                    TextRenderer.DrawText(e.Graphics, "1", font, new Rectangle(0, 1, width - 4, font.Height), this.ForeColor, TextFormatFlags.Right);
                    return;
                }
                int firstLine = this.textBox.GetLineFromCharIndex(this.textBox.GetCharIndexFromPosition(new Point(1, 1)));
                int y = this.textBox.GetPositionFromCharIndex(Math.Max(0, this.textBox.GetFirstCharIndexFromLine(firstLine))).Y;
                for (int line = firstLine; line < lineCount && y < this.Height; line++)
                {
                    string number = (line + 1).ToString(CultureInfo.InvariantCulture);
                    TextRenderer.DrawText(e.Graphics, number, font, new Rectangle(0, y, width - 4, font.Height), this.ForeColor, TextFormatFlags.Right);
                    y += font.Height;
                }
            }
        }
    }
}

// Stand-in for the Quanenia framework's SyntaxEditor control (not served by NuGet): only the members this
// product calls. A WinForms control that shows its document's text in a plain multi-line text box with
// an optional line-number margin; each edit makes a new document snapshot, which the document's
// language parses, and the language is told of the change when it implements
// IEditorDocumentTextChangeEventSink. No highlighting, outlining or IntelliPrompt is drawn.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using QuaneniaSoftware.Text;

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
            this.textBox.KeyDown += (sender, e) => this.OnKeyDown(e);
            this.textBox.KeyUp += (sender, e) => this.OnKeyUp(e);
            this.textBox.Scrolled += (sender, e) => this.margin.Invalidate();

            this.margin = new LineNumberMargin(this.textBox);
            this.margin.Dock = DockStyle.Left;

            this.view = new EditorView(this, this.textBox);
            this.document.ParseDataChanged += this.OnDocumentParseDataChanged;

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

        private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            this.OnKeyPress(e);
            if (!e.Handled && !char.IsControl(e.KeyChar))
            {
                this.keyTyped = true;
            }
        }

        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            bool typed = this.keyTyped;
            this.keyTyped = false;
            if (this.updatingTextBox)
            {
                return;
            }
            this.ChangeText(this.textBox.Text, this.view, typed);
        }

        private void ChangeText(string newText, object source, bool? typed)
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
            var change = new TextChange(source, prefix, deleted, inserted);
            string typedText = (typed == true && inserted.Length > 0) ? inserted : null;

            var sink = this.document.Language as IEditorDocumentTextChangeEventSink;
            if (sink != null)
            {
                sink.NotifyDocumentTextChanging(this, new EditorSnapshotChangingEventArgs(oldSnapshot, change));
            }

            this.document.SetText(newText);
            var args = new EditorSnapshotChangedEventArgs(oldSnapshot, this.document.CurrentSnapshot, change, typedText);
            this.OnDocumentTextChanged(args);
            if (sink != null)
            {
                sink.NotifyDocumentTextChanged(this, args);
            }
            this.OnTextChanged(EventArgs.Empty);
            this.userInterfaceUpdatePending = true;
            this.margin.Invalidate();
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

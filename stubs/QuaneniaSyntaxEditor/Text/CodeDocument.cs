// Stand-in for the Quanenia framework's CodeDocument (not served by NuGet): holds the current snapshot
// and, when the language has an IParser service, parses every new snapshot (on the calling thread) and
// keeps the result as ParseData.
using System;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Utility;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;

namespace QuaneniaSoftware.Text
{
    public class CodeDocument : ICodeDocument
    {
        private ITextSnapshot currentSnapshot;
        private ISyntaxLanguage language;
        private IParseData parseData;
        private readonly PropertyDictionary properties = new PropertyDictionary();

        public event EventHandler ParseDataChanged;

        public CodeDocument()
        {
            this.currentSnapshot = new TextSnapshot(string.Empty, this);
            this.TabSize = 4;
        }

        /// <summary>Gets or sets the number of columns a tab stands for.</summary>
        public int TabSize { get; set; }

        /// <summary>Gets or sets whether indents and typed tabs are made of spaces.</summary>
        public bool AutoConvertTabsToSpaces { get; set; }

        public ITextChange CreateTextChange(TextChangeTypes type, ITextChangeOptions options)
        {
            return new TextChange(this, type, options);
        }

        /// <summary>Makes the text of an applied text change the new snapshot; an editor's document also shows it.</summary>
        internal virtual void ApplyText(string text, bool retainSelection)
        {
            this.SetText(text);
        }

        public ITextSnapshot CurrentSnapshot
        {
            get { return this.currentSnapshot; }
        }

        public ISyntaxLanguage Language
        {
            get { return this.language; }
            set
            {
                if (this.language == value)
                {
                    return;
                }
                this.language = value;
                this.Parse();
            }
        }

        public IParseData ParseData
        {
            get { return this.parseData; }
        }

        /// <summary>Gets the properties other objects keep with the document (taggers ...).</summary>
        public PropertyDictionary Properties
        {
            get { return this.properties; }
        }

        /// <summary>Replaces the whole text with a new snapshot and parses it.</summary>
        public virtual void SetText(string text)
        {
            this.currentSnapshot = new TextSnapshot(text, this);
            this.Parse();
        }

        protected void Parse()
        {
            IParser parser = this.language != null ? this.language.GetService<IParser>() : null;
            IParseData newData = parser != null ? parser.Parse(new ParseRequest(this.language, this.currentSnapshot)) : null;
            if (newData == null && this.parseData == null)
            {
                return;
            }
            this.parseData = newData;
            this.OnParseDataChanged(EventArgs.Empty);
        }

        protected virtual void OnParseDataChanged(EventArgs e)
        {
            this.ParseDataChanged?.Invoke(this, e);
        }
    }
}

// Stand-in for Syncfusion DocIO's WParagraph (not served by NuGet): a paragraph of text ranges,
// breaks, pictures, fields and bookmarks; only the members this product calls.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS
{
    public class WParagraph : Entity, IWParagraph
    {
        private EntityCollection children;

        public WParagraph(IWordDocument document) : base((WordDocument)document)
        {
            children = new EntityCollection(this);
            ParagraphFormat = new WParagraphFormat();
            StyleName = "Normal";
        }

        public override EntityType EntityType => EntityType.Paragraph;

        public EntityCollection ChildEntities => children;

        public EntityCollection<ParagraphItem> Items => new EntityCollection<ParagraphItem>(children);

        public ParagraphItem this[int index] => (ParagraphItem)children[index];

        public WParagraphFormat ParagraphFormat { get; private set; }

        public string StyleName { get; private set; }

        /// <summary>The text of all text ranges; setting it replaces the content with one text range.</summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (Entity e in children)
                {
                    switch (e)
                    {
                        case WTextRange tr: sb.Append(tr.Text); break;
                        case WField f: sb.Append(f.Text); break;
                        case Break b when b.BreakType == BreakType.LineBreak: sb.Append('\v'); break;
                    }
                }
                return sb.ToString();
            }
            set
            {
                children.Clear();
                AppendText(value);
            }
        }

        /// <summary>True when the paragraph stands in a table cell.</summary>
        public bool IsInCell => Owner is WTableCell;

        public IWTextRange AppendText(string text)
        {
            var range = new WTextRange(Document) { Text = text ?? string.Empty };
            children.Add(range);
            return range;
        }

        public Break AppendBreak(BreakType breakType)
        {
            var br = new Break(Document, breakType);
            children.Add(br);
            return br;
        }

        public IWPicture AppendPicture(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                var picture = new WPicture(Document, ms.ToArray(), image.Width, image.Height, image.HorizontalResolution, image.VerticalResolution);
                children.Add(picture);
                return picture;
            }
        }

        public IWPicture AppendPicture(byte[] imageBytes)
        {
            var picture = WPicture.FromBytes(Document, imageBytes);
            children.Add(picture);
            return picture;
        }

        public WCheckBox AppendCheckBox()
        {
            return AppendCheckBox(NextFieldName("Check"), false);
        }

        public WCheckBox AppendCheckBox(string name, bool isChecked)
        {
            var field = new WCheckBox(Document) { Name = name, Checked = isChecked };
            AppendFormField(field);
            return field;
        }

        public WDropDownFormField AppendDropDownFormField()
        {
            return AppendDropDownFormField(NextFieldName("Dropdown"));
        }

        public WDropDownFormField AppendDropDownFormField(string name)
        {
            var field = new WDropDownFormField(Document) { Name = name };
            AppendFormField(field);
            return field;
        }

        public WTextFormField AppendTextFormField(string defaultText)
        {
            return AppendTextFormField(NextFieldName("Text"), defaultText);
        }

        public WTextFormField AppendTextFormField(string name, string defaultText)
        {
            var field = new WTextFormField(Document) { Name = name, DefaultText = defaultText ?? string.Empty, Text = defaultText ?? string.Empty };
            AppendFormField(field);
            return field;
        }

        public WField AppendHyperlink(string link, string text, HyperlinkType type)
        {
            // The HyperlinkType argument is ignored here, so every link is written as a plain
            // HYPERLINK code with the address as given. DocIO uses the type, for instance so that
            // a Bookmark link points to a place inside the document.
            var field = new WField(Document, FieldType.FieldHyperlink) { FieldCode = "HYPERLINK \"" + link + "\"", Text = text, Link = link };
            children.Add(field);
            return field;
        }

        public WField AppendField(string fieldName, FieldType fieldType)
        {
            var field = new WField(Document, fieldType) { FieldCode = fieldName.ToUpperInvariant(), Text = fieldType == FieldType.FieldPage ? "1" : string.Empty };
            children.Add(field);
            return field;
        }

        /// <summary>Adds a table of contents for the heading levels given; UpdateTableOfContents fills it.</summary>
        public TableOfContent AppendTOC(int lowerHeadingLevel, int upperHeadingLevel)
        {
            var toc = new TableOfContent(Document, lowerHeadingLevel, upperHeadingLevel);
            children.Add(toc);
            return toc;
        }

        /// <summary>
        /// Adds the text of an HTML fragment: block elements and &lt;br&gt; start new lines, the tags
        /// themselves are dropped and entities decoded.
        /// </summary>
        public void AppendHTML(string html)
        {
            // This stub keeps only the text: closing block tags and <br> become line breaks inside
            // this one paragraph, and every other tag is dropped along with its formatting. DocIO
            // instead turns the HTML into formatted paragraphs, tables and lists. For example,
            // "<p>a</p><p>b</p>" becomes "a\nb\n" after the two replacements, then the lines "a"
            // and "b", so the paragraph gets "a", a line break and "b".
            string text = Regex.Replace(html ?? string.Empty, @"<\s*(br|/p|/div|/li|/tr|/h[1-6])\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            text = WebUtility.HtmlDecode(text);
            string[] lines = text.Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    AppendBreak(BreakType.LineBreak);
                }
                AppendText(lines[i]);
            }
        }

        public void ApplyStyle(string styleName)
        {
            StyleName = styleName;
            Document?.Styles.Ensure(styleName);
        }

        public void ApplyStyle(BuiltinStyle builtinStyle)
        {
            string name = builtinStyle.ToString();
            // Word names the headings with a space before the level: "Heading 4".
            if (name.StartsWith("Heading", StringComparison.Ordinal))
                name = "Heading " + name.Substring("Heading".Length);
            ApplyStyle(name);
        }

        public IStyle GetStyle()
        {
            return Document?.Styles.FindByName(StyleName) ?? new Style(StyleName);
        }

        protected override Entity CloneImpl()
        {
            var copy = (WParagraph)MemberwiseClone();
            copy.children = Containers.CloneChildren(children, copy);
            copy.ParagraphFormat = ParagraphFormat.Clone();
            return copy;
        }

        internal override void SetDocument(WordDocument document)
        {
            Document = document;
            foreach (Entity e in children)
            {
                e.SetDocument(document);
            }
        }

        private void AppendFormField(WFormField field)
        {
            children.Add(new BookmarkStart(Document, field.Name));
            children.Add(field);
            children.Add(new BookmarkEnd(Document, field.Name));
        }

        private string NextFieldName(string prefix)
        {
            int n = 1;
            if (Document != null)
            {
                var names = Document.Bookmarks.Select(b => b.Name).ToList();
                while (names.Contains(prefix + n))
                {
                    n++;
                }
            }
            return prefix + n;
        }
    }
}

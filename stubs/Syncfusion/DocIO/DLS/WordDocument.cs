// Stand-in for Syncfusion DocIO's WordDocument (not served by NuGet): only the members this product
// calls. The document is kept as a tree of sections, paragraphs and tables; Open and Save read and
// write .docx files through DocumentFormat.OpenXml, and DocToPDFConverter renders the tree with PDFsharp.
using System;
using System.IO;
using Syncfusion.DocIO.Writer;

namespace Syncfusion.DocIO.DLS
{
    /// <summary>
    /// Holds the document as a tree that Open fills through DocxReader and Save writes as .docx,
    /// .txt or .html; unlike DocIO, it neither reads nor writes .doc, .rtf or WordML files.
    /// </summary>
    public class WordDocument : Entity, IWordDocument, IDisposable
    {
        private EntityCollection children;

        public WordDocument() : base(null)
        {
            Document = this;
            children = new EntityCollection(this);
            Styles = new StyleCollection();
            CustomDocumentProperties = new CustomDocumentProperties();
        }

        public WordDocument(Stream stream, FormatType formatType) : this()
        {
            Open(stream, formatType);
        }

        public WordDocument(string fileName) : this()
        {
            Open(fileName);
        }

        public override EntityType EntityType => EntityType.WordDocument;

        public EntityCollection ChildEntities => children;

        public EntityCollection<WSection> Sections => new EntityCollection<WSection>(children);

        public WSection LastSection => Sections.LastItem;

        public StyleCollection Styles { get; private set; }

        public CustomDocumentProperties CustomDocumentProperties { get; private set; }

        public ProtectionType ProtectionType { get; set; }

        public XHTMLValidationType XHTMLValidateOption { get; set; }

        /// <summary>All bookmarks of the document, in document order.</summary>
        public BookmarkCollection Bookmarks => new BookmarkCollection(this);

        public IWSection AddSection()
        {
            var section = new WSection(this);
            WSection last = LastSection;
            if (last != null)
            {
                section.PageSetup.CopyFrom(last.PageSetup);
            }
            children.Add(section);
            return section;
        }

        /// <summary>Makes sure that the document has a section with at least one paragraph.</summary>
        public void EnsureMinimal()
        {
            if (Sections.Count == 0)
            {
                AddSection();
            }
            if (LastSection.Paragraphs.Count == 0)
            {
                LastSection.AddParagraph();
            }
        }

        /// <summary>Fills every table of contents with the headings of the document.</summary>
        public void UpdateTableOfContents()
        {
            TocBuilder.Update(this);
        }

        public void Open(string fileName)
        {
            Open(fileName, FormatType.Automatic);
        }

        public void Open(string fileName, FormatType formatType)
        {
            using (var stream = File.OpenRead(fileName))
            {
                Open(stream, formatType);
            }
        }

        public void Open(Stream stream, FormatType formatType)
        {
            children = new EntityCollection(this);
            // FormatType.Automatic is parsed as a .docx package here, whereas DocIO detects the
            // format from the content.
            DocxReader.Read(this, stream, formatType);
        }

        public void Save(string fileName)
        {
            Save(fileName, FormatFromExtension(fileName));
        }

        public void Save(string fileName, FormatType formatType)
        {
            using (var stream = File.Create(fileName))
            {
                Save(stream, formatType);
            }
        }

        public void Save(Stream stream, FormatType formatType)
        {
            switch (formatType)
            {
                case FormatType.Txt:
                    PlainTextWriter.Write(this, stream);
                    break;
                case FormatType.Html:
                    DocHtmlWriter.Write(this, stream);
                    break;
                case FormatType.Automatic:
                case FormatType.Docx:
                case FormatType.Dotx:
                case FormatType.Word2007:
                case FormatType.Word2010:
                    DocxWriter.Write(this, stream, formatType == FormatType.Dotx);
                    break;
                default:
                    throw new NotSupportedException("The DocIO stand-in writes .docx, .dotx, .txt and .html only, not " + formatType + ".");
            }
        }

        public new WordDocument Clone()
        {
            return (WordDocument)base.Clone();
        }

        protected override Entity CloneImpl()
        {
            var copy = (WordDocument)MemberwiseClone();
            copy.Document = copy;
            copy.children = Containers.CloneChildren(children, copy);
            copy.SetDocument(copy);
            copy.Styles = Styles.Clone();
            copy.CustomDocumentProperties = CustomDocumentProperties.Clone();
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

        /// <summary>
        /// Close does nothing here, whereas DocIO's Close releases the document's resources;
        /// Dispose only calls it.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }

        private static FormatType FormatFromExtension(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".txt": return FormatType.Txt;
                case ".htm":
                case ".html": return FormatType.Html;
                case ".dotx": return FormatType.Dotx;
                case ".doc": return FormatType.Doc;
                default: return FormatType.Docx;
            }
        }
    }
}

// Stand-in for Syncfusion DocIO's WSection (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public class WSection : Entity, IWSection
    {
        private EntityCollection children;

        public WSection(IWordDocument document) : base((WordDocument)document)
        {
            children = new EntityCollection(this);
            children.Add(new WTextBody((WordDocument)document));
            HeadersFooters = new WHeadersFooters(this);
            PageSetup = new WPageSetup();
            BreakCode = SectionBreakCode.NewPage;
        }

        public override EntityType EntityType => EntityType.Section;

        public EntityCollection ChildEntities => children;

        public WTextBody Body => (WTextBody)children[0];

        public EntityCollection<WParagraph> Paragraphs => Body.Paragraphs;

        public EntityCollection<WTable> Tables => Body.Tables;

        public WPageSetup PageSetup { get; private set; }

        public SectionBreakCode BreakCode { get; set; }

        public WHeadersFooters HeadersFooters { get; private set; }

        public IWParagraph AddParagraph()
        {
            return Body.AddParagraph();
        }

        public IWTable AddTable()
        {
            return Body.AddTable();
        }

        public new WSection Clone()
        {
            return (WSection)base.Clone();
        }

        protected override Entity CloneImpl()
        {
            var copy = (WSection)MemberwiseClone();
            copy.children = Containers.CloneChildren(children, copy);
            copy.PageSetup = new WPageSetup();
            copy.PageSetup.CopyFrom(PageSetup);
            copy.HeadersFooters = HeadersFooters.CloneFor(copy);
            return copy;
        }

        internal override void SetDocument(WordDocument document)
        {
            Document = document;
            foreach (Entity e in children)
            {
                e.SetDocument(document);
            }
            HeadersFooters.Header.SetDocument(document);
            HeadersFooters.Footer.SetDocument(document);
        }
    }
}

// Stand-in for Syncfusion DocIO's WTextBody (not served by NuGet): a run of paragraphs and tables;
// only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public class WTextBody : Entity
    {
        private EntityCollection children;

        public WTextBody(WordDocument document) : base(document)
        {
            children = new EntityCollection(this);
        }

        public override EntityType EntityType => EntityType.TextBody;

        public EntityCollection ChildEntities => children;

        public EntityCollection<WParagraph> Paragraphs => new EntityCollection<WParagraph>(children);

        public EntityCollection<WTable> Tables => new EntityCollection<WTable>(children);

        public WParagraph LastParagraph => Paragraphs.LastItem;

        public IWParagraph AddParagraph()
        {
            var paragraph = new WParagraph(Document);
            children.Add(paragraph);
            return paragraph;
        }

        public IWTable AddTable()
        {
            var table = new WTable(Document);
            children.Add(table);
            return table;
        }

        protected override Entity CloneImpl()
        {
            var copy = (WTextBody)MemberwiseClone();
            copy.children = Containers.CloneChildren(children, copy);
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
    }
}

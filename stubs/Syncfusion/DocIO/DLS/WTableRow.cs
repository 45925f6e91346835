// Stand-in for Syncfusion DocIO's WTableRow (not served by NuGet): one row of a table.
namespace Syncfusion.DocIO.DLS
{
    public class WTableRow : Entity
    {
        private EntityCollection children;

        public WTableRow(IWordDocument document) : base((WordDocument)document)
        {
            children = new EntityCollection(this);
            RowFormat = new RowFormat();
        }

        public override EntityType EntityType => EntityType.TableRow;

        public EntityCollection ChildEntities => children;

        public EntityCollection<WTableCell> Cells => new EntityCollection<WTableCell>(children);

        public RowFormat RowFormat { get; set; }

        /// <summary>Row height in points; 0 lets the content decide.</summary>
        public float Height { get; set; }

        public TableRowHeightType HeightType { get; set; }

        /// <summary>A header row is repeated at the top of every page the table runs onto.</summary>
        public bool IsHeader { get; set; }

        protected override Entity CloneImpl()
        {
            var copy = (WTableRow)MemberwiseClone();
            copy.children = Containers.CloneChildren(children, copy);
            copy.RowFormat = RowFormat.Clone();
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

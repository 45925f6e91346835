// Stand-in for Syncfusion DocIO's WTable (not served by NuGet): a table of rows and cells; only the
// members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public class WTable : Entity, IWTable
    {
        private EntityCollection children;

        public WTable(IWordDocument document) : base((WordDocument)document)
        {
            children = new EntityCollection(this);
            TableFormat = new RowFormat();
        }

        public override EntityType EntityType => EntityType.Table;

        public EntityCollection ChildEntities => children;

        public EntityCollection<WTableRow> Rows => new EntityCollection<WTableRow>(children);

        public RowFormat TableFormat { get; private set; }

        public WTableCell this[int row, int column] => Rows[row].Cells[column];

        public void ResetCells(int rowCount, int columnCount)
        {
            float width = 0f;
            if (Owner is WTextBody body)
            {
                Entity section = body.Owner;
                while (section != null && !(section is WSection))
                {
                    section = section.Owner;
                }
                if (section is WSection s && columnCount > 0)
                {
                    width = s.PageSetup.ClientWidth / columnCount;
                }
            }
            ResetCells(rowCount, columnCount, null, width);
        }

        public void ResetCells(int rowCount, int columnCount, RowFormat format, float cellWidth)
        {
            children.Clear();
            if (format != null)
            {
                TableFormat = format.Clone();
            }
            for (int r = 0; r < rowCount; r++)
            {
                var row = new WTableRow(Document);
                if (format != null)
                {
                    row.RowFormat = format.Clone();
                }
                for (int c = 0; c < columnCount; c++)
                {
                    row.Cells.Add(new WTableCell(Document) { Width = cellWidth });
                }
                children.Add(row);
            }
        }

        /// <summary>Joins the cells from start to end of one row: the first starts the merge, the others continue it.</summary>
        public void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex)
        {
            WTableRow row = Rows[rowIndex];
            for (int i = startCellIndex; i <= endCellIndex; i++)
            {
                row.Cells[i].CellFormat.HorizontalMerge = i == startCellIndex ? CellMerge.Start : CellMerge.Continue;
            }
        }

        protected override Entity CloneImpl()
        {
            var copy = (WTable)MemberwiseClone();
            copy.children = Containers.CloneChildren(children, copy);
            copy.TableFormat = TableFormat.Clone();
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

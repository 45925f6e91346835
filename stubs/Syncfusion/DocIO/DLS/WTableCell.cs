// Stand-in for Syncfusion DocIO's WTableCell (not served by NuGet): one cell of a table, holding paragraphs and tables.
namespace Syncfusion.DocIO.DLS
{
    public class WTableCell : WTextBody
    {
        public WTableCell(IWordDocument document) : base((WordDocument)document)
        {
            CellFormat = new CellFormat();
        }

        public override EntityType EntityType => EntityType.TableCell;

        public CellFormat CellFormat { get; private set; }

        /// <summary>Cell width in points.</summary>
        public float Width { get; set; }

        public WTableRow OwnerRow => Owner as WTableRow;

        protected override Entity CloneImpl()
        {
            var copy = (WTableCell)base.CloneImpl();
            copy.CellFormat = CellFormat.Clone();
            return copy;
        }
    }
}

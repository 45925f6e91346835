using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using QuanoLix;

namespace PrideRen
{
    public partial class AlfaMatrix
    {
        /// <summary>The font of the items' captions and of their attribute lines; null: the renderer's font.</summary>
        public Font ItemFont { get; set; }
        public Font AttributeFont { get; set; }

        /// <summary>
        /// Whether a row grows to fit the indicators of its items (the default), and whether the
        /// indicators stand at the bottom of an item rather than beside its caption.
        /// </summary>
        public bool AutoExtendHeightForIndicators { get; set; } = true;
        public bool IndicatorsAlwaysBottom { get; set; }

        /// <summary>
        /// Writes the matrix as one Matrix element (its row and column count) holding its cells and
        /// then its items, each item once, in the form the cells and items read back.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement("Matrix");
            writer.WriteAttributeString("Rows", XmlConvert.ToString(RowCount));
            writer.WriteAttributeString("Cols", XmlConvert.ToString(ColCount));
            List<AlfaMatrixItem> items = new List<AlfaMatrixItem>();
            HashSet<AlfaMatrixItem> written = new HashSet<AlfaMatrixItem>();
            for (int row = 0; row < RowCount; row++)
            {
                for (int col = 0; col < ColCount; col++)
                {
                    AlfaMatrixCell cell = GetCell(row, col);
                    cell.WriteXml(writer);
                    for (int i = 0; i < cell.Items.Count; i++)
                    {
                        if (written.Add(cell.Items[i]))
                            items.Add(cell.Items[i]);
                    }
                }
            }
            foreach (AlfaMatrixItem item in items)
                item.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}

using System.Drawing;

namespace AlfaCore
{
    public partial class AlfaDataSetRow
    {
        /// <summary>
        /// The colour written in cell iCol, or null when the cell holds none (the portfolio labels
        /// then keep no colour of their own for that part).
        /// </summary>
        public Color? GetColorNullable(int iCol)
        {
            Color color = GetCellColor(iCol);
            return color.IsEmpty ? (Color?)null : color;
        }

        /// <summary>The colour written in cell iCol; Color.Empty when the cell holds none or no colour can be read from it.</summary>
        public Color GetColorValueSafe(int iCol)
        {
            return GetCellColor(iCol);
        }
    }
}

using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDataSetRow
    {
        /// <summary>
        /// Appends every row of aRows as a child, in order, as AddRow does.
        /// </summary>
        public void AddRows(AlfaDataSetRowArray aRows)
        {
            if (aRows == null)
                return;
            for (int i = 0; i < aRows.Count; i++)
                AddRow(aRows[i]);
        }

        /// <summary>
        /// The row's reference with the texts of the columns aCols, joined by aSep, as its image.
        /// </summary>
        public AlfaRefImage GetRefImage(AlfaIntArray aCols, string aSep, bool bGetTranslated)
        {
            return new AlfaRefImage(reference, Image(aCols, aSep, bGetTranslated));
        }
    }
}

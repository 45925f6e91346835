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

        /// <summary>
        /// The current user's rights on the row's object, as the editor that lists the rows looked them up;
        /// Unknown until it sets them.
        /// </summary>
        public AccessRights Rights { get; set; }

        /// <summary>
        /// Gives the row the level below its Parent (0 without one) and its descendants the
        /// following levels, after the row was moved under another parent.
        /// </summary>
        public void SetRowLevel()
        {
            EnumerateLevels(Parent == null ? 0 : Parent.Level + 1);
        }
    }
}

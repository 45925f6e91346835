namespace AlfaCore
{
    public partial class AlfaDataSetRowArray
    {
        /// <summary>True when the rows are null or hold no row (like AlfaRefArray.IsNullOrEmpty).</summary>
        public static bool IsNullOrEmpty(AlfaDataSetRowArray aRows)
        {
            return aRows == null || aRows.Count == 0;
        }
    }
}

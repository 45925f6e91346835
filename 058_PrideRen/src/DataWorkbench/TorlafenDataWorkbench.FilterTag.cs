namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        /// <summary>
        /// Placeholder written into the WHERE clause of the row filter queries (roles, generic
        /// attributes, indicators); it is replaced by the combined filter conditions before the
        /// query runs. It must not occur in any real SQL text.
        /// </summary>
        internal const string FilterToReplaceTag = "#DWB_FILTER_TO_REPLACE#";
    }
}

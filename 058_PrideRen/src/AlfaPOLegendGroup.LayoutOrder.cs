namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>
        /// The order in which the items fill the ColumnCount columns: Horizontal row by row (items
        /// side by side), Vertical column by column (items one below the other).
        /// </summary>
        public AlfaPOLegendLayoutType Layout { get; set; } = AlfaPOLegendLayoutType.Horizontal;
    }
}

namespace PrideRen
{
    public partial class AlfaPOLegend
    {
        /// <summary>
        /// How the groups are placed: Vertical stacks them top to bottom, Horizontal side by side.
        /// </summary>
        public AlfaPOLegendLayoutType Layout { get; set; } = AlfaPOLegendLayoutType.Vertical;
    }
}

namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>
        /// A presentation object shown as an item of the legend (e.g. a legend diagram of its own),
        /// without a text.
        /// </summary>
        public AlfaPOLegendItem CreatePObject(AlfaPresentationObject aPObject)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.PObject);
            item.PObject = aPObject;
            return Add(item, "");
        }
    }
}

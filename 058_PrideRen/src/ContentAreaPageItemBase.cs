/*
 * Common base of page items, carrying the caption and id copied from a menu button.
 */
namespace PrideRen
{
    public class ContentAreaPageItemBase : ContentAreaEntityBase
    {
        public string Caption { get; set; } = string.Empty;
        public string Id { get; set; } = string.Empty;

        public ContentAreaPageItemBase(AlfaPresentationManager aPm) : base(aPm)
        {
        }
    }

}

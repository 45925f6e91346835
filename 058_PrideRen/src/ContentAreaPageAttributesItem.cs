/*
 * A page item type with no members beyond those of ContentAreaPageItemBase.
 */
namespace PrideRen
{
    internal class ContentAreaPageAttributesItem : ContentAreaPageItemBase
    {
        internal ContentAreaPageAttributesItem(AlfaPresentationManager aPm) : base(aPm)
        {
        }
    }
}

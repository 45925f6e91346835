/*
 * The page item that ContentAreaFactory creates for each child menu item.
 */
namespace PrideRen
{
    internal class ContentAreaPageViewItem : ContentAreaPageItemBase
    {
        internal ContentAreaPageViewItem(AlfaPresentationManager aPm) : base(aPm)
        {
        }
    }
}

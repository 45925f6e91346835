using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// The view that stands for a content area item while the content area is open in the content
    /// area designer: it creates no content of its own (the designer creates the views of all items
    /// at once) and only keeps the button of the item it belongs to and the item's persistent name.
    /// </summary>
    public class CA_DesignerView : AlfaView
    {
        public CA_DesignerView(AlfaModelSource aMS, string anId) : base(aMS, anId)
        {
        }

        /// <summary>
        /// The content area item button this designer view is attached to.
        /// </summary>
        public AlfaButton AttachedCaDesignerButton { get; set; }

        /// <summary>
        /// The persistent key of the content area item (see ObjectViewRuntimeTagOptions.PersistentNameForContentArea).
        /// </summary>
        public string PersistentNameForContentArea { get; set; } = string.Empty;
    }
}

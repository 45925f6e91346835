namespace PrideRen
{
    public partial class AlfaPresentationObject
    {
        /// <summary>
        /// The client shows a preview of an item's object in a popup (selectors and lists set it).
        /// </summary>
        public bool ShowPreviewPopup { get; set; }

        /// <summary>
        /// The instance that holds the object's context variables (CreateContextInstance); null
        /// when its class has none.
        /// </summary>
        public AlfaCore.AlfaInstance ContextInstance
        {
            get { return contextInstance; }
        }
    }
}

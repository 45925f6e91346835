namespace PrideRen.PresentationEventHandlers
{
    public partial class AlfaPresentationHandler
    {
        /// <summary>
        /// Constructs a handler that has no presentation object yet; it is set later through
        /// PresentationObject. Inferred from the handlers that pass only the manager to base().
        /// </summary>
        /// <param name="aMngr"></param>
        public AlfaPresentationHandler(AlfaPresentationManager aMngr) : this(aMngr, null)
        {
        }
    }
}

namespace PrideRen
{
    public partial class AlfaPresentationObject
    {
        /// <summary>
        /// The action (button, reference, result files, tag) that this object is executing at the
        /// moment; the editors opened by that action read it from their activator.
        /// </summary>
        public AlfaActionInfo CurrentActionInfo { get; set; }
    }
}

namespace AlfaCore
{
    public partial class AlfaLicenseValidationState
    {
        /// <summary>
        /// A new state that holds no check yet (Result None); each read gives its own instance, so
        /// a holder that fills it in changes no one else's state.
        /// </summary>
        public static AlfaLicenseValidationState NONE => new AlfaLicenseValidationState();
    }
}

namespace MibeNor.Model.Authentication
{
    /// <summary>
    /// Returned by an external signon module
    ///
    /// </summary>
    public class WindowsSSORequestModel : SSORequestModel
    {
        /// <summary>
        /// Event type names for Windows sign-on and sign-off.
        /// </summary>
        public const string WindowsSignOnLoginEventType = "WindowsSignOnLogin";
        public const string WindowsLogOffEventType = "WindowsSignOnLogout";
    }
}

namespace PrideRen.Infrastructure
{
    /// <summary>
    /// Messages of the errors the session infrastructure throws as <c>AlfaException</c>s.
    /// Inferred from DistributedSessionsCache, which throws ERR_SESS_FAIL_VALIDATION when a
    /// browser's session ID is expired or not one of that browser's sessions; AlfaError has no
    /// session code, so the constant is the message itself.
    /// </summary>
    public static class BizAttachedFrameworkErrors
    {
        /// <summary>
        /// The session ID the request carries could not be validated for this browser.
        /// </summary>
        public const string ERR_SESS_FAIL_VALIDATION = "The session could not be validated. Please log in again.";
    }
}

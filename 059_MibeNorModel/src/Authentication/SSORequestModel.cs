#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Authentication
{
    /// <summary>
    /// Returned by an external signon module
    /// </summary>
    public class SSORequestModel
    {
        /// <summary>
        /// Who requested to sign in
        /// </summary>
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// URL to return to after the sign on
        /// </summary>
        public string ReturnUrl { get; set; } = string.Empty;

        /// <summary>
        /// A string identifying the browser as an invariant of subsequent AuthnRequest messages
        /// </summary>
        /// <remarks>
        /// This value should not be altered when ISSUING a SingleStepOut AuthnRequest messages with SignOutInProgress property set to true
        /// </remarks>
        public string UniqueBrowserID { get; set; } = string.Empty;

        /// <summary>
        /// Extra query parameters. Starts empty, never null.
        /// </summary>
        public Dictionary<string, string> dtQueryParams { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Whether a sign-out is in progress. UniqueBrowserID must then stay unchanged.
        /// </summary>
        public bool SignOutInProgress { get; set; }
    }

}

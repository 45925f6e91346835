#region Using directives

using System.Collections.Generic;

#endregion Using directives

namespace MibeNor.Model.Common
{
    /// <summary>
    /// Describes an action to run on the client after a server response.
    /// </summary>
    public class ClientSideActionModel
    {
        /// <summary>
        /// Gets or sets a type for this action. A type is the same as a corresponding EventAttribute workbench name but with preceding "client:" prefix
        /// </summary>
        public string ActionType { get; set; }
        /// <summary>
        /// Arguments for the action method of the type
        /// </summary>
        public IDictionary<string, object> Arguments { get; set; }
        /// <summary>
        /// Whether to close the Application view, which initiates the client action after finalizing the action method
        /// </summary>
        public bool? CloseViewAfterExecution { get; set; }
    }
}

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// Denotes the meta context which is used to create /edit or transition issues.
    /// </summary>
    public enum FieldMetaType
    {
        /// <summary>
        /// Denotes default empty value.
        /// </summary>
        None = 0,

        /// <summary>
        /// Denotes meta context for issue creation. (Represents all those fields for which values can be provided in REST API request for issue creation)
        /// </summary>
        Create = 1,

        /// <summary>
        /// Denotes meta context for issue edit. (Represents all those fields for which values can be provided in REST API request for issue edit)
        /// </summary>
        Edit = 2,

        /// <summary>
        /// Denotes meta context for issue transition. (Represents all those fields for which values can be provided in REST API request for issue transition)
        /// </summary>
        Transition = 3
    }
}

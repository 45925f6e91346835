namespace Briritor.Extensions.APIPortalInterface
{
    /// <summary>
    /// This class holds related constants for the assistant.
    /// </summary>
    public class APIPortal_Assistant
    {
        /// <summary>
        /// These are the keys used to store the assistant's selected values on the view's base
        /// reference.
        /// </summary>
        public const string Connection = "Connection";
        public const string DataConnections = "DataConnections";
    }
}

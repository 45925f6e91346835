using QuanoLix;

namespace AlfaCore.Rest
{
    /// <summary>
    /// API is fixed at zero. The other values follow in order.
    /// </summary>
    public enum RestEndPoints
    {
        API = 0,
        Licensing,
        Monitoring,
        Internal,
        Teams,
        /// Names that the callers use for the end points (API is the general one, the default).
        All = API, briritor = API, DEFAULT = API, GUI = API, ApiV2 = API,
        MonitorAPI_v10_15 = Monitoring, BookmarkAttributesAPI_v10_15 = Teams, ALFASERVICE = Internal,
    }
}

namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Mode of the Application Runtime Model
    /// </summary>
    public enum RuntimeMode
    {
        /// <summary>
        /// Standard and Full share the value 1. They are the same value, so ToString or a switch
        /// cannot tell them apart.
        /// </summary>
        View = 0,
        Standard = 1,
        Full = 1,
        Design = 2,
        DevelopMV = 3,
        WorkStation = 4,
        UserMode = 5,
        ManagementApplication = 6,
        Development = 7,
        /// Hosting modes of their own that the session manager builders set and test (new values).
        Integrated = 9, WindowsService = 10, WebService = 11, Client = 12, Server = 13,
    }
}

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// A tracker project within a data connection.
    /// </summary>
    public class ProjectInDataConn
    {
        public string DataConnectionName { get; set; }

        public string JiraProjectIdOrKey { get; set; }
    }
}

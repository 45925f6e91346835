namespace Briritor.Extensions.CommandCentralDataImport
{
    /// <summary>
    /// One Command Central server connection of the import configuration; ImportContext takes its
    /// settings from here.
    /// </summary>
    public class DataConnection
    {
        public string Name { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Absolute URL of the server, e.g. "https://cce-host:8091".
        /// </summary>
        public string ServerUrl { get; set; }

        public string ServerCertificatePath { get; set; }

        /// <summary>
        /// Items per page; zero or less asks for the full list.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Directory where the server replies are saved before they are parsed.
        /// </summary>
        public string BriritorTempDir { get; set; }
    }
}

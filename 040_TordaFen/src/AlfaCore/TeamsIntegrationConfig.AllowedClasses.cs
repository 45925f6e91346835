namespace AlfaCore
{
    public partial class TeamsIntegrationConfig
    {
        /// <summary>
        /// The classes (comma-separated names) whose objects may be linked to Teams, read from the
        /// configuration's AllowedClasses attribute.
        /// </summary>
        public string AllowedClasses { get; set; } = "";
    }
}

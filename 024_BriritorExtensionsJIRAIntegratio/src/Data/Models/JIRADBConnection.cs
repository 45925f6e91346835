using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.JIRAIntegration.Data.Models
{
    /// <summary>
    /// An integration connection of the repository: the tracker data connection it uses, the
    /// pattern classes of its three levels (project, version, component) with their stereotypes and
    /// object filter reports, and the class properties that hold the linked tracker keys and names.
    /// A new instance, not yet read from the repository, has no reference and empty lists.
    /// </summary>
    public class JIRADBConnection
    {
        public AlfaReference Reference { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Name of the tracker data connection of the integration configuration.
        /// </summary>
        public string DataConnection { get; set; } = string.Empty;

        public string ProjectFilter { get; set; } = string.Empty;

        public string Level1PatternClass { get; set; } = string.Empty;
        public AlfaStrArray Level1ProjectStereotypes { get; set; } = new AlfaStrArray();
        public AlfaStrArray Level1PatternClassStereotypes { get; set; } = new AlfaStrArray();
        public string Level1ObjectFilterReport { get; set; } = string.Empty;

        public string Level2PatternClass { get; set; } = string.Empty;
        public AlfaStrArray Level2ProjectStereotypes { get; set; } = new AlfaStrArray();
        public AlfaStrArray Level2PatternClassStereotypes { get; set; } = new AlfaStrArray();
        public string Level2ObjectFilterReport { get; set; } = string.Empty;

        public string Level3PatternClass { get; set; } = string.Empty;
        public AlfaStrArray Level3ProjectStereotypes { get; set; } = new AlfaStrArray();
        public AlfaStrArray Level3PatternClassStereotypes { get; set; } = new AlfaStrArray();
        public string Level3ObjectFilterReport { get; set; } = string.Empty;

        public string ProjectIDClassProperty { get; set; } = string.Empty;
        public string ProjectKeyClassProperty { get; set; } = string.Empty;
        public string ProjectNameClassProperty { get; set; } = string.Empty;

        public string VersionIDClassProperty { get; set; } = string.Empty;
        public string VersionNameClassProperty { get; set; } = string.Empty;
        public string SyncVersionNameClassProperty { get; set; } = string.Empty;

        public string ComponentIDClassProperty { get; set; } = string.Empty;
        public string ComponentNameClassProperty { get; set; } = string.Empty;
        public string SyncComponentNameClassProperty { get; set; } = string.Empty;

        /// <summary>
        /// Event templates registered for an object when it is synchronized with the tracker data.
        /// </summary>
        public AlfaStrArray SyncEventTemplates { get; set; } = new AlfaStrArray();
    }
}

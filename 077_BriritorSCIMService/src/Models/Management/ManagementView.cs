using Briritor.SCIM.Service.Code.HostedServices.ScimSynchronisationService;

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>
    /// What the management page shows: the synchronisation switches and schedule, the user and group
    /// mappings and the token form.
    /// </summary>
    public class ManagementView
    {
        public bool IsSynchronizationEnabled { get; set; }
        public bool IsUserNameMigrationEnabled { get; set; }
        public ExecutionAlignment ScheduledExecution { get; set; }
        public MappingsConfigurationViewModel Mapping { get; set; } = new MappingsConfigurationViewModel();
        public GroupMappingsViewModel GroupMappings { get; set; } = new GroupMappingsViewModel();
        public GenerateTokenViewModel GenerateToken { get; set; } = new GenerateTokenViewModel();
    }
}

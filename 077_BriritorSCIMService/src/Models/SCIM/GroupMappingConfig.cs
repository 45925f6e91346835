namespace Briritor.SCIM.Service.Models.SCIM
{
    /// <summary>A SCIM group and the Briritor profile its members get, when enabled.</summary>
    public class GroupMappingConfig
    {
        public bool Enabled { get; set; }
        public string ScimGroup { get; set; } = "";
        public string AlfaProfile { get; set; } = "";
    }
}

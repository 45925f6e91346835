namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>
    /// One user property's mapping as the management page shows and edits it: the Briritor column it
    /// goes to, whether it is synchronised, and its type by name.
    /// </summary>
    public class MappingViewModel
    {
        public string MappingName { get; set; } = "";
        public bool Enabled { get; set; }
        public string BriritorColumn { get; set; } = "";
        public string Type { get; set; } = "";
    }
}

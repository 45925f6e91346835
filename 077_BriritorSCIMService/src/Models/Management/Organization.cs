namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's Organization.</summary>
    public class Organization : MappingViewModel
    {
    }
}

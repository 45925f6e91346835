namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's DisplayName.</summary>
    public class DisplayName : MappingViewModel
    {
    }
}

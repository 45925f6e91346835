namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's Division.</summary>
    public class Division : MappingViewModel
    {
    }
}

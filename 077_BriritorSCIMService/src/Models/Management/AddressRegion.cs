namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's AddressRegion.</summary>
    public class AddressRegion : MappingViewModel
    {
    }
}

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's AddressPostalCode.</summary>
    public class AddressPostalCode : MappingViewModel
    {
    }
}

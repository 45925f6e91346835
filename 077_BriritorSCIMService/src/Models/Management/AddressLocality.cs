namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's AddressLocality.</summary>
    public class AddressLocality : MappingViewModel
    {
    }
}

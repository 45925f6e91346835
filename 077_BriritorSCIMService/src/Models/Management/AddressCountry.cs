namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's AddressCountry.</summary>
    public class AddressCountry : MappingViewModel
    {
    }
}

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's AddressStreet.</summary>
    public class AddressStreet : MappingViewModel
    {
    }
}

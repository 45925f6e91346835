namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's AddressFormatted.</summary>
    public class AddressFormatted : MappingViewModel
    {
    }
}

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's PhoneNumber.</summary>
    public class PhoneNumber : MappingViewModel
    {
    }
}

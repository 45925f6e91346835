namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's UserType.</summary>
    public class UserType : MappingViewModel
    {
    }
}

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's Active.</summary>
    public class Active : MappingViewModel
    {
    }
}

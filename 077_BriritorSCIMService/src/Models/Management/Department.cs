namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's Department.</summary>
    public class Department : MappingViewModel
    {
    }
}

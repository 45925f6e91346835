namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's EmployeeNumber.</summary>
    public class EmployeeNumber : MappingViewModel
    {
    }
}

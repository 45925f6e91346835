namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's CostCenter.</summary>
    public class CostCenter : MappingViewModel
    {
    }
}

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>The mapping of the SCIM user's Title.</summary>
    public class Title : MappingViewModel
    {
    }
}

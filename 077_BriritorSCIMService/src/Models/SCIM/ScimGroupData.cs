using System.ComponentModel.DataAnnotations;

namespace Briritor.SCIM.Service.Models.SCIM
{
    /// <summary>A row of the service's ScimGroupData table.</summary>
    public class ScimGroupData
    {
        [Key]
        public int Id { get; set; }
    }
}

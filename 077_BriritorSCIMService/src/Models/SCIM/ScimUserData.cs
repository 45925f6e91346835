using System.ComponentModel.DataAnnotations;

namespace Briritor.SCIM.Service.Models.SCIM
{
    /// <summary>A row of the service's ScimUserData table.</summary>
    public class ScimUserData
    {
        [Key]
        public int Id { get; set; }
    }
}

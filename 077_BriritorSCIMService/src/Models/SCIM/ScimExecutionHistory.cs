using System.ComponentModel.DataAnnotations;

namespace Briritor.SCIM.Service.Models.SCIM
{
    /// <summary>A row of the service's ScimExecutionHistory table.</summary>
    public class ScimExecutionHistory
    {
        [Key]
        public int Id { get; set; }
    }
}

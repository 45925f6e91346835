using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>A Briritor profile that a SCIM group may be mapped to.</summary>
    [Table("ALFAPROFILES")]
    public class AlfaProfiles
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [StringLength(128)]
        public string ProfileName { get; set; } = "";
    }
}

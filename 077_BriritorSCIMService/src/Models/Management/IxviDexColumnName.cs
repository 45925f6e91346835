using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Briritor.SCIM.Service.Models.Management
{
    /// <summary>A Briritor column (technical name) that a mapping may write to.</summary>
    [Table("IXVIDEXCOLUMNNAMES")]
    public class IxviDexColumnName
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [StringLength(128)]
        public string TechName { get; set; } = "";
    }
}

/*
 * Maps a row of the SCIMGROUPS table: a database-generated integer key and a group name, with
 * identical JSON names under both serializers.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Briritor.SCIM.Service.Models.Management
{
    [Table("SCIMGROUPS")]
    public class ScimGroups
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [JsonProperty("Id")]
        [JsonPropertyName("Id")]
        public int Id { get; set; }

        /// <summary>
        /// EF Core also takes the 128-character cap as the column's maximum length.
        /// </summary>
        [JsonProperty("GroupName")]
        [JsonPropertyName("GroupName")]
        [StringLength(128)]
        public string GroupName { get; set; } = "";
    }
}

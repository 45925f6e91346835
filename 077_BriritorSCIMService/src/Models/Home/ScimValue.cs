/*
 * Pairs a name with an integer count, read and written by Newtonsoft.Json under the keys "Count"
 * and "Name".
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Briritor.SCIM.Service.Models.Home
{
    public class ScimValue
    {
        [JsonProperty("Count")]  
        public int Count { get; set; }

        [JsonProperty("Name")]        
        public string Name { get; set; } = string.Empty;
    }
}

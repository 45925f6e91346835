/*
 * Newtonsoft.Json maps each property to the JSON key of the same name; isOrQuery is text, not a
 * boolean.
 */
namespace Briritor.Extensions.webMethodsIS
{
    using Newtonsoft.Json;

    public class Field
    {
        [JsonProperty("fieldName")]
        public string fieldName { get; set; }

        [JsonProperty("isOrQuery")]
        public string isOrQuery { get; set; }
    }
}

/*
 * Carries the preprocessing settings nested inside DocType. The first five JSON keys end in a
 * question mark, so JsonProperty maps them to plain property names, while the DocType-suffixed
 * keys map unchanged. Every value except dupCheckSvc is a string, so the text is kept as sent.
 */
namespace Briritor.Extensions.webMethodsTN
{
    public class PreProcessingFlags
    {
        [Newtonsoft.Json.JsonProperty("verify?")]
        public string verify { get; set; }
        [Newtonsoft.Json.JsonProperty("validate?")]
        public string validate { get; set; }
        [Newtonsoft.Json.JsonProperty("persist?")]
        public string persist { get; set; }
        [Newtonsoft.Json.JsonProperty("unique?")]
        public string unique { get; set; }
        [Newtonsoft.Json.JsonProperty("persistOption?")]
        public string persistOption { get; set; }
        [Newtonsoft.Json.JsonProperty("verifyDocType")]
        public string verifyDocType { get; set; }
        [Newtonsoft.Json.JsonProperty("validateDocType")]
        public string validateDocType { get; set; }
        [Newtonsoft.Json.JsonProperty("persistDocType")]
        public string persistDocType { get; set; }
        [Newtonsoft.Json.JsonProperty("uniqueDocType")]
        public string uniqueDocType { get; set; }
        [Newtonsoft.Json.JsonProperty("persistOptionDocTypes")]
        public string persistOptionDocTypes { get; set; }
        /// <summary>
        /// Typed object, so the value can arrive in any JSON shape, including null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("dupCheckSvc")]
        public object dupCheckSvc { get; set; }
    }
}

/*
 * Holds the RequiredAttribs object that DocType nests: three string fields read and written under
 * JSON keys identical to their names.
 */
namespace Briritor.Extensions.webMethodsTN
{
    public class RequiredAttribs
    {
        [Newtonsoft.Json.JsonProperty("SenderID")]
        public string SenderID { get; set; }
        [Newtonsoft.Json.JsonProperty("ReceiverID")]
        public string ReceiverID { get; set; }
        [Newtonsoft.Json.JsonProperty("DocumentID")]
        public string DocumentID { get; set; }
    }
}

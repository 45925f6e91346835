/*
 * Groups a list of full DocType records with the string values typeId, DocTypeID, inString and
 * delim and a string list valueList. Each one is mapped to a JSON key of the same name.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsTN
{
    public class DocumentTypes
    {
        [Newtonsoft.Json.JsonProperty("typeId")]
        public string typeId { get; set; }
        [Newtonsoft.Json.JsonProperty("DocTypes")]  
        public List<DocType> DocTypes { get; set; }
        [Newtonsoft.Json.JsonProperty("inString")]
        public string inString { get; set; }
        [Newtonsoft.Json.JsonProperty("delim")]
        public string delim { get; set; }
        [Newtonsoft.Json.JsonProperty("DocTypeID")]
        public string DocTypeID { get; set; }
        [Newtonsoft.Json.JsonProperty("valueList")]
        public List<string> valueList { get; set; }
    }
}

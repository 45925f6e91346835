/*
 * Data-transfer types for the v2 REST layer, turned to and from JSON by Newtonsoft.Json.
 * RestObject carries an object's class name, reference string, id and values, plus nested objects,
 * per-culture translations and generic attributes. Its JsonIgnore fields hold in-process model
 * data that never enters the JSON. Properties marked NullValueHandling.Ignore are left out of the
 * output when null. The request and response types add paths, file lists and export results to
 * base classes defined elsewhere.
 */
using System.Globalization;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.Rest.v1;

namespace AlfaCore.Rest.v2
{
    #region Data objects

    /// <summary>
    /// The collection properties start as empty instances, so NullValueHandling.Ignore drops them
    /// only if code sets them to null; an untouched Values is written as an empty object, not
    /// omitted.
    /// </summary>
    public class RestObject
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ClassName { get; set; }

        [JsonIgnore]
        public AlfaClass Class;
        [JsonIgnore]
        public AlfaReference Reference = AlfaReference.Empty;
        [JsonIgnore]
        public Hashtable Properties;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RefStr { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LastUpdate { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IDictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Has no per-property null handling, so a null NestedObjects follows the serializer's own
        /// settings instead of being skipped like its neighbours.
        /// </summary>
        public IDictionary<string, List<RestObject>> NestedObjects { get; set; } = new Dictionary<string, List<RestObject>>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PropertiesExcludedFromAutoTranslation { get; set; } = new List<string>();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PropertiesNotExcludedFromAutoTranslation { get; set; } = new List<string>();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<RestValueTrans> Translations { get; set; } = new List<RestValueTrans>();
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<RestGenericAttribute> GenericAttributes { get; set; } = new List<RestGenericAttribute>(); 
    }

    public class RestRelation
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FromRef { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FromId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Property { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ToRef { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ToId { get; set; }
    }

    public class RestValueTrans
    {
        /// <summary>
        /// Defaults to the invariant culture's IETF tag when no culture is assigned.
        /// </summary>
        public string DataCulture { get; set; } = CultureInfo.InvariantCulture.IetfLanguageTag;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> AutoTranslatedValues { get; set; } = new List<string>();
        public IDictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }

    public class RestGenericAttribute
    {
        /// <summary>
        /// Defaults to an empty string, so RefStr is always present in the JSON.
        /// </summary>
        public string RefStr { get; set; } = "";
        public IDictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
        /// <summary>
        /// Unlike RestObject's lists, these two have no initializer, so they stay null and are
        /// omitted from the JSON until assigned.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PropertiesExcludedFromAutoTranslation { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> PropertiesNotExcludedFromAutoTranslation { get; set; }
        public List<RestValueTrans> Translations { get; set; } = new List<RestValueTrans>();
    }

    #endregion

    #region requests

    public class RestAdifExportResponse : RestAdifResponse
    {
        public string ExportFile = "";
    }

    public class RestIDocFileListRequest : RestRequestBase
    {
        public RestIDocFileListRequest() { }

        public string Path = "";
    }

    public class RestIDocFileListResponse : RestResponseBase
    {
        public RestIDocFileListResponse()
        {
        }

        /// <summary>
        /// Starts empty, so a response with no files serializes Files as an empty array.
        /// </summary>
        public List<RestIDocFileInfo> Files = new();
    }

    public class RestVarListRequest : RestRequestBase
    {
        /// <summary>
        /// JsonIgnore keeps FileName out of the request body, so it is never read from incoming
        /// JSON and is set only in process.
        /// </summary>
        [JsonIgnore]
        public string FileName = "";
    }

    #endregion
}

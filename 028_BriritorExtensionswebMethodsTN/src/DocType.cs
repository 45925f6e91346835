/*
 * Describes one document type record read from and written to JSON through Newtonsoft.Json. It
 * nests a PreProcessingFlags object and a RequiredAttribs object, and it inherits ConnectionInfo,
 * so any public properties of that base class are serialized alongside these. Each JsonProperty
 * attribute sets the JSON key apart from the C# name, which lets keys that are not legal
 * identifiers map to ordinary properties.
 */
using Newtonsoft.Json;
using System;

namespace Briritor.Extensions.webMethodsTN
{
    public class DocType : ConnectionInfo
    {
        [Newtonsoft.Json.JsonProperty("TypeID")]
        public string TypeID { get; set; }
        [Newtonsoft.Json.JsonProperty("TypeName")]
        public string TypeName { get; set; }
        [Newtonsoft.Json.JsonProperty("TypeDescription")]
        public string TypeDescription { get; set; }
        /// <summary>
        /// The key "Deleted?" contains a question mark, so it cannot be a property name and is
        /// bound to Deleted here. The plain "Deleted" key below maps to a separate property, and a
        /// payload may fill either one, both or neither.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Deleted?")]
        public string Deleted { get; set; }
        [Newtonsoft.Json.JsonProperty("Deleted")]
        public string isDeleted { get; set; }
        [Newtonsoft.Json.JsonProperty("LastModified")]
        public string LastModified { get; set; }
        [Newtonsoft.Json.JsonProperty("PreProcessingFlags")]
        public PreProcessingFlags PreProcessingFlags { get; set; }
        [Newtonsoft.Json.JsonProperty("RequiredAttribs")]
        public RequiredAttribs RequiredAttribs { get; set; }
        [Newtonsoft.Json.JsonProperty("VERSION_NO")]
        public string VERSION_NO { get; set; }
        [Newtonsoft.Json.JsonProperty("Hidden")]
        public string Hidden { get; set; }
        [Newtonsoft.Json.JsonProperty("SenderFromSession")]
        public string SenderFromSession { get; set; }
        [Newtonsoft.Json.JsonProperty("Routing")]
        public string Routing { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMMonitorableDoctype")]
        public string BAMMonitorableDoctype { get; set; }
        /// <summary>
        /// The BAM properties and SubDocTypeID are typed object, so any JSON shape that arrives is
        /// kept as read, whether it is a string, a number, an object, an array or null. Code that
        /// reads them must check the runtime type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BAMMonitoringAttributes")]
        public object BAMMonitoringAttributes { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMEventMap")]
        public object BAMEventMap { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMAction")]
        public object BAMAction { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMEventMapName")]
        public object BAMEventMapName { get; set; }
        [Newtonsoft.Json.JsonProperty("SubDocTypeID")]
        public object SubDocTypeID { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMAttrListEventOption")]
        public object BAMAttrListEventOption { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMDocTypeMapping")]
        public object BAMDocTypeMapping { get; set; }
        [Newtonsoft.Json.JsonProperty("BAMDocTypeDependency")]
        public object BAMDocTypeDependency { get; set; }
        [Newtonsoft.Json.JsonProperty("Type")]
        public string Type { get; set; }
    }
}

/*
 * Holds a list of document type summaries together with a count. No JsonProperty attributes are
 * used, so the JSON keys are the property names, and Newtonsoft.Json matches them
 * case-insensitively when reading.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsTN
{
    /// <summary>
    /// This class sits in the same namespace as its users, so there the bare name Type resolves to
    /// it rather than to System.Type, even with using System.
    /// </summary>
    public class Type
    {
        public string TypeID { get; set; }
        public string TypeName { get; set; }
        public string TypeDescription { get; set; }
        public string LastModified { get; set; }
        public string Deleted { get; set; }
    }

    public class DocumentQuery
    {
        public List<Type> types { get; set; }
        /// <summary>
        /// typeCount is set separately from types, so nothing keeps it equal to types.Count.
        /// </summary>
        public int typeCount { get; set; }
    }
}

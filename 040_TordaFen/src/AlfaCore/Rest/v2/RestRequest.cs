using System.Collections.Generic;
using Newtonsoft.Json;
using QuanoLix;

namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Body of a REST call on objects: read them by references or through a report, or write
    /// (create/update/delete) objects and relations.
    /// </summary>
    public class RestRequest
    {
        /// <summary>
        /// Data culture (culture id) in which the values are read and written; -1 keeps the
        /// current one.
        /// </summary>
        public int Language { get; set; } = -1;

        /// <summary>
        /// References of the objects to read or delete, as reference strings.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Refs { get; set; } = new List<string>();

        /// <summary>
        /// Name of the report to execute.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Report { get; set; }

        /// <summary>
        /// Report parameter values by parameter name.
        /// </summary>
        public Dictionary<string, object> ReportArgs { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Result shape of the report, a name of ReportResultType (References, Objects, DataSet).
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ReportResult { get; set; }

        /// <summary>
        /// Maximal number of data set rows in the answer; 0 or less takes the default portion.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Index of the first data set row in the answer.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// When true, undefined values are written into the answer as null.
        /// </summary>
        public bool WriteEmptyValues { get; set; }

        public List<RestObject> Objects { get; set; } = new List<RestObject>();

        public List<RestRelation> Relations { get; set; } = new List<RestRelation>();

        /// <summary>
        /// The references of Refs; strings that are no reference are left out.
        /// </summary>
        public AlfaRefArray GetReferences()
        {
            AlfaRefArray refs = new AlfaRefArray();
            if (Refs == null)
                return refs;
            for (int i = 0; i < Refs.Count; i++)
            {
                if (AlfaReference.TryParse(Refs[i], out AlfaReference aRef))
                    refs.Add(aRef);
            }
            return refs;
        }
    }
}

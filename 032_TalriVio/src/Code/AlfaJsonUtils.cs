/*
 * Serializes any object to indented JSON text with Newtonsoft.Json, using one of two settings that
 * differ only in whether type metadata is written. Reference loops are skipped rather than raising
 * an error, and null properties can be left out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalriVio.Code
{
    public static class AlfaJsonUtils
    {
        /// <summary>
        /// Serializae object
        /// </summary>
        /// <param name="anObj">Object to serialize</param>
        /// <param name="bWriteEmptyValues">False: Do not include empty values in serialized JSON document</param>
        /// <param name="bIncludeObjectType">True: Add metadata to json</param>
        /// <returns>JSON document</returns>
        public static string SerializeObject(object anObj, bool bWriteEmptyValues = false, bool bIncludeObjectType = false)
        {
            // Only null-valued properties are affected: Ignore leaves them out of the output,
            // while empty strings or empty collections are still written.
            var nullValueHandling = bWriteEmptyValues ? NullValueHandling.Include : NullValueHandling.Ignore;
            JsonSerializerSettings settings;
            if (!bIncludeObjectType)
            {
                    // The reference comparer makes loop detection compare objects by identity
                    // rather than by overridden Equals, so equal but distinct objects are still
                    // written.
                    settings = new JsonSerializerSettings { 
                    NullValueHandling = nullValueHandling,
                    EqualityComparer = ReferenceEqualityComparer.Instance,
                    PreserveReferencesHandling = PreserveReferencesHandling.None,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                };
            }
            else
            {
                // TypeNameHandling.All adds a "$type" property to each object and collection, so a
                // reader with matching settings can rebuild the concrete types.
                settings = new JsonSerializerSettings { 
                    NullValueHandling = nullValueHandling,
                    TypeNameHandling = TypeNameHandling.All, 
                    EqualityComparer = ReferenceEqualityComparer.Instance,
                    PreserveReferencesHandling = PreserveReferencesHandling.None,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                };
            }
            return JsonConvert.SerializeObject(anObj, Newtonsoft.Json.Formatting.Indented, settings);
        }
    }
}

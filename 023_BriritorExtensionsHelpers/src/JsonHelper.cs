namespace Briritor.Extensions.Helpers
{
    #region Using...

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using QuanoLix;

    #endregion Using...

    /// <summary>
    /// Static helpers for writing objects as JSON and for reading JSON into plain dictionaries
    /// and lists: a JSON object becomes a Dictionary&lt;string, object&gt;, an array a
    /// List&lt;object&gt; and a value its .NET value, at every level.
    /// </summary>
    public static class JsonHelper
    {
        #region Methods

        /// <summary>
        /// Returns the object as indented JSON. Members whose value is null are left out, so an
        /// optional member that was never set is not sent at all.
        /// </summary>
        public static string SerializeObject(this object anObj)
        {
            return JsonUtils.SerializeObject(anObj);
        }

        /// <summary>
        /// Writes the object as JSON (null members left out) to the given file, replacing it.
        /// </summary>
        public static void SerializeObjectToJSONAndSave(object anObj, string sFileName)
        {
            File.WriteAllText(sFileName, SerializeObject(anObj));
        }

        /// <summary>
        /// Writes the list as a JSON object of the shape { rootName: { elementName: [ ... ] } }, so
        /// that an XML import of the file sees one rootName node holding an elementName node per
        /// item.
        /// </summary>
        public static void SaveToXMLJSONFiles(List<Dictionary<string, object>> lstItems, string sRootName, string sElementName, string sFileName)
        {
            var root = new Dictionary<string, object>
            {
                { sRootName, new Dictionary<string, object> { { sElementName, lstItems } } }
            };
            SerializeObjectToJSONAndSave(root, sFileName);
        }

        /// <summary>
        /// Parses a JSON object into a dictionary; nested objects and arrays become dictionaries
        /// and lists. Returns null for empty text.
        /// </summary>
        public static IDictionary<string, object> DeserializeToDictionary(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return ConverttoDictionary(JToken.Parse(json));
        }

        /// <summary>
        /// Parses a JSON array into a list; nested objects and arrays become dictionaries and
        /// lists. Returns null for empty text.
        /// </summary>
        public static List<object> ConverttoList(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            return ToPlainObject(JToken.Parse(json)) as List<object>;
        }

        /// <summary>
        /// Returns the item as a dictionary: a dictionary is returned as it is, a JSON object or
        /// JSON text is converted, anything else gives null.
        /// </summary>
        public static Dictionary<string, object> ConverttoDictionary(object objItem)
        {
            switch (objItem)
            {
                case null:
                    return null;
                case Dictionary<string, object> dict:
                    return dict;
                case IDictionary<string, object> iDict:
                    return new Dictionary<string, object>(iDict);
                case JToken token:
                    return ToPlainObject(token) as Dictionary<string, object>;
                case string json:
                    return string.IsNullOrWhiteSpace(json) ? null : ToPlainObject(JToken.Parse(json)) as Dictionary<string, object>;
                default:
                    return ToPlainObject(JToken.FromObject(objItem)) as Dictionary<string, object>;
            }
        }

        /// <summary>
        /// Returns the entry of the given key. When the key is absent the default entry is
        /// returned (null key and null value).
        /// </summary>
        public static KeyValuePair<string, object> GetNodeof(string sKey, IDictionary<string, object> dtItem)
        {
            if (dtItem == null || sKey == null)
            {
                return default(KeyValuePair<string, object>);
            }
            return dtItem.FirstOrDefault(kv => kv.Key == sKey);
        }

        /// <summary>
        /// Returns the value of the given key, or defaultValue when the dictionary or the key is
        /// missing.
        /// </summary>
        public static object GetValueFromDictionary(IDictionary<string, object> dtItem, string sKey, object defaultValue)
        {
            if (dtItem == null || sKey == null)
            {
                return defaultValue;
            }
            return dtItem.TryGetValue(sKey, out object value) ? value : defaultValue;
        }

        public static bool DoesDictionaryContainsKey(IDictionary<string, object> dtItem, string sKey)
        {
            return dtItem != null && sKey != null && dtItem.ContainsKey(sKey);
        }

        /// <summary>
        /// Turns a parsed JSON token into dictionaries, lists and plain values.
        /// </summary>
        private static object ToPlainObject(JToken token)
        {
            switch (token)
            {
                case null:
                    return null;
                case JObject jObject:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in jObject.Properties())
                    {
                        dict[property.Name] = ToPlainObject(property.Value);
                    }
                    return dict;
                case JArray jArray:
                    return jArray.Select(ToPlainObject).ToList();
                case JValue jValue:
                    return jValue.Value;
                default:
                    return token.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Removes the properties of the names given from the token, at every depth.
        /// </summary>
        public static void RemoveFields(this JToken token, params string[] fields)
        {
            IEnumerable<JToken> tokens = token is JContainer container ? container.DescendantsAndSelf() : new[] { token };
            foreach (JProperty property in tokens.OfType<JObject>().SelectMany(o => o.Properties()).Where(p => fields.Contains(p.Name)).ToList())
            {
                property.Remove();
            }
        }

        /// <summary>
        /// A copy of the token without null values and without the objects and arrays that are
        /// empty or become empty once their null and empty children are gone.
        /// </summary>
        public static JToken RemoveEmptyChildren(this JToken token)
        {
            if (token.Type == JTokenType.Object)
            {
                JObject copy = new JObject();
                foreach (JProperty property in token.Children<JProperty>())
                {
                    JToken child = property.Value.RemoveEmptyChildren();
                    if (!IsEmpty(child))
                        copy.Add(property.Name, child);
                }
                return copy;
            }
            if (token.Type == JTokenType.Array)
            {
                JArray copy = new JArray();
                foreach (JToken item in token.Children())
                {
                    JToken child = item.RemoveEmptyChildren();
                    if (!IsEmpty(child))
                        copy.Add(child);
                }
                return copy;
            }
            return token;
        }

        private static bool IsEmpty(JToken token)
        {
            return token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined
                || (token.Type == JTokenType.Object && !token.HasValues) || (token.Type == JTokenType.Array && !token.HasValues);
        }

        #endregion Methods
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PrideRen
{
    /// <summary>
    /// Json Deserializer Naming Strategy for capitalize format of properties
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class JsonStrat<T> : NamingStrategy
    {
        /// <summary>
        ///  Method to find a property ignoring case
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected override string ResolvePropertyName(string name)
        {
            // Matches the JSON key against the public properties of T ignoring case, so "gsWidth"
            // or "GSWIDTH" both resolve to GsWidth. If no property matches, FirstOrDefault yields
            // null and reading Name throws a NullReferenceException.
            return typeof(T).GetProperties()
                .Where(p => p.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault()
                .Name;
        }

        /// <summary>
        /// Overrides the get method to make the first letter of the name lowercase
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hasSpecifiedName"></param>
        /// <returns></returns>
        public override string GetPropertyName(string name, bool hasSpecifiedName)
        {
            // Lowercases only the first character, so "GsMinHeight" is written as "gsMinHeight".
            // An empty name makes Substring(0, 1) throw.
            return (name.Substring(0, 1).ToLowerInvariant() + name.Substring(1));
        }
    }
    
    /// <summary>
    /// Dictionary for the POs within a page
    /// </summary>
    public class ContPageLayout : Dictionary<string, ContItemLayout>
    {
    }

    /// <summary>
    /// Dictionary for all the pages of the layout
    /// </summary>
    public class CALayout : Dictionary<string, ContPageLayout>
    {
    }

    /// <summary>
    /// Layout of a single item of the definition.
    /// Have in mind that we should keep this definition clean to avoid a huge size of this class for serialization or deserialization,
    /// This implies that we really need to keep ONLY these properties from the actual format.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ContItemLayout
    {
        /// <summary>
        /// MinHeight
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int GsMinHeight { get; set; } = -1;
        /// <summary>
        /// MinWidth
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int GsMinWidth { get; set; } = -1;
        /// <summary>
        /// Preset width
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int PresetWidth { get; set; } = -1;
        /// <summary>
        /// Width in grid units
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int GsWidth { get; set; } = -1;
        /// <summary>
        /// Height in grid units
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int GsHeight { get; set; } = -1;
        /// <summary>
        /// Horizontal position grid units
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int GsX { get; set; } = -1;
        /// <summary>
        /// Vertical position grid units
        /// </summary>
        [JsonProperty(NamingStrategyType = typeof(JsonStrat<ContItemLayout>))]
        public int GsY { get; set; } = -1;
    }
}

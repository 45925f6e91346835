/*
 * Describes a diagram edge for JSON exchange through Newtonsoft.Json. An edge holds its id, its
 * end nodes, optional ports, bend points and flags. Its styling comes from a shared DBasicStyle
 * plus an edge style whose start and end arrows each carry a type and a length. Some members are
 * dropped from the output when null, while the rest are written as null when unset.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DEdge
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "OT")]
        public string OT { get; set; }

        /// <summary>
        /// Members marked NullValueHandling.Ignore, like this one, vanish from the JSON when null.
        /// Members without it appear with a null value, so a reader can tell an absent key from a
        /// null one.
        /// </summary>
        [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "mf", NullValueHandling = NullValueHandling.Ignore)]
        public int? MF { get; set; }

        [JsonProperty(PropertyName = "pf", NullValueHandling = NullValueHandling.Ignore)]
        public int? PF { get; set; }

        [JsonProperty(PropertyName = "sourcePort", NullValueHandling = NullValueHandling.Ignore)]
        public int? SourcePort { get; set; }

        [JsonProperty(PropertyName = "targetPort", NullValueHandling = NullValueHandling.Ignore)]
        public int? TargetPort { get; set; }

        /// <summary>
        /// SourceNode and TargetNode have no Ignore setting, so an edge with an unset end still
        /// sends the key with null.
        /// </summary>
        [JsonProperty(PropertyName = "sourceNode")]
        public int? SourceNode { get; set; }

        [JsonProperty(PropertyName = "targetNode")]
        public int? TargetNode { get; set; }

        [JsonProperty(PropertyName = "bends")]
        public List<DPoint> Bends { get; set; }

        [JsonProperty(PropertyName = "basicStyle")]
        public DBasicStyle BasicStyle { get; set; }

        [JsonProperty(PropertyName = "edgeStyle")]
        public DEdgeStyle EdgeStyle { get; set; }

        [JsonProperty(PropertyName = "source", NullValueHandling = NullValueHandling.Ignore)]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "bgShapeVisible", NullValueHandling = NullValueHandling.Ignore)]
        public bool? BGShapeVisible { get; set; }

        /// <summary>
        /// Unlike DContainerItem.Tooltip, this tooltip has an explicit lower-case JSON name.
        /// </summary>
        [JsonProperty(PropertyName = "tooltip")]
        public string Tooltip { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty(PropertyName = "unchanged")]
        public bool? Unchanged { get; set; }

        [JsonProperty(PropertyName = "HI")]
        public bool? HI { get; set; }

        [JsonProperty(PropertyName = "HU")]
        public bool? HU { get; set; }

        [JsonProperty(PropertyName = "ref", NullValueHandling = NullValueHandling.Ignore)]
        public string Ref { get; set; }

        /// <summary>
        /// Inidices for Vensim simulation links.
        /// </summary>
        [JsonProperty(PropertyName = "ZN", NullValueHandling = NullValueHandling.Ignore)]
        public int? ZN { get; set; }
    }

    /// <summary>
    /// Arrow settings for one end of an edge. Both values are nullable, so an unset arrow type or
    /// length is sent as null.
    /// </summary>
    public class DEdgeArrow
    {
        [JsonProperty(PropertyName = "type")]
        public int? Type { get; set; }

        [JsonProperty(PropertyName = "length")]
        public int? Length { get; set; }
    }

    /// <summary>
    /// Groups the arrows at the two ends of an edge; either arrow may be null.
    /// </summary>
    public class DEdgeStyle
    {
        [JsonProperty(PropertyName = "startArrow")]
        public DEdgeArrow StartArrow { get; set; }

        [JsonProperty(PropertyName = "endArrow")]
        public DEdgeArrow EndArrow { get; set; }
    }
}

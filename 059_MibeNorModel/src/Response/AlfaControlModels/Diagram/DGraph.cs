using System.Collections.Generic;
using Newtonsoft.Json;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// Whole diagram payload: nodes, edges, ports, labels, templates and per-node data, plus size
    /// and settings.
    /// </summary>
    public class DGraph
    {
        [JsonProperty(PropertyName = "width")]
        public int? Width { get; set; }

        [JsonProperty(PropertyName = "height")]
        public int? Height { get; set; }

        /// <summary>
        /// Fields marked Ignore are dropped when null; width, height, nodes, edges and templates
        /// follow the serializer's settings instead.
        /// </summary>
        [JsonProperty(PropertyName = "sizeUnit", NullValueHandling = NullValueHandling.Ignore)]
        public string SizeUnit { get; set; }

        /// <summary>
        /// Nodes of the graph
        /// </summary>
        [JsonProperty(PropertyName = "nodes")]
        public List<DNode> Nodes { get; set; }

        /// <summary>
        /// Edges of the graph
        /// </summary>
        [JsonProperty(PropertyName = "edges")]
        public List<DEdge> Edges { get; set; }

        [JsonProperty(PropertyName = "ports", NullValueHandling = NullValueHandling.Ignore)]
        public List<DPort> Ports { get; set; }

       [JsonProperty(PropertyName = "labels", NullValueHandling = NullValueHandling.Ignore)]
        public List<DLabel> Labels { get; set; }

        [JsonProperty(PropertyName = "templates")]
        public List<DTemplate> Templates { get; set; }

        /// <summary>
        /// Object with properties that are user defined names of node
        /// and the value of which is additional data about the node
        /// Additional data about nodes, remove item with id -1,
        /// it will belong to the graph
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public Dictionary<int, Dictionary<string, object>> Data { get; set; }

        [JsonProperty(PropertyName = "appFontFamily", NullValueHandling = NullValueHandling.Ignore)]
        public string AppFontFamily { get; set; }

        /// <summary>
        /// Nullable and omitted entirely when not set.
        /// </summary>
        [JsonProperty(PropertyName = "idCounter", NullValueHandling = NullValueHandling.Ignore)]
        public int? IdCounter { get; set; }

        [JsonProperty(PropertyName = "PXMM", NullValueHandling = NullValueHandling.Ignore)]
        public int? PXMM { get; set; }

        [JsonProperty(PropertyName = "settings", NullValueHandling = NullValueHandling.Ignore)]
        public DiagramSettings Settings { get; set; }
    }
}

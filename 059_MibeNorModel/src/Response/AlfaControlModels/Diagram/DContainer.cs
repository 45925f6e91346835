/*
 * Describes a diagram container and the items laid out in it, for JSON exchange through
 * Newtonsoft.Json. The container holds a layout type, a size and a list of items. Each item
 * carries an id, a name and a type, a position given as a rectangle or a point list, and styles.
 * All members are nullable or reference types, so any of them can be left unset.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DContainer
    {
        [JsonProperty(PropertyName = "layoutType")]
        public string LayoutType { get; set; }

        [JsonProperty(PropertyName = "width")]
        public double? Width { get; set; }

        [JsonProperty(PropertyName = "height")]
        public double? Height { get; set; }

        public DTemplateBackground OriginalBackground { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<DContainerItem> Items { get; set; }

        /// <summary>
        /// Left out of the JSON when null instead of being written as null, so readers must treat a
        /// missing borderItem as unset.
        /// </summary>
        [JsonProperty(PropertyName = "borderItem", NullValueHandling = NullValueHandling.Ignore)]
        public string BorderItem { get; set; }
    }

    public class DContainerItem
    {
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "OT")]
        public string OT { get; set; }

        [JsonProperty(PropertyName = "anchor")]
        public int? Anchor { get; set; }

        [JsonProperty(PropertyName = "rect")]
        public DRect Rect { get; set; }

        [JsonProperty(PropertyName = "points")]
        public List<DPoint> Points { get; set; }

        [JsonProperty(PropertyName = "basicStyle")]
        public DBasicStyle BasicStyle { get; set; }

        [JsonProperty(PropertyName = "nodeStyle")]
        public DNodeStyle NodeStyle { get; set; }

        /// <summary>
        /// InternalContent and Tooltip carry no explicit JSON name, so their names come from the
        /// serializer settings rather than the short lower-case scheme used by the other members.
        /// </summary>
        public DNodeInternalContent InternalContent { get; set; }

        public string Tooltip { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty(PropertyName = "sysTag")]
        public string SysTag { get; set; }
    }
}

using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// Template item. It is item of template content.
    /// </summary>
    public class DTemplateItem
    {
        /// <summary>
        /// Template item; a missing OT is read as "DObject", as the comment beside it states.
        /// </summary>
        public String Name { get; set; }

        public String OT { get; set; } // (optional => default = "DObject")
        public String Type { get; set; } // !required!. Types => see DObject.Type
        public int? Anchor { get; set; } // ("Left" = 1, => see DObject.Anchor for more values)

        public DBasicStyle BasicStyle { get; set; }
        public DNodeStyle NodeStyle { get; set; }
        public DRect Rect { get; set; }
        public DNodeInternalContent InternalContent { get; set; }
        /// <summary>
        /// Used for link items; node items rely on NodeStyle instead.
        /// </summary>
        public DEdgeStyle EdgeStyle { get; set; }
        public List<DPoint> Points { get; set; }
        public DPool Pool { get; set; }

        public int? MF { get; set; }
        public int? PF { get; set; }
        /// <summary>
        /// Source may hold placeholders in braces that are filled in per object.
        /// </summary>
        public string Source { get; set; }} // (optional : Example1 "{TaskType}-Task.svg", Example2 - full path same current image (for example frame))
}

using System;
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// Properties can be calculated by the type property.
    /// </summary>
    public class DNode
    {
        /// <summary>
        /// Graphic id; labels and ports refer to it through Owner.
        /// </summary>
        public int? Id { get; set; }

        public string OT { get; set; } // class value type : "Task", "Pool", "Lane", "Column", "EPLink", "DynContainer"
        public int? MF { get; set; } // memberIndex
        public int? PF { get; set; } // return: 1

        /// <summary>
        /// visual type : "EPLink", "Status", "Reqirements", "TextField", "Shape", "DynContainer"
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// If object represents pool or lane then Group property contains graphical
        /// identifier also for neighbour objects in the same pool or lane.
        /// </summary>
        public int? Group { get; set; }

        /// <summary>
        /// Styles can be null, in which case the Default instances of the style classes describe
        /// the fallback values.
        /// </summary>
        public DBasicStyle BasicStyle { get; set; }

        public DNodeStyle NodeStyle { get; set; }

        public DRect Rect { get; set; }

        public DNodeInternalContent InternalContent { get; set; }

        public string Source { get; set; }

        public bool? BGShapeVisible { get; set; }

        /// <summary>
        /// DynObjects matters for dynamic containers and Pool for pool or lane nodes; other node
        /// kinds leave them null.
        /// </summary>
        public List<DContainerItem> DynObjects { get; set; }

        public DPool Pool { get; set; }

        /// <summary>
        /// Outline points for shapes that are not rectangles.
        /// </summary>
        public List<DPoint> Points { get; set; }

        public DContainer CustomContent { get; set; }

        public string Tooltip { get; set; }

        public bool? Enabled { get; set; }

        public List<DContainerItem> ActiveAreas { get; set; }

        /// <summary>
        /// Can mark the node as unchanged so the client keeps its existing rendering.
        /// </summary>
        public bool? Unchanged { get; set; }

        public bool? HI { get; set; }

        public bool? HU { get; set; }

        public string OC { get; set; }

        public string Ref { get; set; }

        /// <summary>
        /// Drawing order; shares its meaning with DLabel.ZN.
        /// </summary>
        public int? ZN { get; set; }
    }
}

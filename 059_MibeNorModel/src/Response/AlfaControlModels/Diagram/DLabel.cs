using System;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// Attribute value on object or connection
    /// </summary>
    public class DLabel
    {
        public int? Id { get; set; }

        /// <summary>
        /// MF and OT together say which member of the owner the label shows.
        /// </summary>
        public string OT { get; set; } // class value : "DObject" or "DConnection"

        public string Type { get; set; } // class value : "Label"

        public int? MF { get; set; } // memberIndex

        /// <summary>
        /// calculated attribute value
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Id of object or connection
        /// </summary>
        public int? Owner { get; set; }

        /// <summary>
        /// label rectangle in diagram or parents local coordinates
        /// </summary>
        public DRect Rect { get; set; }

        /// <summary>
        /// Basic style inherited from owner
        /// </summary>
        public DBasicStyle BasicStyle { get; set; }

        /// <summary>
        /// Nullable flags are sent only when set; null is not the same as false.
        /// </summary>
        public bool? Enabled { get; set; }

        public bool? IsDBox { get; set; }

        public bool? HideDBLine { get; set; }

        /// <summary>
        /// Placement relative to a connection; expected only when the owner is a connection.
        /// </summary>
        public DLabelConnnectionInfo ConInfo { get; set; }

        public String LocParam { get; set; }

        /// <summary>
        /// Can mark the label as unchanged so the client keeps its current copy.
        /// </summary>
        public bool? Unchanged { get; set; }

        /// <summary>
        /// Drawing order among diagram elements.
        /// </summary>
        public int? ZN { get; set; }
    }
}

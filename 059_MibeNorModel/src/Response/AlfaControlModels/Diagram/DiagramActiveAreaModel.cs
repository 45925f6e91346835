using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// Represents an active area on a diagram.
    /// </summary>
    public class DiagramActiveAreaModel

    {
        /// <summary>
        /// Gets or sets the reference for the active area.
        /// </summary>
        public string Reference { get; set; } = "";

        /// <summary>
        /// Gets or sets the image associated with the active area.
        /// </summary>
        public string Image { get; set; } = "";

        /// <summary>
        /// Gets or sets the name of the active area.
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// Gets or sets the navigation URL for the active area.
        /// </summary>
        public string NavigationUrl { get; set; } = "";

        /// <summary>
        /// Gets or sets the X-coordinate of the active area.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the Y-coordinate of the active area.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Gets or sets the width of the active area.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the active area.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the active area should be visible.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Gets or sets the category of the active area.
        /// </summary>
        public string Category { get; set; } = "";
        /// <summary>
        /// Defaults to false, while Visible above defaults to true.
        /// </summary>
        public bool Submit { get; set; }
        public int Id { get; set; }
        public DiagramActiveAreaType ShapeType { get; set; }
        /// <summary>
        /// Flat integer array that stays null unless set, unlike the string fields, which default
        /// to empty.
        /// </summary>
        public int[] Coords { get; set; }
        public int ObjectId { get; set; }
        /// <summary>
        /// Untyped, so any serializable object may be attached.
        /// </summary>
        public object SystemTag { get; set; }
        public string SvgElements { get; set; } = "";

        /// <summary>
        /// Null unless assigned; it has no empty default like the string fields.
        /// </summary>
        public List<string> Associations { get; set; }
    }
}

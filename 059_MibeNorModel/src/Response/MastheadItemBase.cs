using System;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Summary description for MastheadItemBase
    /// </summary>
    public class MastheadItemBase
    {
        /// <summary>
        /// Allowed values for Location. Location is a plain string, so nothing here stops other
        /// values from being assigned.
        /// </summary>
        public const String Left = "Left";
        public const string Center = "Center";
        public const string Right = "Right";

        // The location of an item (left, center or right)
        public string Location { get; set; }

        // The visibility of an item
        public bool? Visible { get; set; }

        // The rectangle the control occupies.
        public ControlRectangle Rectangle { get; set; }= new ControlRectangle();
    }
}

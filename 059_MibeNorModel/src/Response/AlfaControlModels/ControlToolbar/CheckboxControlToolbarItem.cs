#region Using directives


#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ControlToolbar
{
    /// <summary>
    /// Represents a checkbox item for the control's toolbar
    /// </summary>
    public class CheckboxControlToolbarItem : ControlToolbarItemBase
    {
        /// <summary>
        /// Tri-state value. Unchecked is 0, so a newly created item starts unchecked.
        /// </summary>
        public enum CheckboxValue
        {
            /// <summary>
            /// Represents Unchecked value of the checkbox
            /// </summary>
            Unchecked = 0,
            /// <summary>
            /// Represents checked value of the checkbox
            /// </summary>
            Checked = 1,
            /// <summary>
            /// Represents undefined value of the checkbox
            /// </summary>
            Undefined = 2,
        }

        /// <summary>
        /// Sets a value of the checkbox item
        /// </summary>
        public CheckboxValue Value { get; set; }
    }
}

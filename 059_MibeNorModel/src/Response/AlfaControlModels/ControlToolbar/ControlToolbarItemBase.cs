namespace MibeNor.Model.Response.AlfaControlModels.ControlToolbar
{
    /// <summary>
    /// Represents a base item of the control's toolbar
    /// </summary>
    public abstract class ControlToolbarItemBase
    {
        /// <summary>
        /// An identificator of the item
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The position, where the item must be located: Left, Right, Center 
        /// </summary>
        public ControlToolbarItemPosition Position { get; set; }

        /// <summary>
        /// Defines whether an item must be visible
        /// </summary>
        public bool IsVisible { get; set; } = true;
    
        /// <summary>
        /// Caption of the item
        /// </summary>
        public string Caption { get; set; }
    }
}

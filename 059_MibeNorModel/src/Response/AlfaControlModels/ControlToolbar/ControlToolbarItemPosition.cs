namespace MibeNor.Model.Response.AlfaControlModels.ControlToolbar
{
    /// <summary>
    /// Position of an item in the control's toolbar
    /// </summary>
    public enum ControlToolbarItemPosition
    {
        /// <summary>
        /// Right is 0, so an item whose Position is never set is placed on the right.
        /// </summary>
        Right = 0,
        Left = 1,
        Center = 2
    }
}

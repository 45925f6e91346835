#region Using directives


#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ControlToolbar
{
    /// <summary>
    /// Represents the text item for the control's toolbar
    /// </summary>
    public class TextControlToolbarItem : ControlToolbarItemBase
    {
    }
}

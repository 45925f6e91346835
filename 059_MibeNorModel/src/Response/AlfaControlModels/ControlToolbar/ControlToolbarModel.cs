#region Using directives

using MibeNor.Model.Response.AlfaControlModels;

using Newtonsoft.Json;

using System.Collections.Generic;

#endregion  Using directives

namespace MibeNor.Model.Response.AlfaControlModels.ControlToolbar
{
    /// <summary>
    /// Represents a model of the control's toolbar
    /// </summary>
    public class ControlToolbarModel : AlfaControlModelBase
    {
        /// <summary>
        /// The ID of the owner control
        /// </summary>
        public string OwnerID { get; set; }

        /// <summary>
        /// Collection of the ControlToolbarItemBase objects 
        /// </summary>
        public IList<ControlToolbarItemBase> Items { get; set; }
    }
}

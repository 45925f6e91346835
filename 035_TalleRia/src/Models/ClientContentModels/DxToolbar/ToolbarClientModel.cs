using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    /// <summary>
    /// Options of the client toolbar widget: its items and the attributes of its element. It is
    /// also sent on its own as a control, so it carries the common control fields.
    /// </summary>
    public class ToolbarClientModel : AlfaControlClientModelBase
    {
        public ToolbarClientModel()
        {
            this.Type = "toolbar";
        }

        public IList<ToolbarItemBaseClientModel> Items { get; set; } = new List<ToolbarItemBaseClientModel>();

        public IDictionary<string, string> ElementAttr { get; set; }

        /// <summary>
        /// Id of the control the toolbar belongs to.
        /// </summary>
        public string OwnerID { get; set; }
    }
}

using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Controls of the view named by ViewID that the client replaces, one per container.
    /// </summary>
    public class ViewUpdateClientModel
    {
        public string ViewID { get; set; }

        public List<AlfaControlClientModelBase> Controls { get; set; }
    }
}

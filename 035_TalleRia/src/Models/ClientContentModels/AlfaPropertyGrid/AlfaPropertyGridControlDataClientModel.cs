/*
 * Carries the data of a property grid control to the client as a nullable list of list items,
 * added on top of the shared control-data base.
 */
using TalleRia.Models.ClientContentModels.AlfaPropertyGrid;
using System.Xml.Serialization;

namespace TalleRia.Models.ClientContentModels.AlfaPropertyGrid
{
    public class AlfaPropertyGridControlDataClientModel : ControlDataBaseClientModel
    {

        public IList<DxListItemClientModel>? Content { get; set; }
    }
}

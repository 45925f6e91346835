namespace MibeNor.Model.Response
{
    public class LegendControlModel : AlfaControlModelBase
    {
        /// <summary>
        /// GenericListModel view model, which renders view of legend items
        /// </summary>
        public GenericListModel LegendGenericListCtrl { get; set; }

        public LegendControlModel()
        {
            // Tag is fixed as "Legend" through the property.
            ControlModelType = "Legend";
        }
    }
}

using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class SearchControlModel : AlfaControlModelBase
    {
        public SearchControlModel() : base()
        {
            // Both lists start empty so callers can add without null checks, though setters can
            // still replace them with null.
            Controls = new List<AlfaControlModelBase>();
            Params = new List<string>();
            // Tag from the class name is "SearchControl".
            ControlModelType = GetType().Name.Replace("Model", "");
        }

        /// <summary>
        /// Absolute path to svg search icon
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Group must be have value = true and CustomId must be used if we want to search all child views in ViewHosting with ids based on CustomId
        /// </summary>
        public bool? Group { get; set; }

        /// <summary>
        /// CustomId is Used with Group=true if we want to use custom id instead of Id for search all child views in ViewHosting.
        /// </summary>
        public string CustomId { get; set; }

        /// <summary>
        /// Ids of views that we want to search
        /// </summary>
        public List<string> Params { get; set; }

        /// <summary>
        /// View model containing possible controls that can be shown in search results
        /// </summary>
        public List<AlfaControlModelBase> Controls { get; set; }

        /// <summary>
        /// Text to be shown when search returns no results
        /// </summary>
        public string NoDataText { get; set; }

        /// <summary>
        /// Type of presentation event that should be triggered
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Should be true if one of params is search control
        /// </summary>
        public bool ContainsSearch { get; set; }
    }
}

namespace TalleRia.Models.ClientContentModels
{
    public class AlfaViewClientModel : AlfaControlClientModelBase
    {
        /// <summary>
        /// Child controls of the view; starts empty.
        /// </summary>
        public List<AlfaControlClientModelBase> controls { get; set; } = new List<AlfaControlClientModelBase>();

        public AlfaViewClientModel()
        {
            this.Type = "view";
        }

        /// <summary>
        /// set to yes if it only contain one full height element
        /// </summary>
        public bool? IsViewEmbedded { get; set; }

        /// <summary>
        /// Nullable, so an unset value is left for the client to decide.
        /// </summary>
        public bool? IsReadOnly { get; set; }

        /// <summary>
        /// Optional hint bar shown with the view.
        /// </summary>
        public DataQualityHintClientModel? DataQualityHint { get; set; } = null;
    }
}

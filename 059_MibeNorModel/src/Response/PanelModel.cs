namespace MibeNor.Model.Response
{
    public class PanelModel : ContainerControlModel
    {
        public PanelModel() : base()
        {
            // Tag from the class name is "Panel"; children go in the inherited Controls list.
            controlModelType = GetType().Name.Replace("Model", "");
        }

        public bool WsLinksPanel { get; set; }

        /// <summary>
        /// Sets controls in this panel to be rendered in vertical stack. No horizontal positioning will be used.
        /// </summary>
        public bool StackLayout { get; set; }

        public bool HorizontalPadding { get; set; }

        /// <summary>
        /// Indicates whether panel is top level view model for tabpage.
        /// </summary>
        public bool IsTabPageUpdatePanel { get; set; }
    }
}

namespace MibeNor.Model.Response
{
    public class LegendItemControlModel : AlfaControlModelBase
    {
        /// <summary>
        /// Backing field starts empty, so IconRelPath is never null unless assigned null.
        /// </summary>
        private string pictureSource = string.Empty;
        /// <summary>
        /// Source of icon image
        /// </summary>
        public string IconRelPath { get => pictureSource; set => pictureSource = value; }
    }
}

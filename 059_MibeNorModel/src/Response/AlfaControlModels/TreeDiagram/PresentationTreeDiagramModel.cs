/*
 * Tree diagram presentation model holding the selected item, the layout direction, a background
 * color, HTML content, and string-keyed maps of images and colors.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.TreeDiagram
{
    public class PresentationTreeDiagramModel : PresentationObjectModel
    {
        public string SelectedItem { get; set; }
        public bool? IsAnimationEnabled { get; set; }

        public bool DrawVertical { get; set; }

        public string BackColor { get; set; }

        public string HtmlContent { get; set; }

        public Dictionary<string, string> Images { get; set; }

        public Dictionary<string, string> Colors { get; set; }
    }
}

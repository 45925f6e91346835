using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    // Description of templates :
    //
    // Template content - could be real content. It is (x,y) postitions item.
    //
    // Colors - could be replaced via TemplateStyle.
    //
    // Rendering of template could have two parts: Background, content.
    // Only content part could be applied by TemplateStyle.
    // Background - could be colored or picture. Content always transparent.
    //
    // 1. All items placed in canvas 
    // 2. All items calculated and placed in visual diagram trough shapes.
    //
    //
    // Fields rules:
    //      That is some rules only that.
    //
    //      required - field should exists else error.
    //      optional - field may not exists. Mostly defaults or calculates
    //

    /// <summary>
    /// Template content 
    /// </summary>
    public class DTemplate
    {
        /// <summary>
        /// A template missing a field marked Required is treated as an error under the rules above.
        /// </summary>
        public string Name { get; set; } // !Required. Name of template for GUI

        /// <summary>
        /// Nullable; an unset size can be defaulted or calculated from the items.
        /// </summary>
        public int? Width { get; set; } // Template width
        public int? Height { get; set; } // Template height

        public string LayoutType { get; set; } // Layout => see DGraph

        public bool? IsLink { get; set; } // !Required. This is a link template or a node template
        /// <summary>
        /// According to the rules above, TemplateStyle restyles only content, while the background
        /// comes from OriginalBackground.
        /// </summary>
        public bool? UseBackground { get; set; }
        public bool? KeepOriginalRendering { get; set; }
        public DTemplateBackground OriginalBackground { get; set; }
        /// <summary>
        /// Items are positioned by x and y inside the template canvas, and are then turned into
        /// diagram shapes.
        /// </summary>
        public List<DTemplateItem> Items { get; set; }
        public string BorderItem { get; set; }

        public DTemplateItem TemplateShape { get; set; } // !Required. Could be "Diamond", "Rectangle", "Line", "Image"
    }
}

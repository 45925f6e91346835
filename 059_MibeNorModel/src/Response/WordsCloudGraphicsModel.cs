using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// View container model for word cloud graphics
    /// </summary>
    public class WordsCloudGraphicsModel : PresentationObjectModel
    {
        /// <summary>
        /// Expected value for GraphicsType.
        /// </summary>
        public const string TYPE_WORDCLOUD = "wordscloud-graphics";

        public string GraphicsType { get; set; }

        public WordsCloudGraphicsControlDataModel ControlData { get; set; }

        /// <summary>
        /// Word cloud word model container containing information about single word model
        /// </summary>
        public Dictionary<string, object>[] WordsData { get; set; }

        /// <summary>
        /// Model containing rectangle dimensions of container for graphic content
        /// </summary>
        public ControlRectangle SvgContainerRectangle { get; set; }

        public string HtmlContent { get; set; }
    }
}

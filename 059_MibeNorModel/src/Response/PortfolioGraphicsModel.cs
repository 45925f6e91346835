/*
 * Presentation object for graphics; GraphicsType is a free string, and the two constants give the
 * portfolio and sunray values.
 */
namespace MibeNor.Model.Response
{
    public class PortfolioGraphicsModel : PresentationObjectModel
    {
        public const string TYPE_PORTFOLIO = "portfolio-graphics";
        public const string TYPE_SUNRAY = "sunray-graphics";

        public string GraphicsType { get; set; }

        public PortfolioGraphicsControlDataModel ControlData { get; set; }

        public string HtmlContent { get; set; }

        public ControlRectangle SvgContainerRectangle { get; set; }
    }

}

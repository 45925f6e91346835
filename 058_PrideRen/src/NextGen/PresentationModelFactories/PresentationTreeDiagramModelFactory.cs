using System.Drawing;
using System.IO;
using System.Text;
using PrideRen.Html;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.TreeDiagram;

namespace PrideRen.NextGen.PresentationModelFactories
{
    /// <summary>
    /// Builds the tree diagram model: the diagram is laid out and rendered to SVG markup on the
    /// server, as AlfaPresentationTreeDiagram.GetHtml does for the web export, and sent as
    /// HtmlContent with the selection, orientation and background colour.
    /// </summary>
    internal class PresentationTreeDiagramModelFactory : AlfaPresObjectModelFactory
    {
        public PresentationTreeDiagramModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var tree = (AlfaPresentationTreeDiagram)aControl.PresentationObject;
            var model = new PresentationTreeDiagramModel();
            SetCommonPresentationObjectProperties(model, aControl);

            model.SelectedItem = tree.SelectedNode != null ? tree.SelectedNode.Id.ToString() : "";
            model.DrawVertical = tree.DrawVertical;
            model.BackColor = ColorTranslator.ToHtml(tree.BackColor);
            model.IsAnimationEnabled = tree.IsAnimationEnabled;

            HtmlGenericControl svg = new HtmlGenericControl("svg");
            tree.CreateSVG(svg);
            using (var wr = new StringWriter(new StringBuilder(1024)))
            {
                svg.RenderHtml(wr);
                wr.Flush();
                model.HtmlContent = wr.ToString();
            }
            return model;
        }
    }
}

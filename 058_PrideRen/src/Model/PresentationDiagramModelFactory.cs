using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace PrideRen.Model
{
    /// <summary>
    /// Builds the read-only diagram presentation: the presentation object's diagram is turned into
    /// a graph by DiagramModelFactory in DiagramRender mode (the mode for showing, not designing,
    /// inferred from its BuildMode), with the model source's reading direction.
    /// </summary>
    internal class PresentationDiagramModelFactory : AlfaPresObjectModelFactory
    {
        private readonly DiagramModelFactory _diagramModelFactory;

        public PresentationDiagramModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory,
            PresentationObjectCaptionbarModelFactory captionbarFactory, DiagramModelFactory diagramModelFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
            _diagramModelFactory = diagramModelFactory;
        }

        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var presDiagram = (AlfaPresentationDiagram)aControl.PresentationObject;
            var model = new PresentationDiagramModel();
            SetCommonPresentationObjectProperties(model, aControl);

            model.IsRightToLeftCulture = presDiagram.ModelSource.IsRightToLeftCulture;
            if (presDiagram.Diagram != null)
            {
                model.Diagram = _diagramModelFactory.Create(presDiagram.Diagram, DiagramModelFactory.BuildMode.DiagramRender);
            }
            return model;
        }
    }
}

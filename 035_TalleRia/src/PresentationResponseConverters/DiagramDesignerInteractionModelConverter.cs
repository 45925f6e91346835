/*
 * Swaps the diagram carried by a designer interaction event for the first graph the graph
 * converter produces. It changes and returns the same model instance instead of building a new
 * one.
 */
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    public class DiagramDesignerInteractionModelConverter
    {
        private readonly DGraphResponseConverter _graphConverter;

        public DiagramDesignerInteractionModelConverter(DGraphResponseConverter graphConverter)
        {
            _graphConverter = graphConverter;
        }

        public async Task<MibeNor.Model.Response.AlfaControlModels.Diagram.DiagramDesignerInteractionModel> Convert(DiagramDesignerInteractionModel model)
        {
            // Same reference as the input, so the caller's model is changed.
            var result=model;
            var graph = await this._graphConverter.Convert(model?.Event?.Diagram).FirstAsync();
            // The diagram is replaced only when the model, its event and the converted graph are
            // all non-null. Otherwise the input comes back unchanged.
            if (result!=null && result.Event!=null && graph!=null)
            {
                result.Event.Diagram = graph;
            }
            return result;
        }
    }
}

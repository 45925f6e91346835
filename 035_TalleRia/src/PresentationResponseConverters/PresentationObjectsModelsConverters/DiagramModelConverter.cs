/*
 * Turns a presentation diagram model into a single client diagram control. The nested graph goes
 * through the injected graph converter, and the size and page dimensions are copied across. Shared
 * control properties are applied before the one result is streamed.
 */
using System.Collections.Generic;
using System.Linq;
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using TalleRia.Models.PresentationObjectsClientModels;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters
{
	public class DiagramModelConverter : IPresentationModelToClientModelConverter<PresentationDiagramModel>
	{
		private readonly IUrlHelper _urlHelper;
		
		private readonly DGraphResponseConverter _graphConverter;
		
		public DiagramModelConverter(DGraphResponseConverter graphConverter, IUrlHelper urlHelper)
		{
			_graphConverter = graphConverter;
			_urlHelper = urlHelper;
		}
		
		public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(PresentationDiagramModel poModel)
        {
	        // A null Diagram skips the graph converter and leaves the client Diagram null.
	        // Otherwise only the first model the converter yields is kept.
	        var diagram = poModel?.Diagram == null ? null : await _graphConverter.Convert(poModel?.Diagram).FirstAsync();
	        
	        var result = new DiagramControlClientModel()
	        {
		        Width = poModel.Width,
		        Height = poModel.Height,
		        PageWidth = poModel.PageWidth,
		        PageHeight = poModel.PageHeight,
		        Diagram = diagram,
	        };
			// Shared properties are applied before the yield, so the caller gets a fully populated
			// model.
			AlfaViewControlResponseCommonConverter.SetCommonProps(result, poModel);
			yield return result;
        }
	}
}

/*
 * Turns a business graphics presentation object into a plain chart control model. Only graphic
 * objects of the AlfaFusionChartsBusinessGraphicBase type whose web client vendor is the
 * DevExpress value are accepted. The chart model is built from the object's own width and height,
 * optionally traced to the log, and wrapped with the drill-down, click and double-click event
 * names plus the common presentation object properties.
 */
using QuanoLix;
using PrideRen.NextGen;
using MibeNor.Factories;
using MibeNor.Model.Common;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.Chart;
using PrideRen.Infrastructure;
using PrideRen.NextGen.PresentationModelFactories;
using System;
using Microsoft.Extensions.Logging;

namespace PrideRen.Model
{
    internal class BusinessGraphicsPlainChartModelFactory : AlfaPresObjectModelFactory
    {
        private readonly ILogger _logger;
		private const LogLevel TRACE_LOG_LEVEL = LogLevel.Trace;
		private readonly bool _traceEnabled;
		public BusinessGraphicsPlainChartModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory, IBriritorLoggerFactory loggerFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
			_logger = loggerFactory.CreateLogger(typeof(AlfaPresObjectModelFactory).FullName ?? typeof(AlfaPresObjectModelFactory).Name);
			// The trace check is made once here, so a later change of the logger's level does not
			// affect this instance.
			_traceEnabled = _logger.IsEnabled(TRACE_LOG_LEVEL);
		}

        public override ResponseModelPart Create(AlfaControl aControl)
        {
           
            // Any other presentation object, a missing or differently typed graphic object, or
            // another vendor throws InvalidOperationException instead of producing a model.
            if (((aControl.PresentationObject as AlfaPresentationBusinessGraphics)?.GraphicObject is AlfaFusionChartsBusinessGraphicBase po) == false || po.WebClientVendor != AlfaCore.SolutionOptions.ChartWebClientVendor.DevExpress)
                throw new System.InvalidOperationException("BusinessGraphicsPlainChartModelFactory called with incorrect graphic object.");

            var chartModel = po.CreateDevExpressChartModel(po.Width, po.Height, true);

			// The data source is serialised only when tracing is enabled.
			if (_traceEnabled)
			{
				var debugJson = $"Chart Type : {chartModel.Type}" +
					$"\n{QuanoLix.JsonUtils.SerializeObject(chartModel.DataSource, false, false)}\n";

				_logger.LogTrace("Rendered Chart Details : " + debugJson);
			}
            var businessGraphicsModel = new BusinessGraphicsPlainChartControlModel
            {
                ChartModel = chartModel,
                DrillDownPresentationEventName = PresentationEventType.DrillDown_Request.ToString(),
                SingleClickPresentationEventName = PresentationEventType.CommitSelection.ToString(),
                DoubleClickPresentationEventName = PresentationEventType.DoubleClick.ToString()
            };
            SetCommonPresentationObjectProperties(businessGraphicsModel, aControl);

            return businessGraphicsModel;
        }
    }
}

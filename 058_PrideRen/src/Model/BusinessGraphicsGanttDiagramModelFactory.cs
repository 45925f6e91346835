/*
 * Renders a Gantt diagram presentation object as a chart control model, or a no-data model when
 * there is nothing to draw. AlfaGanttChartGraphics builds the chart model from the diagram and its
 * data set, using the view, the control, the URL helper and the runtime path manager, and the
 * result then receives the common presentation object properties from the base factory.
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
using AlfaCore.Infrastructure;

using Microsoft.AspNetCore.Mvc;

using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
namespace PrideRen.Model
{
    internal class BusinessGraphicsGanttDiagramModelFactory : AlfaPresObjectModelFactory
    {
        private readonly Microsoft.AspNetCore.Mvc.IUrlHelper _urlHelper;
        private IRuntimePathManager _runtimePathManager;
        private readonly NextGen.PresentationModelFactories.NoDataPresentationObjectFactory _noDataFactory;
        public BusinessGraphicsGanttDiagramModelFactory(IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory,
            NoDataPresentationObjectFactory noDataFactory, Microsoft.AspNetCore.Mvc.IUrlHelper urlHelper, IRuntimePathManager runtimePathManager) : base(aPmAccessor, toolbarFactory, captionbarFactory)
        {
            _urlHelper = urlHelper;
            _runtimePathManager = runtimePathManager;
            _noDataFactory = noDataFactory;
        }
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            ResponseModelPart resultModel = null;
            // Any other presentation object type, or a Gantt object without a diagram, falls
            // through to the no-data factory.
            var po = aControl.PresentationObject as AlfaPresentationGanttDiagram;

            if (po != null && po.GanttDiagram != null)
            {
                var chartGraphics = new AlfaGanttChartGraphics(aControl.View, aControl, _urlHelper, _runtimePathManager);
                var chartModel = chartGraphics.CreateDevExpressChartModel(po.DataSet, po.GanttDiagram);

                aControl.PresentationObject = po;

                // Single click and save state both use the CommitSelection event name; drill-down
                // and double click each have their own.
                var businessGraphicsGanttDiagramModel = new BusinessGraphicsPlainChartControlModel
                {
                    ChartModel = chartModel,
                    DrillDownPresentationEventName = PresentationEventType.DrillDown_Request.ToString(),
                    SingleClickPresentationEventName = PresentationEventType.CommitSelection.ToString(),
                    DoubleClickPresentationEventName = PresentationEventType.DoubleClick.ToString(),
                    SaveStatePresentationEventName = PresentationEventType.CommitSelection.ToString()
                };
                SetCommonPresentationObjectProperties(businessGraphicsGanttDiagramModel, aControl);
                resultModel = businessGraphicsGanttDiagramModel;
            }
            else
            {
                // The returned model is whatever the no-data factory builds for this control, in
                // place of a chart.
                resultModel = _noDataFactory.Create(aControl);
            }

            return resultModel;
        }
    }
}

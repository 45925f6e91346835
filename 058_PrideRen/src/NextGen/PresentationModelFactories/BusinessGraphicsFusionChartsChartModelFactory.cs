/*
 * Builds the FusionCharts response model for a business-graphics control: it checks the control's
 * graphic, sizes the model from the chart, fills the shared presentation-object properties, then
 * asks the chart to create its options.
 */
using System;
using AlfaCore;
using PrideRen.Infrastructure;
using PrideRen.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.Chart;

namespace PrideRen.NextGen.PresentationModelFactories;

internal class BusinessGraphicsFusionChartsChartModelFactory : AlfaPresObjectModelFactory
{
    public BusinessGraphicsFusionChartsChartModelFactory(IAlfaPresentationManagerAccessor aPmAccessor,
        PresentationObjectToolbarModelFactory toolbarFactory,
        PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
    { }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        var chart = (aControl.PresentationObject as AlfaPresentationBusinessGraphics)?.GraphicObject as AlfaFusionChartsBusinessGraphicBase;
        // Either failed cast yields null, so a control that isn't business graphics, a graphic
        // object that isn't a FusionCharts graphic, or another web client vendor all end in the
        // same exception.
        if (chart == null || chart.WebClientVendor != SolutionOptions.ChartWebClientVendor.FusionCharts) throw new InvalidOperationException("BusinessGraphicsFusionChartsChartModelFactory called with incorrect graphic object.");

        FusionChartsChartModel model = new()
        {
            Size = new ControlSize() { Width = chart.Width, Height = chart.Height },
        };

		// Runs before the options are built, which read PresentationObjectContainerId from the
		// model after this call.
		SetCommonPresentationObjectProperties(model, aControl);

        model.Options = chart.CreateFusionChartsOptionsModel(model.PresentationObjectContainerId, chart.Width, chart.Height, true);

        return model;
    }
}

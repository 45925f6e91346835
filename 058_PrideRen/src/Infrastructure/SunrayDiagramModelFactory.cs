/*
 * Builds the response model for a sunray diagram. It checks that the control holds business
 * graphics with a SunrayDiagramGraphics object and returns the no-data model when the graphics are
 * empty. Otherwise it renders the diagram to an SVG string wrapped in a PortfolioGraphicsModel
 * with client control data. For web export with fit-to-size, the graphics are resized to the
 * fitted size for rendering and restored in a finally block, so the graphics object keeps its own
 * size even if rendering throws.
 */
using System;
using System.Drawing;
using AlfaCore;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using MibeNor.Model.Response;

namespace PrideRen.Infrastructure
{
	internal class SunrayDiagramModelFactory : AlfaPresObjectModelFactory
	{
		private readonly NoDataPresentationObjectFactory _noDataFactory;
		private readonly BusinessGraphicsLabelsPlacementHelper _bgLabelsPlacementHelper;

		public SunrayDiagramModelFactory(NoDataPresentationObjectFactory noDataFactory, BusinessGraphicsLabelsPlacementHelper bgLabelsPlacementHelper, IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory) : base(aPmAccessor, toolbarFactory, captionbarFactory)
		{
			_noDataFactory = noDataFactory;
			_bgLabelsPlacementHelper = bgLabelsPlacementHelper;
		}

		public override ResponseModelPart Create(AlfaControl aControl)
		{
			// A wrong presentation or graphics type throws InvalidOperationException instead of
			// producing a model.
			if (aControl.PresentationObject is not AlfaPresentationBusinessGraphics aPresBg)
			{
				throw new InvalidOperationException("Incorrect type of Presentation object.");
			}

			if (aPresBg.GraphicObject is not SunrayDiagramGraphics graphics)
			{
				throw new InvalidOperationException("Incorrect type of Graphics object.");
			}

			if (graphics.IsEmpty)
			{
				return _noDataFactory.Create(aControl);
			}

            bool adjustingSizeToFittedSize;
            float targetWidth;
            float targetHeight;
            PORenderSettings renderSettings = aPresBg.RenderSettings;

            // The fitted size applies only when web export disables size adjusting and the render
            // settings ask to fit; otherwise the graphics keep their own width and height.
            if (aPresBg.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize)
                && renderSettings.FitToRenderingSize)
            {
                Size fittedSize = renderSettings.GetFittedSize(graphics.Width, graphics.Height);
                targetWidth = fittedSize.Width;
                targetHeight = fittedSize.Height;
                adjustingSizeToFittedSize = true;
            }
            else
            {
                targetWidth = graphics.Width;
                targetHeight = graphics.Height;
                adjustingSizeToFittedSize = false;
            }

            // Saved before any change so the finally block can put them back.
            int prevWidth = graphics.Width;
            int prevHeight = graphics.Height;

            try
            {
                if (adjustingSizeToFittedSize)
                {
                    graphics.Width = (int)targetWidth;
                    graphics.Height = (int)targetHeight;
                }
                
                // PreRender runs after any resize and before the converter produces the SVG.
                graphics.PreRender();

                // The same id names the SVG container in the converter output and MainDiv in the
                // control data, tying the markup to its client data.
                string mainDivId = aPresBg.Id + "_cnt";
                var converter = new SunrayDiagramGraphicsConverter(aPresBg, mainDivId, _bgLabelsPlacementHelper, null);
                string html = converter.ConvertToSVGString();

                // Animation is on only when no web-export option is set at all, while IsWebExport
                // depends only on the DisableAdjustingSize flag; an empty selection color is sent
                // as an empty string.
                PortfolioGraphicsControlDataModel controlDataModel = new() 
                {
                    PoId = aPresBg.Id,
                    FixedSize = true,
                    MainDiv = mainDivId,
                    SelectionOutlineColor = (graphics.SelectionOutlineColor != Color.Empty) ? AlfaColorTranslator.ToHtml(graphics.SelectionOutlineColor) : String.Empty,
                    SelectionOutlineWidth = graphics.SelectionOutlineWidth,
                    IsWebExport = aPresBg.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize),
                    IsAnimationEnabled = aPresBg.IsAnimationEnabled && aPresBg.RenderForWebExport == WebExportRenderingOptions.None,
                    DrillDownServerEvent = PresentationEventType.DrillDown_Request.ToString(),
                    CommitSelectionServerEvent = PresentationEventType.CommitSelection.ToString()
                };

                PortfolioGraphicsModel responseModel = new()
                {
                    GraphicsType = "sunray-graphics",
                    ControlData = controlDataModel,
                    HtmlContent = html,
                    SvgContainerRectangle = new ControlRectangle() { Top = 1, Bottom = 1, Left = 1, Right = 1, Dock = "Fill" }
                };

                SetCommonPresentationObjectProperties(responseModel, aControl);
                // The overflow style is added after the common properties; with "auto" the
                // container scrolls when the diagram is larger than it.
                responseModel.Styles.Add("overflow", "auto");

                return responseModel;
            }
            finally
            {
                // Restoring only after a resize leaves graphics that were not resized untouched.
                if (adjustingSizeToFittedSize)
                {
                    graphics.Width = prevWidth;
                    graphics.Height = prevHeight;
                }
            }
        }
	}
}

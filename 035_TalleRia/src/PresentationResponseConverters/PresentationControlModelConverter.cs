/*
 * Converts one server-side presentation object model into a single client container that bundles
 * an optional toolbar, an optional captionbar and the converted presentation object. Convert first
 * builds the toolbar and captionbar through their injected converters. It then dispatches on the
 * runtime type of the model to a type-specific converter: some are injected, some are static, and
 * two are resolved from the service provider at call time. Several branches then overwrite the
 * already-built toolbar's title or graphics type from the object's own data, so the bar conversion
 * has to run before the dispatch.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.PresentationObjectsClientModels;
using TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.Chart;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using MibeNor.Model.Response.AlfaControlModels.Matrix;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Calendar;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.HtmlViewControl;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using MibeNor.Model.Response.AlfaControlModels.TreeDiagram;
using TalleRia.Support;
using Microsoft.Extensions.DependencyInjection;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// Implements the converter interface for the base presentation object model and hands each
    /// concrete model type to a narrower converter held in the fields below.
    /// </summary>
    public class PresentationControlModelConverter : IPresentationModelToClientModelConverter<MibeNor.Model.Response.PresentationObjectModel>
    {
        /// <summary>
        /// The toolbar built by this converter is edited afterwards by the chart, word cloud and
        /// adaptive card branches, which set its title and, for the latter two, its graphics type.
        /// </summary>
        private readonly IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> _toolbarConverter;
        private readonly IPresentationModelToClientModelConverter<PresentationObjectCaptionbarModel> _captionbarConverter;
        private readonly IPresentationModelToClientModelConverter<PropertyGridModel> _propertyGridConverter;

        //Dataset control converters
        private readonly HierarchyDataSetModelConverter _datasetConverter;

        //Portfolio model converter
        private readonly IPresentationModelToClientModelConverter<PortfolioGraphicsModel> _portfolioConverter;

        //WordsCloud model converter
        private readonly IPresentationModelToClientModelConverter<WordsCloudGraphicsModel> _wordscloudConverter;

        //Some converters (e.g. Explorer ) use other converters by direct injection, so SP is needed to be provided for invoking these converters  
        private readonly IServiceProvider _serviceProvider;
        //Diagram converter -> moved to DI because new converter depends on generic graphics controls diagrams templates management
        private readonly IPresentationModelToClientModelConverter<PresentationDiagramModel> _diagramConverter;
        private readonly IPresentationModelToClientModelConverter<AdaptiveCardWidgetControlModel> _adaptiveCardConverter;
        //Html view control converter via DI
        private readonly HtmlViewControlModelConverter _htmlViewConverter;
        /// <summary>
        /// Unlike the interface-typed converters, the calendar, HTML view and legacy data table
        /// converters are held as concrete types and are called without awaiting.
        /// </summary>
        private readonly PresentationCalendarConverter _calendarConverter;
        private readonly IIconSourceUrlProvider _iconUrlProvider;
        private readonly IPresentationModelToClientModelConverter<DevExpDashboardModel> _dashboardConverter;
        private readonly LegacyDataTableModelConverter _legacyDataTableModelConverter;

        /// <summary>
        /// Takes fourteen dependencies and stores each one as given. The service provider is kept
        /// so that further converters can be resolved at conversion time rather than here.
        /// </summary>
        public PresentationControlModelConverter(
            IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> toolbarConverter,
            IPresentationModelToClientModelConverter<PresentationObjectCaptionbarModel> captionbatConverter,
            IPresentationModelToClientModelConverter<PropertyGridModel> propertyGridConverter,
            HierarchyDataSetModelConverter datasetConverter,
            IPresentationModelToClientModelConverter<PortfolioGraphicsModel> portfolioConverter,
            IPresentationModelToClientModelConverter<WordsCloudGraphicsModel> wordscloudConverter,
            IServiceProvider serviceProvider,
            IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.Diagram.PresentationDiagramModel>diagramConverter,
            IPresentationModelToClientModelConverter<AdaptiveCardWidgetControlModel>adaptiveCardConverter,
            HtmlViewControlModelConverter htmlViewConverter,
            PresentationCalendarConverter presentationCalendarConverter,
            IIconSourceUrlProvider iconSourceUrlProvider, 
            IPresentationModelToClientModelConverter<DevExpDashboardModel> dashboardConverter,
            LegacyDataTableModelConverter legacyDataTableModelConverter
            )
        {
            _toolbarConverter=toolbarConverter;
            _captionbarConverter=captionbatConverter;
            _propertyGridConverter=propertyGridConverter;
            _datasetConverter=datasetConverter;
            _portfolioConverter=portfolioConverter;
            _wordscloudConverter=wordscloudConverter;
            _serviceProvider=serviceProvider;
            _diagramConverter=diagramConverter;
            _adaptiveCardConverter=adaptiveCardConverter;
            _htmlViewConverter=htmlViewConverter;
            _iconUrlProvider=iconSourceUrlProvider;
            _dashboardConverter=dashboardConverter;
            _legacyDataTableModelConverter=legacyDataTableModelConverter;
            _calendarConverter=presentationCalendarConverter;
        }

        /// <summary>
        /// Yields exactly one container per call; an exception from a nested converter or a null
        /// check ends the sequence before anything is yielded. For each async nested converter only
        /// the first element of its sequence is used and cast to the expected client type, so an
        /// element of another type throws InvalidCastException.
        /// </summary>
        public async IAsyncEnumerable<TalleRia.Models.ClientContentModels.AlfaControlClientModelBase> Convert(MibeNor.Model.Response.PresentationObjectModel poModel)
        {
            //Toolbar
            TalleRia.Models.ClientContentModels.AlfaPresentationToolbarContentClientModel? ptb = null;
            if (poModel.HasToolbar)
            {
                //Toolbar converter usage
                var toolbar = poModel.Toolbar;
                // HasToolbar decides whether a toolbar exists. A true flag with a null Toolbar is
                // treated as an inconsistent model and fails the whole conversion, instead of
                // quietly producing a container without a toolbar.
                if (toolbar == null) throw new InvalidOperationException("Toolbar is null while HasToolbar property is set to true.");

                ptb = (TalleRia.Models.ClientContentModels.AlfaPresentationToolbarContentClientModel)await _toolbarConverter.Convert(toolbar).FirstAsync();
                // Copies the model's container id onto the converted toolbar, replacing whatever
                // id the toolbar converter produced.
                ptb.PresentationObjectContainerId = poModel.PresentationObjectContainerId; //Syncronization with toolbar ID
            }

            //Captionbar
            TalleRia.Models.ClientContentModels.AlfaPresentationCaptionbarContentClientModel? cpb = null;
            if (poModel.HasCaptionbar)
            {
                //Captionbar converter usage
                var captionbar=poModel.Captionbar;
                // Same consistency rule as for the toolbar: HasCaptionbar set to true with a null
                // Captionbar aborts the conversion.
                if (captionbar == null) throw new InvalidOperationException("Captionbar is null while HasCaptionbar property is set to true.");
                
                // The captionbar is converted here, but unlike the toolbar no dispatch branch
                // modifies it afterwards.
                cpb = (TalleRia.Models.ClientContentModels.AlfaPresentationCaptionbarContentClientModel)await _captionbarConverter.Convert(captionbar).FirstAsync();
            }

            //Converter selection
            TalleRia.Models.PresentationObjectsClientModels.PresentationObjectClientModelBase? pocm = null;
            // Type patterns are tested top to bottom and the first match wins. A model whose type
            // derives from more than one listed type takes the earlier case, and a model matching
            // none falls to default.
            switch (poModel)
            {
                //New Business graphics 
                case MibeNor.Model.Response.AlfaControlModels.Chart.BusinessGraphicsPlainChartControlModel bgm:
                    pocm = ChartModelConverter.Convert(bgm);
                    // Runs only when a toolbar exists, and replaces the converter's title even
                    // with null: if ChartModel or its Export is null, Title becomes null. For
                    // example, a chart whose export file name is "sales" gets a toolbar titled
                    // "sales".
                    if (ptb != null) ptb.Title=bgm.ChartModel?.Export?.FileName;
                    break;
                case MibeNor.Model.Response.AlfaControlModels.Dataset.PresentationDatasetModel dsm:
                    pocm=(PresentationObjectClientModelBase)await _datasetConverter.Convert(dsm).FirstAsync();
                    break;
                case MibeNor.Model.Response.AlfaControlModels.Diagram.PresentationDiagramModel dm:
                    pocm=(PresentationObjectClientModelBase)await _diagramConverter.Convert(dm).FirstAsync();
                    break;
                case MibeNor.Model.Response.AlfaControlModels.Matrix.PresentationMatrixModel mm:
                    pocm = MatrixModelConverter.Convert(mm);
                    break;
                case MibeNor.Model.Response.PresentationExplorerModel em:
                    // The explorer converter is resolved from the service provider on each call
                    // instead of being injected. GetRequiredService throws
                    // InvalidOperationException if no such converter is registered.
                    pocm= (PresentationObjectClientModelBase)await _serviceProvider.GetRequiredService<IPresentationModelToClientModelConverter<MibeNor.Model.Response.PresentationExplorerModel>>().Convert(em).FirstAsync();
                    break;
                case MibeNor.Model.Response.AlfaControlModels.PropertyGrid.PropertyGridModel pgm:
                    pocm = (PresentationObjectClientModelBase)await _propertyGridConverter.Convert(pgm).FirstAsync();
                    break;
                case MibeNor.Model.Response.PortfolioGraphicsModel portm:
                    pocm = (PresentationObjectClientModelBase)await _portfolioConverter.Convert(portm).FirstAsync();
                    break;
                case MibeNor.Model.Response.WordsCloudGraphicsModel wordscloudm:
                    pocm = (PresentationObjectClientModelBase)await _wordscloudConverter.Convert(wordscloudm).FirstAsync();
                    if (ptb != null)
                    {
                        // Both values are written even when null, so a word cloud without
                        // ControlData clears the toolbar title.
                        ptb.Title =wordscloudm?.ControlData?.Title;
                        ptb.GraphicsType =wordscloudm?.GraphicsType;
                    }
                    break;
                //Data absent -> create/collect and supply as ClientControlModel
                case MibeNor.Model.Response.NoDataPresentationControlModel _:
                    // No converter runs here, so pocm stays null. The container is yielded with a
                    // null PresentationObject, while the toolbar and captionbar are still
                    // included.
                    break;
                case MibeNor.Model.Response.PresentationNotImplementedModel pm:
                    // Carries the server's control type, subtype and presentation type into a
                    // placeholder client model instead of failing.
                    pocm = new TalleRia.Models.PresentationObjectsClientModels.NotImplementedPresentationObjectClientModel
                    {
                        ControlType = pm.ControlType,
                        ControlSubtype = pm.ControlSubtype,
                        PresentationType = pm.PresentationType
                    };
                    break;
                case MibeNor.Model.Response.AlfaControlModels.TreeDiagram.PresentationTreeDiagramModel ptm:
                    // Resolved by its concrete type on each call, in the same way as the explorer
                    // converter.
                    pocm = (PresentationObjectClientModelBase)await _serviceProvider.GetRequiredService<PresentationTreeDiagramModelConverter>().Convert(ptm).FirstAsync();
                    break;
                case MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget.AdaptiveCardWidgetControlModel awm:
                    pocm = (PresentationObjectClientModelBase)await _adaptiveCardConverter.Convert(awm).FirstAsync();
                    if (ptb != null)
                    {
                        // The adaptive card's title and model type replace the toolbar's values,
                        // nulls included.
                        ptb.Title=awm.Title;
                        ptb.GraphicsType=awm.ControlModelType;
                    }
                    break;
                case HtmlViewControlModel hvm:
                    // This converter, like the legacy table and calendar converters below, returns
                    // the client model directly, so no first-element selection or cast is
                    // involved.
                    pocm = _htmlViewConverter.Convert(hvm);
                    break;
                case DevExpDashboardModel dbm:
                    pocm = (PresentationObjectClientModelBase)await _dashboardConverter.Convert(dbm).FirstAsync();
                    break;
                case LegacyDataTableModel ldm:
                    pocm=_legacyDataTableModelConverter.Convert(ldm);
                    break;
                case PresaentationCalendarModel pcm:
                    pocm=_calendarConverter.Convert(pcm);
                    break;
                default:
                    // Any model type without a case becomes a placeholder built from its runtime
                    // type, so an unhandled type produces a container rather than an exception.
                    pocm = new TalleRia.Models.PresentationObjectsClientModels.NotImplementedPresentationObjectClientModel(poModel.GetType());
                    break;
            }
            // Toolbar, Captionbar and PresentationObject may each be null, depending on the Has
            // flags and the branch taken.
            yield return new TalleRia.Models.PresentationObjectsClientModels.PresentationControlContainerClientModel { 
                Toolbar = ptb, 
                Captionbar = cpb,
                PresentationObject = pocm 
            };
        }
    }
}

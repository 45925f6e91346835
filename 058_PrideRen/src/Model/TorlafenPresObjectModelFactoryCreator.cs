/*
 * Chooses the model factory for a control's presentation object. An exact runtime-type lookup in a
 * static map comes first. Types not found there are matched by a pattern switch, which also
 * catches subclasses, and business graphics are split further by their graphic object. Factories
 * are resolved from the service provider, except the injected no-data factory, which is returned
 * as it is.
 */
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace PrideRen.Model
{
    public class AlfaPresObjectModelFactoryCreator {

        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Fallback returned for business graphics with an unmatched graphic object and for matrix
        /// subclasses.
        /// </summary>
        private readonly NoDataPresentationObjectFactory _noDataFactory;

        public AlfaPresObjectModelFactoryCreator(IServiceProvider serviceProvider, NoDataPresentationObjectFactory noDataFactory)
        {
            _serviceProvider = serviceProvider;
            _noDataFactory = noDataFactory;
        }

        /// <summary>
        /// Keys are exact types: the result of GetType() is compared by equality, so a subclass of
        /// a mapped type misses the map and goes to the switch. Both data-set types share one
        /// factory.
        /// </summary>
        private static readonly Dictionary<Type, Type> _presObjTypeToModelFactoryTypeMap = new Dictionary<Type, Type>()
        {
            {typeof(MultilevelPresentationDataSet), typeof(PresentationDatasetModelFactory)},
            {typeof(AlfaPresentationDataSet), typeof(PresentationDatasetModelFactory)},
            {typeof(AlfaPresentationExplorer), typeof(PresentationExplorerModelFactory)},
            {typeof(AlfaPresentationDiagram), typeof(PresentationDiagramModelFactory)},
            {typeof(AlfaPresentationTreeDiagram), typeof(NextGen.PresentationModelFactories.PresentationTreeDiagramModelFactory)},
            {typeof(AlfaMatrix), typeof(PresentationMatrixModelFactory)},
            {typeof(AlfaPresentationPropertyGrid), typeof(NextGen.PresentationModelFactories.PropertyGridModelFactory)},
            {typeof(AlfaPresentationSelector), typeof(NextGen.PresentationModelFactories.SelectorControlFactory)},
            {typeof(AlfaDocumentDesktop), typeof(NextGen.PresentationModelFactories.DocumentDesktopModelFactory)},
            {typeof(AlfaPresentationDesignTree), typeof(PresentationDesignTreeModelFactory)},
            {typeof(AlfaPresentationWidget), typeof(NextGen.PresentationModelFactories.WidgetPresentationControlFactory)},
            {typeof(AlfaPresentationHtml), typeof(NextGen.PresentationModelFactories.HtmlViewModelFactory)},
            {typeof(AlfaPresentationDataTable), typeof(LegacyDataTableModelFactory)},
            {typeof(AlfaPresentationCalendar),typeof(NextGen.PresentationModelFactories.PresentationCalendarModelFactory)}
        };

        public AlfaControlModelFactoryBase CreateFactory(AlfaControl aControl)
        {
            var presObj = aControl.PresentationObject;
            if (presObj == null)
            {
                // Only the two dummy subtypes of a Presentation control may lack a presentation
                // object, and the null they get means no factory; any other control without one
                // throws.
                if (aControl.Type == "Presentation" && (aControl.SubType == "DummyForBFItem" || aControl.SubType == "DummyForCAItem"))
                {
                    return null;
                } 
                throw new InvalidOperationException("Presentation Object is null while called AlfaPresObjectModelFactoryCreator");
            }

            var presObjType = presObj.GetType();
            if (_presObjTypeToModelFactoryTypeMap.TryGetValue(presObjType, out Type factoryType))
            {
                return (AlfaControlModelFactoryBase)_serviceProvider.GetRequiredService(factoryType);
            }

            Type factoryTypeToUse;
            // Cases are tried top to bottom, and the first matching type wins.
            switch (presObj)
            {
                // A business-graphics object is classified by its GraphicObject, not by its own
                // type.
                case AlfaPresentationBusinessGraphics bizGraphics:
                    switch (bizGraphics.GraphicObject)
                    {
                        case AlfaFusionChartsBusinessGraphicBase fusionChartGraph:
                            // Charts whose vendor is AnyServer get the plain chart factory; every
                            // other vendor gets the FusionCharts factory.
                            if (fusionChartGraph.WebClientVendor == AlfaCore.SolutionOptions.ChartWebClientVendor.AnyServer)
                            {
                                factoryTypeToUse = typeof(BusinessGraphicsPlainChartModelFactory);
                            }
                            else
                            {
                                factoryTypeToUse = typeof(BusinessGraphicsFusionChartsChartModelFactory);
                            }
                            break;

                        case SunrayDiagramGraphics sunrayGraphics:
                            factoryTypeToUse = typeof(PrideRen.Infrastructure.SunrayDiagramModelFactory);
                            break;

                        case WordsCloudGraphics wordsCloudGraphics:
                            factoryTypeToUse = typeof(NextGen.PresentationModelFactories.WordsCloudModelFactory);
                            break;

                        case AlfaPortfolioGraphics portfolioGraphics:
                            factoryTypeToUse = typeof(NextGen.PresentationModelFactories.PortfolioGraphicsModelFactory);
                            break;
                        
                        default:
                            // Returned directly rather than resolved, so callers receive the
                            // instance held in _noDataFactory.
                            return _noDataFactory;
                    }
                    break;
                case AlfaPresentationGanttDiagram gantt:
                    factoryTypeToUse = typeof(BusinessGraphicsGanttDiagramModelFactory);
                    break;
                case AlfaMatrix alfaMatrix:
                    // TorlafenMatrix is in the map, so only a subclass of it reaches this case.
                    return _noDataFactory;
                case AlfaDevExpDashboardPresentationObject alfaDashboard:
                    factoryTypeToUse = typeof(NextGen.PresentationModelFactories.DevExpDashboardModelFactory);
                    break;
                default:
                    // A presentation object that matches nothing above still gets a factory
                    // instead of null.
                    factoryTypeToUse = typeof(PresentationNotImplementedModelFactory);
                    break;
            }


            // Reached only by the cases that set factoryTypeToUse; GetRequiredService throws if
            // that type is not registered.
            return (AlfaControlModelFactoryBase)_serviceProvider.GetRequiredService(factoryTypeToUse);
        }
    }
}

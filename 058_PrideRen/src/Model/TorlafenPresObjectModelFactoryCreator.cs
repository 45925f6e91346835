using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace PrideRen.Model
{
    /// <summary>
    /// Chooses the model factory from the presentation object's runtime type.
    /// </summary>
    public class TorlafenPresObjectModelFactoryCreator {

        private readonly IServiceProvider _serviceProvider;
        private readonly NoDataPresentationObjectFactory _noDataFactory;

        public TorlafenPresObjectModelFactoryCreator(IServiceProvider serviceProvider, NoDataPresentationObjectFactory noDataFactory)
        {
            _serviceProvider = serviceProvider;
            _noDataFactory = noDataFactory;
        }

        private static readonly Dictionary<Type, Type> _presObjTypeToModelFactoryTypeMap = new Dictionary<Type, Type>()
        {
            {typeof(MultilevelPresentationDataSet), typeof(PresentationDatasetModelFactory)},
            {typeof(TorlafenPresentationDataSet), typeof(PresentationDatasetModelFactory)},
            {typeof(TorlafenPresentationExplorer), typeof(PresentationExplorerModelFactory)},
            {typeof(TorlafenPresentationDiagram), typeof(PresentationDiagramModelFactory)},
            {typeof(TorlafenPresentationTreeDiagram), typeof(NextGen.PresentationModelFactories.PresentationTreeDiagramModelFactory)},
            {typeof(TorlafenMatrix), typeof(PresentationMatrixModelFactory)},
            {typeof(TorlafenPresentationPropertyGrid), typeof(NextGen.PresentationModelFactories.PropertyGridModelFactory)},
            {typeof(TorlafenPresentationSelector), typeof(NextGen.PresentationModelFactories.SelectorControlFactory)},
            {typeof(TorlafenDocumentDesktop), typeof(NextGen.PresentationModelFactories.DocumentDesktopModelFactory)},
            {typeof(TorlafenPresentationDesignTree), typeof(PresentationDesignTreeModelFactory)},
            {typeof(TorlafenPresentationWidget), typeof(NextGen.PresentationModelFactories.WidgetPresentationControlFactory)},
            {typeof(TorlafenPresentationHtml), typeof(NextGen.PresentationModelFactories.HtmlViewModelFactory)},
            {typeof(TorlafenPresentationDataTable), typeof(LegacyDataTableModelFactory)},
            {typeof(TorlafenPresentationCalendar),typeof(NextGen.PresentationModelFactories.PresentationCalendarModelFactory)}
        };

        public TorlafenControlModelFactoryBase CreateFactory(TorlafenControl aControl)
        {
            var presObj = aControl.PresentationObject;
            if (presObj == null)
            {
                // Only these two dummy Presentation subtypes may lack an object. They yield null,
                // meaning no factory. Any other case throws.
                if (aControl.Type == "Presentation" && (aControl.SubType == "DummyForBFItem" || aControl.SubType == "DummyForCAItem"))
                {
                    return null;
                } 
                throw new InvalidOperationException("Presentation Object is null while called TorlafenPresObjectModelFactoryCreator");
            }

            var presObjType = presObj.GetType();
            // This is an exact-type lookup, so subclasses of mapped types miss it and fall through
            // to the pattern switch.
            if (_presObjTypeToModelFactoryTypeMap.TryGetValue(presObjType, out Type factoryType))
            {
                return (TorlafenControlModelFactoryBase)_serviceProvider.GetRequiredService(factoryType);
            }

            Type factoryTypeToUse;
            switch (presObj)
            {
                case TorlafenPresentationBusinessGraphics bizGraphics:
                    // The chart factory depends on the wrapped graphic object, and for fusion
                    // charts also on the configured web client vendor.
                    switch (bizGraphics.GraphicObject)
                    {
                        case TorlafenFusionChartsBusinessGraphicBase fusionChartGraph:
                            if (fusionChartGraph.WebClientVendor == TorlafenCore.SolutionOptions.ChartWebClientVendor.AnyServer)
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

                        case TorlafenPortfolioGraphics portfolioGraphics:
                            factoryTypeToUse = typeof(NextGen.PresentationModelFactories.PortfolioGraphicsModelFactory);
                            break;
                        
                        default:
                            // A graphic kind with no matching case gets the no-data factory
                            // instead of the not-implemented one.
                            return _noDataFactory;
                    }
                    break;
                case TorlafenPresentationGanttDiagram gantt:
                    factoryTypeToUse = typeof(BusinessGraphicsGanttDiagramModelFactory);
                    break;
                case TorlafenMatrix torlafenMatrix:
                    // TorlafenMatrix is in the map, so only a subclass of it reaches this case.
                    return _noDataFactory;
                case TorlafenDevExpDashboardPresentationObject torlafenDashboard:
                    factoryTypeToUse = typeof(NextGen.PresentationModelFactories.DevExpDashboardModelFactory);
                    break;
                default:
                    factoryTypeToUse = typeof(PresentationNotImplementedModelFactory);
                    break;
            }


            return (TorlafenControlModelFactoryBase)_serviceProvider.GetRequiredService(factoryTypeToUse);
        }
    }
}

/*
 * Registers the view-rendering services with the ASP.NET Core dependency injection container: one
 * application-wide singleton, two per-request scoped objects and many transient converters. Many
 * converters are keyed by a closed generic interface such as
 * IPresentationModelToClientModelConverter<T>, so a consumer asks for the converter of a model
 * type and receives the matching class; the others are registered under their concrete type.
 * Transient converters resolved within one request share that request's scoped objects.
 * Registration order matters only where a service type appears more than once, because a single
 * resolve then returns the last entry.
 */
using TalleRia.PresentationResponseConverters;
using MibeNor.ServiceProviders;
using TalleRia.Support;
using MibeNor.Model.Response;
using TalleRia.Models.ClientContentModels.DxDataGrid;
using MibeNor.Model.Response.Masthead;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.ControlToolbar;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using MibeNor.Model.Response.EventNotifications;
using MibeNor.Model.Response.AlfaControlModels.Toast;
using MibeNor.Model.Response.AlfaControlModels.LifeCycleEditor;
using MibeNor.Model.Response.DataQualityFindings;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Html;
using System.Text.Encodings.Web;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels;
using TalleRia.Models.ClientContentModels;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using System.Web;
using DevExtreme.AspNet.Data;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Widget;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard;
using TalleRia.PresentationResponseConverters.SimpleControlConverters;
using Microsoft.Extensions.DependencyInjection;
using TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
using TalleRia.PresentationResponseConverters.FilterBuilder;
using TalleRia.Models.ClientContentModels.DxMenu;
using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Startup
{
    /// <summary>
    /// Static registration holder with no instance state; callers use ConfigureViews directly.
    /// </summary>
    public class Configure
    {
        /// <summary>
        /// Adds registrations to the given collection. They take effect only if this runs before
        /// the service provider is built from it, and calling it twice adds every registration a
        /// second time.
        /// </summary>
        public static void ConfigureViews(IServiceCollection services)
        {
            //singleton scope -> as a service
            services.AddSingleton<MediaInfoAccessor>();

            //Request scope services - scope stays while the http request gets processed
            services.AddScoped<ControlStylesHelper>();

            // One ViewCompositionState per request, so every converter resolved while handling
            // that request sees the same instance and its state, and a new request starts with a
            // fresh one.
            services.AddScoped<ViewCompositionState>();

            // Resolving IPresentationModelToClientModelConverter<AlfaViewModel> creates a new
            // AlfaViewResponseConverter each time; asking for the concrete
            // AlfaViewResponseConverter itself fails unless it is registered separately.
            services.AddTransient<IPresentationModelToClientModelConverter<AlfaViewModel>, AlfaViewResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<ContentAreaModel>, ContentAreaResponseConverter>();
            // For example, a request for the converter of DialogModel is served by
            // MessageDialogResponseConverter, so the class chosen does not have to share the
            // model's name.
            services.AddTransient<IPresentationModelToClientModelConverter<DialogModel>, MessageDialogResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<AboutBriritorDialogModel>, AboutBriritorDialogResponseConverter>();
            // Registered by concrete type only, so consumers must inject
            // EditDialogResponseConverter itself rather than an interface.
            services.AddTransient<EditDialogResponseConverter>();

            services.AddTransient<SubViewResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<EditSearchModel>, EditSearchConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<SearchControlModel>, SearchControlConverter>();
            // The model type is fully qualified here, binding the converter to the FilePickerModel
            // under MibeNor.Model.Response.AlfaControlModels.
            services.AddTransient<IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.FilePickerModel>, FilePickerConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<MastHeadModel>, MastheadResponseConverter>();
            services.AddTransient<BreadcrumbResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PresentationObjectCaptionbarModel>, PresentationObjectCaptionbarConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PresentationObjectModel>, PresentationControlModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PresentationObjectToolbarModel>, PresentationObjectToolbarConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PropertyGridModel>, AlfaPropertyGridModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<TabControlModel>, TabsControlConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PresentationExplorerModel>, PresentationExplorerModelConverter>();
            // ExplorerTreeConverter is registered under three service types. Each registration is
            // independent and transient, so the three interfaces resolve to separate instances
            // that share no state.
            services.AddTransient<IControlUpdateResponseConverter<ExplorerUpdateModel>, ExplorerTreeConverter>();
            services.AddTransient<IControlUpdateResponseConverter<ExplorerSearchResultModel>, ExplorerTreeConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<ExplorerTreeModel>, ExplorerTreeConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PortfolioGraphicsModel>, AlfaPortfolioGraphicsModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<WordsCloudGraphicsModel>, AlfaWordsCloudGraphicsModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<LifeCycleEditorModel>, LifeCycleEditorControlConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<AlfaSliderModel>, AlfaSliderModelConverter>();
            // HierarchyDataSetModelConverter and the masthead helpers registered by class below
            // are resolvable only by class name, not through a converter interface.
            services.AddTransient<HierarchyDataSetModelConverter>();
            services.AddTransient<MastheadComboBoxButtonModelResponseConverter>();
            // IModelElementConverter takes the source model and the client model as its two type
            // arguments, so the pair here maps ProductLogoModel to AlfaProductLogoClientModel.
            services.AddTransient<IModelElementConverter<ProductLogoModel, AlfaProductLogoClientModel>, MastheadLogoModelResponseConverter>();
            services.AddTransient<MastheadProfileSwitcherModelResponseConverter>();
            services.AddTransient<IModelElementConverter<MastHeadTextInputAutoComplete, DxSearchBoxClientModel>, MastHeadTextInputAutoCompleteResponseConverter>();
            services.AddTransient<IModelElementConverter<MastheadComboBox, DxDropDownBoxClientModel>, MastheadComboBoxModelResponseConverter>();
            services.AddTransient<IModelElementConverter<MenuModel, MenuClientModel>, MenuModelReponseConverter>();
            services.AddTransient<IModelElementConverter<MastheadComboBox, DxDropDownBoxClientModel>, MastheadComboBoxModelResponseConverter>();
            services.AddTransient<AlfaPropertyGridValidationResponseConverter>();
            services.AddTransient<AlfaPropertyGridEditorDataResponseConverter>();
            services.AddTransient<PicturePickerConverter>();
            services.AddTransient<ValidationResponseConverter>();
            services.AddTransient<ViewUpdateModelConverter>();
            services.AddTransient<ViewHostingModelConverter>();
            services.AddTransient<ControlModelConverter>();
            // The renderer is consumed through IDynamicJavaScriptRenderer, so
            // DynamicJScriptRenderer can be replaced by registering another implementation of that
            // interface.
            services.AddTransient<IDynamicJavaScriptRenderer, DynamicJScriptRenderer>();
            services.AddTransient<ViewToStringRenderer>();
            services.AddTransient<PresentationObjectToolbarStateConverter>();
            services.AddTransient<PresentationObjectCaptionBarStateConverter>();
            services.AddTransient<ContentAreaToolbarStateConverter>();
            services.AddTransient<SelectorControlConverter>();
            services.AddTransient<IconSourceConverter>();
            services.AddTransient<ValidationResultDerivedModelsConverter>();
            services.AddTransient<UploadedFilesValidationResultConverter>();
            // With a transient registration, each resolve of FileDownloadResponseConverter
            // constructs a new object, along with any transient objects its constructor requires.
            services.AddTransient<FileDownloadResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<DiagramDesignerDialogModel>, DiagramDesignerDialogResponseConverter>();

            #region Complex response converters

            services.AddTransient<IPresentationModelToClientModelConverter<MastheadUpdateModel>, MastheadUpdateResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<MainNavigationMenuModel>, MainNavigationMenuResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<EventNotificationsBoxModel>, EventNotificationBoxResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<AccordionControlModel>, AccordionControlConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<GenericListModel>, GenericListConverter>();


            services.AddTransient<IPresentationModelToClientModelConverter<EventNotificationCenterViewModel>, EventNotificationCenterViewModelResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<DataQualityFindingsControlModel>, DataQualityFindingsControlModelResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<ControlToolbarModel>, ControlToolbarModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<NavigateUrlModel>, NavigateUrlModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<LoginPageModel>, LoginResponseConverter>();
            // Each interface entry closes the generic over one model type. A converter for a new
            // model type needs a new line of the same shape, or requests for that type fail to
            // resolve.
            services.AddTransient<IPresentationModelToClientModelConverter<SystemMessageToastModel>, SystemMessageToastConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<LegendControlModel>, LegendConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<FilterBuilderControlModel>, AlfaFilterBuilderModelConverter>();
            // From here on most entries are concrete-type registrations, so a class that needs one
            // of them must name the concrete class as its constructor parameter.
            services.AddTransient<MenuItemModelResponseConverter>();
            services.AddTransient<IconConverter>();
            services.AddTransient<AlfaIconElementModelConverter>();
            services.AddTransient<ContextMenuConverter>();
            services.AddTransient<AlfaBaseResponseConverter>();
            services.AddTransient<ValueFieldConverterHelper>();
            services.AddTransient<ValueControlConverter>();
            services.AddTransient<ExactControlStyleConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<WidgetPresentationControlModel>, WidgetPresentationControlModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<AdaptiveCardWidgetControlModel>, AdaptiveCardControlModelConverter>();
            services.AddTransient<PresentationTreeDiagramModelConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<DevExpDashboardModel>, DevExpDashboardControlConverter>();
            services.AddTransient<DGraphResponseConverter>();
            services.AddTransient<IPresentationModelToClientModelConverter<PresentationDiagramModel>, DiagramModelConverter >();
            services.AddTransient<DiagramDesignerInteractionModelConverter>();
            services.AddTransient<HtmlViewControlModelConverter>();
            services.AddTransient<ContentAreaFetchItemsModelConverter>();
            services.AddTransient<DDColorPickerConverter>();
            services.AddTransient<DevExpressDashboardUpdateModelConverter>();
            services.AddTransient<LegacyHTMLRenderingModelConverter>();
            services.AddTransient<LegacyDataTableModelConverter>();
            services.AddTransient<ContentPatternReplacer>();
            services.AddTransient<IPresentationModelToClientModelConverter<TableOfContentControlModel>, TableOfContentControlConverter>();
            // The transient lifetime gives each consumer its own PresentationCalendarConverter, so
            // per-instance fields are never shared between consumers.
            services.AddTransient<PresentationCalendarConverter>();

            #endregion
        }

    }
}

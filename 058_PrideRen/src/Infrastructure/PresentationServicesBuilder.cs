/*
 * Registers the presentation layer's services with a Microsoft dependency injection container, and
 * can also build a self-contained host for desktop or console tools. BuildPresentationServices
 * binds and checks the session options, runs the core configurator, and then runs plugin builders
 * that it loads by type name. After that it adds singletons, scoped services, transient services
 * and the model, button and subview factories. The management-application path first sets the
 * options in code, then calls BuildPresentationServices and swaps in its own logger factory.
 * CreateStandaloneAppScope wraps that path in a generic host and returns a scope that disposes the
 * host along with itself.
 */
using QuanoLix;
using AlfaCore.Infrastructure;
using MibeNor.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MibeNor.Model.Configuration;
using AlfaCore.ModelSource.ModelSourceServices;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using PrideRen.SubViews.PresObjButtonOpSubviews;
using AlfaCore.UserNotifications;
using AlfaCore.DataQualityRules;
using Microsoft.Extensions.Logging;
using MibeNor.Factories;
using System.Collections.Generic;
using System.Linq;
using ObdaLix.LabelLayout;
using MibeNor.Model.Common;
using PrideRen.ContentArea;
using PrideRen.AlfaViewRelatedClasses;
using PrideRen.Model;
using PrideRen.AutoSuggestLists;
using AlfaCore.ModelSource;
using PrideRen.DesignSupport;
using Microsoft.Extensions.Hosting;
using System;
using PrideRen.NextGen;
using PrideRen.InplaceEditing;
using MibeNor.ResourceProviders;
using System.IO;
using PrideRen.SubViews;
using PrideRen.NextGen.PresentationModelFactories;
using AlfaCore;
using PrideRen.NextGen.PresentationModelFactories.EventNotificationsFactories;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using PrideRen.PresentationDataSet;
using PrideRen.PresentationEventHandlers;
using PrideRen.PresentationExport;
using Microsoft.Extensions.Options;
using QuanoLix.Cryptography;

namespace PrideRen.Infrastructure {
 
    #region Briritor framework specific services builder

    /// <summary>
    /// Stateless registration helper. Its only field is the plugin type-name list, and every method
    /// writes into the IServiceCollection it is given, so calling a method twice adds its
    /// registrations twice.
    /// </summary>
    public static class PresentationServicesBuilder {

        /// <summary>
        /// Assembly-qualified names in "Namespace.Type,Assembly" form. Each name is resolved at
        /// startup with Type.GetType, and a name whose assembly cannot be found is skipped without
        /// error.
        /// </summary>
        private static readonly string[] _exportedServicesBuilders = { "ZendeLin.ZendeLinServicesBuilder,ZendeLin"};
        /// <summary>
        /// Entry point for the web host. Option validation is deferred: the PostConfigure checks
        /// below run only when the options are first resolved, not during this call. For
        /// single-instance resolution the last registration of a service type wins, so the order of
        /// the Add calls in this method decides which implementation applies.
        /// </summary>
        public static void BuildPresentationServices(IServiceCollection services, IConfiguration configuration) {
   
            #region  SOLUTION RELATED SERVICES AND OPTIONS
            // Establishes briritor configuration properties
            services
                .Configure<BriritorPresentationSessionServiceOptions>(configuration.GetSection("BriritorPresentationSessionServiceConfig"))
                .PostConfigure<BriritorPresentationSessionServiceOptions>(options => {
                    // validate redurant blank value may left by configuration for 
                    // an empty solution resetters configuration table
                    if (string.IsNullOrEmpty(options.runtimeFilesVirtualRoot)) {
                        // Default virtual folder name, applied only when the bound section leaves
                        // the value null or empty.
                        options.runtimeFilesVirtualRoot = "Runtime";
                    }

                    if (string.IsNullOrEmpty(options.runtimeFolderPhysicalPath)) {
                        // This runs before the alias check further down, so the alias passed here
                        // has not been validated yet.
                        options.runtimeFolderPhysicalPath = BriritorPresentationSessionServiceOptions.GetDefaultRuntimeFolderPath(options.alias);
                    }

                    // Null means the section gave no timeout, and the class-level default is used
                    // in that case.
                    if (options.sessionTimeout == null) {
                        options.sessionTimeout = BriritorPresentationSessionServiceOptions.DefaultSessionTimeout;
                    }
                    
                    // Throws when the options are first built, typically when the first consumer
                    // reads IOptions<BriritorPresentationSessionServiceOptions>.Value, not at
                    // registration time. Both checks here protect GetAuthenticationMode below,
                    // which reads this file and alias.
                    if ( string.IsNullOrEmpty(options.msfile)) {
                        throw new InvalidOperationException("Briritor Alias File Path was not configured.");
                    }

                    // The same deferred failure as the file path check. The alias is needed to
                    // look up the authentication mode below.
                    if ( string.IsNullOrEmpty(options.alias)) {
                        throw new InvalidOperationException("Briritor Alias Name was not configured.");
                    }

                    // Copied into a new array with ToArray, so changes to this options instance do
                    // not write back into the shared default collection.
                    if (options.SolutionResetters == null) {
                        options.SolutionResetters = BriritorPresentationSessionServiceOptions.DefaultSolutionResetters.ToArray();
                    }

                    // Always overwritten, never taken from configuration. The mode is read from
                    // the alias file each time the options are built, and a read error falls back
                    // to the mode read so far instead of throwing.
                    options.authenticationModes = GetAuthenticationMode(configuration,options);
                   
                    // the default session caching duration
                    if (options.CacheDurationInSeconds == null) {
                        // The cache duration is stored as seconds. It is filled from the default
                        // only when the section gave none.
                        options.CacheDurationInSeconds = BriritorPresentationSessionServiceOptions.DefaultCacheDuration.ToSeconds();
                    }

                });
            // Establishes general webserver runtime options
            services.Configure<SharedPresentationServiceOptions>(options => {
                // The event names are the enum member names as strings. For example,
                // PresentationEventType.WebPolling becomes "WebPolling", so renaming an enum
                // member changes the name the client must send.
                options.ValidateFileViewerRequestEventName = PresentationEventType.ValidateFileViewRequest.ToString();
                options.DataSetLoadEventName = PresentationEventType.DS_ShapeData.ToString();
                options.DataSetUpdateEventName = PresentationEventType.DS_UpdateData.ToString();
                // The property name under which a saving request carries its payload.
                options.SavingDataRequestObjectPropertyName = "data";
                options.DevExpressDashboardRequestEventName = PresentationEventType.DevExpessDashboard_Request.ToString();
                options.NavigateAppLinkEventName = PresentationEventType.NavigateAppLink.ToString();
                // The query-string parameter name used for the application's own parameters.
                options.AlfaQueryParam = "torlafen_param";
                options.ServerPollForEventsEventName = PresentationEventType.WebPolling.ToString();
                options.KeepAlivePresentationEventName = PresentationEventType.KeepAliveSession.ToString();
            });
            #endregion
            
            // Core services are registered before the plugin builders and everything below. A
            // later plain Add of the same service type therefore takes over single-instance
            // resolution from a core registration.
            new AlfaCore.Infrastructure.AlfaCoreConfigurator().Build(services, configuration);

            // load plugins
            var servicesBuilders = _exportedServicesBuilders.Select(tn => Type.GetType(tn));
            // Type.GetType returns null for a name it cannot resolve, and this check turns that
            // into a silent skip. A resolved type must have a public parameterless constructor and
            // implement IExportedServicesBuilder, otherwise CreateInstance or the cast throws and
            // startup stops.
            foreach (var servicesBuilderType in servicesBuilders) {
                if (servicesBuilderType != null) {
                    ((IExportedServicesBuilder)Activator.CreateInstance(servicesBuilderType))!.Build(services, configuration); 
                }
            }
            
            #region SINGLETONS

            // Singletons live for the life of the root provider and are shared by all requests and
            // sessions.
            services.AddSingleton<IExceptionInterpreter, DefaultExceptionInterpreter>();

            services.AddSingleton<IRuntimeFilesDownloadService, PresentationCoreRuntimeFilesDownloadService>();

            services.AddSingleton<ISharedModelSourceAccessor, DefaultSharedModelSourceAccessor>();

            services.AddSingleton<IUserModelSourceFactory, DefaultUserModelSourceFactory>();

            services.AddSingleton<IUserSessionStateFactory, DefaultUserSessionStateFactory>();

            services.AddSingleton<IUserSessionStateAccessorFactory, DefaultUserSessionStateAccessorFactory>();
            
            services.AddSingleton<IUnauthorizedSessionStateFactory, DefaultUnauthorizedSessionStateFactory>();

            services.AddSingleton<ISessionsCache, DefaultSessionsCache>();
            
            services.AddSingleton<IClientMediaUnitProvider, DefaultClientMediaUnitProvider>();
            
            services.AddSingleton<ISingleSingonDirectory, DefaultSingleSingonDirectory>();

            services.AddSingleton<IUploadDownloadFileStorageProvider, FileSystemUploadDownloadFileStorageProvider>();

            // Registered as an IPostConfigureOptions, so it runs after the Configure delegate
            // above has filled in the event names.
            services.AddSingleton<IPostConfigureOptions<SharedPresentationServiceOptions>, SharedPresentationServiceOptionsPostConfigurator>();
            #endregion

            #region TRANSIENT SERVICES

            // Transient: a new instance is created for each resolution.
            services.AddTransient<ILoginLogoutProcessor, DefaultLoginLogoutProcessor>();

            services.AddTransient<IDesignProviderService, DesignProviderServiceImpl>();

            services.AddTransient<IDesignStartService, DesignStartServiceImpl>();

            services.AddTransient<IWidespreadChangesMonitor, DefaultWidespreadChangesMonitor>();

            // Scoped, unlike its neighbours: one instance per service scope, shared within a
            // request.
            services.AddScoped<IAlfaPresentationManagerAccessor, AlfaPresentationManagerAccessor>();

            services.AddScoped<IUserPresentationApplicationAccessor, DefaultUserPresentationApplicationAccessor>();

            // Transient, so each consumer gets its own manager instance.
            services.AddTransient<IUserEventsNotificationManager, UserNotificationsManager>();
            #endregion

            #region INTENTIONALLY PER-REQUEST INSTANCE

            // A new instance is created on each resolution, so no state is carried between
            // requests.
            services.AddTransient<PresentationExportObjectFactory>();

            services.AddTransient<ContentAreaPresentationHelper>();

            services.AddTransient<ControlDataSubmitHelper>();
            

            #endregion

            // A singleton outside the regions above. It is shared across all scopes.
            services.AddSingleton<IBriritorModelSourceFileProvider, BriritorModelSourceFileProvider>();
            
            services.AddScoped<DesignSupport.IAlfaAssistantManagerFactory, DesignSupport.DefaultAlfaAssistantManagerFactory>();

            // TryAdd leaves any IContentTypeProvider registered earlier, by core or a plugin, in
            // place. Otherwise it adds the standard extension-to-MIME mapping provider.
            services.TryAddSingleton<IContentTypeProvider>(sp => new FileExtensionContentTypeProvider());

            services.AddTransient<IAssociatedObjectPropertiesService, AssociatedObjectPropertiesService>();

            // The concrete list is registered as transient next to its factory interface, so each
            // resolution gets a new list.
            services.AddTransient<AutoSuggestSearchList>();
            services.AddTransient<IAutoSuggestSearchListFactory, AutoSuggestSearchListFactory>();

            // Scoped, so popup messages queued while handling one request stay in that request's
            // scope.
            services.AddScoped<IPopupMessagesQueue, DefaultPopupMessagesQueue>();

            // The factory groups are added after the single services above. Together with the
            // permission strategies and button factories, they make up most of the registrations.
            AddModelFactories(services);
           
            #region ACTION BUTTONS OPERATION SERVICES
            AddNonModelPresentationFactories(services);

            AddClassOperationFactories(services);

            #endregion
        }

        /// <summary>
        /// Registers the factories that build view models for the individual UI elements. Almost
        /// all are transient and registered as their concrete type, so consumers inject the class
        /// itself, not an interface.
        /// </summary>
        private static void AddModelFactories(IServiceCollection services) {

            #region Model source factories

            // One of the few entries here registered against an interface. Consumers asking for
            // IViewModelFactory get AlfaViewModelFactory.
            services.AddTransient<IViewModelFactory, AlfaViewModelFactory>();

            services.AddTransient<AboutBriritorDialogFactory>();

            services.AddTransient<ContentAreaModelFactory>();

            services.AddTransient<AnchorModelFactory>();
            services.AddTransient<ValueControlModelFactory>();
            services.AddTransient<PropertyGroupControlModelFactory>();
            services.AddTransient<BusinessGraphicsFusionChartsChartModelFactory>();
            services.AddTransient<BusinessGraphicsPlainChartModelFactory>();
            services.AddTransient<BusinessGraphicsGanttDiagramModelFactory>();
            services.AddTransient<LegacyDataTableModelFactory>();
            services.AddTransient<ButtonModelFactory>();
            services.AddTransient<CheckBoxModelFactory>();
            services.AddTransient<CheckedComboBoxModelFactory>();
            services.AddTransient<CheckedListBoxModelFactory>();
            services.AddTransient<ChildControlsFactory>();
            services.AddTransient<ColorPickerModelFactory>();
            services.AddTransient<ComboBoxModelFactory>();
            services.AddTransient<EditableComboBoxModelFactory>();
            services.AddTransient<DatePickerControlModelFactory>();
            services.AddTransient<EditDialogFactory>();
            services.AddTransient<SelectorDialogFactory>();
            services.AddTransient<EditSearchModelFactory>();
            services.AddTransient<SearchControlModelFactory>();
            services.AddTransient<ExplorerTreeModelFactory>();
            services.AddTransient<FileDownloadDialogFactory>();
            services.AddTransient<FilePickerModelFactory>();
            services.AddTransient<FileUploadDialogFactory>();
            services.AddTransient<FlowPanelModelFactory>();
            services.AddTransient<GroupBoxModelFactory>();
            services.AddTransient<HtmlInputModelFactory>();
            // Registered against its interface, so consumers inject IApplicationPageModelFactory,
            // not the class.
            services.AddTransient<IApplicationPageModelFactory, ApplicationPageModelFactory>();
            services.AddTransient<IconModelFactory>();
            services.AddTransient<LifeCycleEditorModelFactory>();
            services.AddTransient<ListBoxModelFactory>();
            services.AddTransient<ReorderModelFactory>();
            services.AddTransient<MainNavigationMenuModelFactory>();
            services.AddTransient<MastHeadModelFactory>();
            services.AddTransient<Breadcrumb.BreadcrumbModelFactory>();
            services.AddTransient<MessageDialogFactory>();
            services.AddTransient<NotImplementedModelFactory>();
            services.AddTransient<NoDataPresentationObjectFactory>();
            services.AddTransient<PanelModelFactory>();
            services.AddTransient<PicturePickerControlModelFactory>();
            services.AddTransient<PortfolioGraphicsModelFactory>();
            services.AddTransient<WordsCloudModelFactory>();
            services.AddTransient<PresentationDatasetModelFactory>();
            services.AddTransient<PresentationDiagramModelFactory>();
            services.AddTransient<PresentationTreeDiagramModelFactory>();
            services.AddTransient<PresentationMatrixModelFactory>();
            services.AddTransient<PresentationExplorerModelFactory>();
            services.AddTransient<PresentationDesignTreeModelFactory>();
            services.AddTransient<PresentationNotImplementedModelFactory>();
            services.AddTransient<PresentationObjectCaptionbarModelFactory>();
            services.AddTransient<PresentationObjectToolbarModelFactory>();
            services.AddTransient<DevExpDashboardModelFactory>();
            services.AddTransient<PropertyGridModelFactory>();
            services.AddTransient<RadioButtonGroupModelFactory>();
            services.AddTransient<SelectorControlFactory>();
            services.AddTransient<StaticTextModelFactory>();
            services.AddTransient<TabControlModelFactory>();
            services.AddTransient<TabPageModelFactory>();
            services.AddTransient<TextInputLookAheadModelFactory>();
            services.AddTransient<TextInputModelFactory>();
            services.AddTransient<TextInputMultilineControlModelFactory>();
            services.AddTransient<TimePickerControlModelFactory>();
            services.AddTransient<ViewHostingModelFactory>();
            services.AddTransient<AlfaSliderModelFactory>();
            services.AddTransient<SubViewModelFactory>();
            services.AddTransient<AlfaControlModelFactoryCreator>();
            services.AddTransient<EditTypeControlModeFactoryCreator>();
            services.AddTransient<AlfaPresObjectModelFactoryCreator>();
            services.AddTransient<DiagramDesignerModelFactory>();
            services.AddTransient<DiagramDesignerDialogFactory>();
            services.AddTransient<EventNotificationsBoxModelFactory>();
            services.AddTransient<EventNotificationItemModelFactory>();
            services.AddTransient<DataQualityFindingItemModelFactory>();
            services.AddTransient<PresentationCalendarModelFactory>();
            services.AddTransient<CategorizedVisualItemFactory>();
           
            // The subview registrations are added at this point in the sequence. They use their
            // own keys and generic service types, so their placement here only matters if one of
            // them shares a service type with another registration.
            ConfigureSubviewsFactories(services);

            services.AddTransient<AccordionControlModelFactory>();
            services.AddTransient<GenericListModelFactory>();
            services.AddTransient<LegendControlModelFactory>();
            services.AddTransient<NotificationEventTypesToNotificationCategoryMapper>();
            services.AddTransient<EventNotificationCenterViewModelFactory>();
            services.AddTransient<DataQualityFindingsControlModelFactory>();
            services.AddTransient<DocumentDesktopModelFactory>();
            services.AddTransient<PresentationExplorerUpdateModelFactory>();
            // A layout engine registered next to the chart label helper, not a model factory. It
            // is transient, so each resolution starts with a new engine.
            services.AddTransient<LabelsPlacementEngine>();
            services.AddTransient<BusinessGraphicsLabelsPlacementHelper>();
            services.AddTransient<SunrayDiagramModelFactory>();
            services.AddTransient<LoginPageModelFactory>();
            services.AddTransient<ExplorerContextMenuFactory>();
            services.AddTransient<LocaleConfigurationModelFactory>();
            services.AddTransient<UIThemeContentModelFactory>();
            services.AddTransient<ValueFieldFactoryHelper>();
            services.AddTransient<PropertyRangeHelper>();
            services.AddTransient<SelectionValidationHelper>();
            services.AddTransient<GenericInlineEditHelper>();
            services.AddTransient<DiagramModelFactory>();
            services.AddTransient<DDColorPickerModelFactory>();
            services.AddTransient<ExactControlStyleModelFactory>();
            services.AddTransient<WidgetPictureControlModelFactory>();
            services.AddTransient<WidgetTextControlModelFactory>();
            services.AddTransient<WidgetPresentationControlFactory>();
            // A customization manager, also transient. No instance is shared between consumers.
            services.AddTransient<CA_CustomizationManager>();
            services.AddTransient<DatasetClientSideSettingsManagerFactory>();
            services.AddTransient<AlfaUrlManager>();
            services.AddTransient<HtmlLiteralModelFactory>();
            services.AddTransient<PresentationDataSetClientSideStateModelFactory>();
            services.AddTransient<HtmlViewModelFactory>();
            services.AddTransient<EmbeddedHtmlModelFactory>();
            services.AddTransient<FilterBuilderModelFactory>();
            services.AddTransient<TableOfContentControlModelFactory>();

            #endregion
        }

        /// <summary>
        /// Holds only the two factories that produce presentation objects rather than view models.
        /// </summary>
        private static void AddNonModelPresentationFactories(IServiceCollection services) {
            services.AddTransient<ContentAreaFactory>();
            services.AddTransient<PresentationDatasetObjectFactory>();
        }

        

        /// <summary>
        /// Registers several implementations under the same interface. Resolving
        /// IEnumerable&lt;IButtonPermissionStrategy&gt; yields all 11 in registration order.
        /// Resolving a single IButtonPermissionStrategy yields the last one,
        /// DefaultButtonPermissionStrategy.
        /// </summary>
        private static void AddClassOperationFactories(IServiceCollection services) {
            services.AddTransient<IButtonPermissionStrategy, DeleteCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, DetachCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, CreateAndAddCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, ADIFCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, AEMFCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, NavigateCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, NavigateToDynamicWebLinkCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, NavigateToExternalUrlCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, NavigateToReportUrlCOButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategy, WorkflowCreateCOButtonPermissionStrategy>();
            // Registered last among the strategies, so it is the instance returned when one
            // IButtonPermissionStrategy is requested on its own.
            services.AddTransient<IButtonPermissionStrategy, DefaultButtonPermissionStrategy>();
            services.AddTransient<IButtonPermissionStrategyFactory, ButtonPermissionStrategyFactory>();
            // The 19 button factories are scoped. Within one scope, resolving
            // IEnumerable<IClassOperationButtonFactory> returns one instance of each, in this
            // order. Resolving it again in the same scope returns the same instances.
            services.AddScoped<IClassOperationButtonFactory, ActionButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, AddButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, AddToClipboardButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, ADIFButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, AEMFButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, CreateAsCopyButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, CreateButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, DeleteButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, DetachButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, EditButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, NavigateButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, NavigateToDynamicWebLinkButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, NavigateToExternalUrlButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, NavigateToReportUrlButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, WizardCreateAsCopyButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, WizardCreateButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, WizardEditButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, WorkflowCreateButtonFactory>();
            services.AddScoped<IClassOperationButtonFactory, CreateAndAddButtonFactory>();
            // Scoped like the button factories, so in one scope it is given the same factory
            // instances as any other consumer in that scope.
            services.AddScoped<IClassOperationButtonFactoryProvider, ClassOperationButtonFactoryProvider>();
            // The only customizer registered. Resolving
            // IEnumerable<IClassOperationButtonConfigCustomizer> returns just this one.
            services.AddScoped<IClassOperationButtonConfigCustomizer, InformationFlowCreateAsCopyCustomizer>();
        }

        /// <summary>
        /// Keyed registrations must be requested with the same key, for example
        /// GetRequiredKeyedService&lt;ISubViewFactory&lt;AlfaView&gt;&gt;("dataworkbench"). A plain
        /// non-keyed request for ISubViewFactory&lt;AlfaView&gt; does not return them.
        /// </summary>
        private static void ConfigureSubviewsFactories(IServiceCollection services) {
            services.AddTransient<SubviewFactoryHelper>();
            services.AddKeyedTransient<ISubViewFactory<AlfaView>, ViewFilterPopupFactory>("generic");
            services.AddKeyedTransient<ISubViewFactory<AlfaView>, DataWorkbenchViewFilterSubViewFactory>("dataworkbench");
            services.AddTransient<ViewBasedSubviewFactoryProvider>();
            services.AddTransient<ApplicationLevelSubviewCreator>();
            // String keys are compared exactly, so "UserSettings" and "usersettings" are different
            // keys.
            services.AddKeyedTransient<IApplicationLevelSubviewFactory, UserSettingsSubviewFactory>("UserSettings");
            services.AddKeyedTransient<IApplicationLevelSubviewFactory, UserPersonalInfoSubviewFactory>("UserPersonalInfo");
            services.AddKeyedTransient<IApplicationLevelSubviewFactory, HelpContextSubviewFactory>("Help");
            // Registered without a key, so ISubViewFactory<AlfaPOLegend> is resolved directly,
            // unlike the keyed AlfaView factories.
            services.AddTransient<ISubViewFactory<AlfaPOLegend>, LegendSubviewFactory>();
            services.AddTransient<PresentationObjectButtonOperationSubviewCreator>();
            // The keys here are ButtonOperation enum values. Key lookup uses Equals, so a caller
            // must pass the enum value; its name as a string would not match.
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchBusinessChartSettingsSubviewFactory>(ButtonOperation.CustomizeBusinessChartSettings);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchKanbanSettingsSubviewFactory>(ButtonOperation.CustomizeKanbanSettings);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchPortfolioChartSettingsSubviewFactory>(ButtonOperation.CustomizePortfolioReportSettings);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchGanttSettingsSubviewFactory>(ButtonOperation.CustomizeGanttSettings);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataSetCustomizeColumnsSubviewFactory>(ButtonOperation.CustomizeDSColumns);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchCustomizeCardSettingsSubviewFactory>(ButtonOperation.CustomizeCardSettings);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchCustomizeColumnsSubviewFactory>(ButtonOperation.CustomizeDWColumns);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, DataWorkbenchDataQualitySettingsSubviewFactory>(ButtonOperation.CustomizeDataQualitySettings);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, ContentAreaAddContentSubviewFactory>(ButtonOperation.CA_AddContent);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, ContentAreaShowHidePageSubviewFactory>(ButtonOperation.CA_ShowHidePage);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, AddPageToContentAreaSubviewFactory>(ButtonOperation.CA_AddPage);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, EditPageOfContentAreaSubviewFactory>(ButtonOperation.CA_EditPage);
            services.AddKeyedTransient<IPresentationObjectButtonOperationSubviewFactory, Design_POSettingsSubViewFactory>(ButtonOperation.Design_POSettings);
            services.AddTransient<ISubViewFactory<UserNotificationsParameters>, EventNotificationsBoxSubviewFactory>();
            services.AddTransient<ISubViewFactory<DataQualityFindingsParameters>, DataQualityFindingsSubviewFactory>();
            // Registered only as its concrete type, with no interface or key.
            services.AddTransient<ContentAreaGlobalFilterSubviewFactory>();
        }

        #endregion

        #region Windows app services

        // This function expects that app configures its IConfiguration instance in respect to allowing to find "BriritorPresentationSessionServiceConfig" section with Briritor Presentation Session data
        // So we won't need to write something like Configuration.AddJsonFile("appsettings.json").AddEnvironmentVariables();
        // in code. That will be taken care of. Hence also in Windows apps, this really makes sense. 
        // (Using appsettings.json is the convention).
        public static void BuildPresentationServicesForManagementApplicaions(IServiceCollection services, IConfiguration configuration, string applicationName) {
            // These values are set in code and copied into the options by the Configure delegate
            // below. BuildPresentationServices later binds the configuration section too, and
            // Configure actions run in registration order, so any key the section supplies
            // replaces the value set here.
            var opts = new BriritorPresentationSessionServiceOptions() {
                alias = applicationName, 
                runtimeFilesVirtualRoot = "Runtime",
                runtimeFolderPhysicalPath = BriritorPresentationSessionServiceOptions.GetDefaultRuntimeFolderPath(applicationName),
                msfile = Path.Combine(Directory.GetCurrentDirectory(), "briritorms.xml"),
                useNLog = false
            };
            
            // The lambda captures opts, so every options instance built gets the same values.
            // msfile and alias are both set, so the later PostConfigure checks pass unless the
            // section overrides them with empty values.
            services.Configure<BriritorPresentationSessionServiceOptions>(options => {
                options.alias = opts.alias;
                options.runtimeFolderPhysicalPath = opts.runtimeFolderPhysicalPath;
                options.runtimeFilesVirtualRoot = opts.runtimeFilesVirtualRoot;
                options.msfile = opts.msfile;
                options.useNLog = opts.useNLog;
            });

            // The logging options are fixed here: level Information for "Default", and NLog turned
            // off.
            var logOptions = new BriritorLoggingOptions() {
                AliasName = string.Empty,
                ConfiguredLogLevels = new Dictionary<string, LogLevel>() { { "Default", LogLevel.Information } },
                InitFromRuntimeEnvironment = true,
                UseNLog = false
            };

            services.Configure<BriritorLoggingOptions>(options => {
                options.AliasName = logOptions.AliasName;
                // A reference is assigned, not a copy, so every built options instance shares this
                // one dictionary.
                options.ConfiguredLogLevels = logOptions.ConfiguredLogLevels;
                options.InitFromRuntimeEnvironment = logOptions.InitFromRuntimeEnvironment;
                options.UseNLog = logOptions.UseNLog;
            });

            // UseNLog is taken from the logging options, so both option sets keep the same flag.
            var rtOptions = new BriritorRuntimeOptions() {
                UseNLog = logOptions.UseNLog,
                ApplicationRuntimeMode = RuntimeMode.ManagementApplication,                
                DefaultDataSetConfiguration = MibeNor.Model.Configuration.DataSetConfiguration.DataSetVisualizationConfigurationOptions.Default,
                ExperimentalFeatures = BriritorRuntimeOptionsExperimentalFeatures.Default
            };
            
            services.Configure<BriritorRuntimeOptions>(options => {
                options.UseNLog = rtOptions.UseNLog;
                options.ApplicationRuntimeMode = rtOptions.ApplicationRuntimeMode;
                options.DefaultDataSetConfiguration = rtOptions.DefaultDataSetConfiguration;
                options.ExperimentalFeatures = rtOptions.ExperimentalFeatures;
            });

            new AlfaCoreConfigurator().Build(services, configuration);

            services.AddTransient<AlfaUrlManager>();
            services.AddTransient<ValueFieldFactoryHelper>();
            services.AddTransient<PropertyRangeHelper>();
            services.AddTransient<SelectionValidationHelper>();
            services.AddScoped<IAlfaPresentationManagerAccessor, AlfaPresentationManagerAccessor>();
            // Added only on this path. The web path in BuildPresentationServices does not register
            // the administrative accessor, the design context creator or the class operation
            // create service.
            services.AddScoped<IAdministrativeModelSourceAccessor, AdministrativeModelSourceAccessorImpl>();
            
            services.AddTransient<IDesignContextCreatorService, DesignContextCreatorServiceImpl>();
            
            services.AddTransient<PicturePickerControlModelFactory>();
            services.AddTransient<PresentationExportObjectFactory>();
            services.AddTransient<IClassOperationCreateService, ClassOperationCreateService>();
            
            // Runs after the Configure calls above, so its section binding and PostConfigure apply
            // on top of the values set in code.
            BuildPresentationServices(services, configuration);

            // Uses the local opts values directly, not the resolved options. A file path or alias
            // supplied by the configuration section does not reach the log configuration.
            LogConfigurationBuilder.BuildLogHelperLogConfig(opts.msfile, opts.alias);

            // One singleton is exposed through both interfaces by the factory delegates, so
            // IBriritorLoggerFactory and ILoggerFactory resolve to the same instance. Because this
            // is added later than any logging set up earlier, it is the ILoggerFactory returned on
            // single resolution.
            services.AddSingleton<LogHelperLoggerFactoryImpl>();
            services.AddSingleton<IBriritorLoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());
            services.AddSingleton<ILoggerFactory>(svc => svc.GetRequiredService<LogHelperLoggerFactoryImpl>());
        }

        /// <summary>
        /// This function is used for standalone apps with their own service containers, which can use briritor services for their purposes.
        /// </summary>
        public static IServiceScope CreateStandaloneAppScope(string appName, Action<HostBuilderContext, IServiceCollection>? specificConfig, Type? scopedType ) {
            // The default builder already loads the standard configuration sources.
            // hostconetxt.Configuration below therefore already holds the session section for
            // BuildPresentationServicesForManagementApplicaions.
            var bld = Host.CreateDefaultBuilder();
            bld.ConfigureServices((hostconetxt, services) => {
                PresentationServicesBuilder.BuildPresentationServicesForManagementApplicaions(services, hostconetxt.Configuration, appName);
                // Runs after the presentation services are registered, so the caller's
                // registrations can replace them for single-instance resolution.
                if (specificConfig != null) {
                    specificConfig(hostconetxt, services);
                }
                // Registers the type as its own service with scoped lifetime, so it can be
                // resolved from the scope this method returns.
                if (scopedType != null) {
                    services.AddScoped(scopedType);
                }
            });
            
            // The host is built but not started, so hosted services it may contain do not run.
            var host = bld.Build();
            var services = host.Services;

            // Services resolved through the returned scope get scoped lifetime, and the scope
            // disposes them when it is disposed.
            var serviceScope = services.CreateScope();
            
            // Initialized from the root provider, not the new scope. Any service it resolves
            // therefore comes from the root.
            AlfaRunTimeEnv.InitFromRuntimeConfiguration(
                services.GetRequiredService<IRuntimePathManager>(),
                services);
            
            // The caller owns the result and must dispose it. Disposing it also disposes the host
            // and its root provider.
            return new HostOwningServiceScope(serviceScope, host);
        }

        /// <summary>
        /// Ties the lifetime of the host to the scope handed out by CreateStandaloneAppScope, so
        /// disposing the scope releases both.
        /// </summary>
        private sealed class HostOwningServiceScope : IServiceScope {
            private readonly IServiceScope _scope;
            private readonly IHost _host;

            public HostOwningServiceScope(IServiceScope scope, IHost host) {
                _scope = scope;
                _host = host;
            }

            public IServiceProvider ServiceProvider => _scope.ServiceProvider;

            /// <summary>
            /// The scope is disposed first, so scoped instances are released before the host
            /// disposes the root singletons.
            /// </summary>
            public void Dispose() {
                _scope.Dispose();
                _host.Dispose();
            }
        }

        /// <summary>
        /// Convenience overload that registers T as a scoped service, so it can be taken from the
        /// returned scope's ServiceProvider.
        /// </summary>
        public static IServiceScope CreateStandaloneWindowsAppScope<T>(string appName, Action<HostBuilderContext, IServiceCollection>? specificConfig = null) where T : class {
            return CreateStandaloneAppScope(appName, specificConfig, typeof(T));
        }

        /// <summary>
        /// Returns the authentication mode of the configured alias. Reading errors are logged and
        /// never thrown, so the result falls back to Standard when the file is unreadable, the alias
        /// is not listed, or the alias has no auth configuration.
        /// </summary>
        public static AuthenticationModes GetAuthenticationMode(IConfiguration configuration, BriritorPresentationSessionServiceOptions options) {
            // Starting value. It is returned unchanged on any path that does not find an auth
            // configuration for the alias.
            var authenticationMode = AuthenticationModes.Standard;
            
            try {
                // A new manager reads the whole file on every call. Since this method runs inside
                // the PostConfigure above, the file is read again each time the session options
                // are built.
                var manager = new AlfaMSAliasManager();
                manager.ReadXml(options.msfile);
                var aliasName = options.alias;
                var alias = manager.Aliases.FindByName(aliasName);

                // An alias that is not found in the file gives Standard, not an error.
                if (alias == null) {
                    return authenticationMode;
                }

                // An alias found without an auth configuration keeps Standard.
                if (alias.AuthConfiguration != null) {
                    authenticationMode = alias.AuthConfiguration.AuthenticationMode;
                }

                // Any mode other than SingleSignon returns here. SingleSignon leaves the try block
                // with the same value and is returned at the end. For example, an alias configured
                // for SingleSignon skips this return and the method yields SingleSignon.
                if (authenticationMode != AuthenticationModes.SingleSignon) {
                    return authenticationMode;
                }
            }
            catch (Exception e) {
                // Only the error message is logged here. Startup goes on using the mode read so
                // far, which is Standard if the failure happened before the alias was read.
                LogHelper.WriteError(LogSubjects.Startup, $"Reading authentication mode failed - {e.Message}", e);
            }
            
            return authenticationMode;
        }

        #endregion
    }
}

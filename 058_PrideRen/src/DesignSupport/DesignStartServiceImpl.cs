/*
 * Turns a designer's presentation event into one of three design actions: starting an assistant,
 * opening a wizard or object view in customization mode, or showing a selector for review. The
 * first two read a target of the form "Type|Name" from the event's HTML operation, look up the
 * named definition and its class through the injected services, and rewrite the incoming event in
 * place (type, subtype, action info with a temporary or loaded instance, next operation
 * GetUserSelection) so later handling performs the action. The assistant path also stores the
 * owning object in the presentation application's globals under "ASSISTANT_OWNER". Selector review
 * instead builds a view and makes it the application's current view.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using PrideRen.Infrastructure;

namespace PrideRen.DesignSupport;

/// <summary>
/// Holds no state of its own beyond the injected services, so each call works only from the event
/// passed in and what the services return.
/// </summary>
internal class DesignStartServiceImpl : IDesignStartService
{
    private readonly IViewDefinitionsProviderService _viewDefinitionsProviderService;
    private readonly IAlfaContext _alfaContext;
    private readonly IReportRuntimeManager _reportRuntimeManager;
    private readonly IResourceBundleProviderService _resourceBundleProviderService;
    private readonly IAlfaAssistantManagerFactory _assistantManagerFactory;
    private readonly IAlfaClassesService _alfaClassesService;
    private readonly IAlfaClassInstancesService _alfaClassInstancesService;
    private readonly IUserPresentationApplicationAccessor _appAccessor;
    private readonly IUserSessionModelSourceAccessor _msAccessor;
    private readonly IAlfaDataSetService _datasetService;

    /// <summary>
    /// Takes every service from the session's user model source; that single model source object is
    /// passed as the view, classes, instances and data set services, so it must implement all of
    /// those interfaces.
    /// </summary>
    public DesignStartServiceImpl(
        IUserSessionModelSourceAccessor ma,
        IAlfaAssistantManagerFactory assManFactory,
        IUserPresentationApplicationAccessor appAccessor
    ) : 
       this(
       ma.UserModelSource.ViewManager, 
       ma.UserModelSource.Context,
       ma.UserModelSource.ReportManager, 
       ma.UserModelSource.ResourceBundleManager, 
       assManFactory, 
       ma.UserModelSource,
       ma.UserModelSource,
       appAccessor,
       ma,
       ma.UserModelSource)
    { }
        
    /// <summary>
    /// Stores each dependency as given, with no null checks, so a missing service only fails when a
    /// method first uses it.
    /// </summary>
    public DesignStartServiceImpl(
        IViewDefinitionsProviderService viewDefinitionsProviderService,
        IAlfaContext alfaContext, 
        IReportRuntimeManager reportRuntimeManager,
        IResourceBundleProviderService resourceBundleProviderService,
        IAlfaAssistantManagerFactory assistantManagerFactory,
        IAlfaClassesService alfaClassesService, 
        IAlfaClassInstancesService alfaClassInstancesService,
        IUserPresentationApplicationAccessor appAccessor,
        IUserSessionModelSourceAccessor msAccessor,
        IAlfaDataSetService datasetService
    )
    {
        _viewDefinitionsProviderService = viewDefinitionsProviderService;
        _alfaContext = alfaContext;
        _reportRuntimeManager = reportRuntimeManager;
        _resourceBundleProviderService = resourceBundleProviderService;
        _assistantManagerFactory = assistantManagerFactory;
        _alfaClassesService = alfaClassesService;
        _alfaClassInstancesService = alfaClassInstancesService;
        _appAccessor = appAccessor;
        _msAccessor = msAccessor;
        _datasetService = datasetService;
    }

    /// <summary>
    /// Resolves the owner named by the target, finds the assistant that owner names, and rewrites
    /// the event to start that assistant as an editor or a wizard. For example "Report|Sales" looks
    /// up the report "Sales"; any target that does not split into exactly two parts returns without
    /// changing the event.
    /// </summary>
    public void StartAssistant(PresentationEvent ev)
    {
        var tokens = new AlfaStrArray(ev.HtmlOperation.Target, "|");
        if (tokens.Count != 2) return;

        var targetViewType = tokens[0];
        var targetViewName = tokens[1];

        IAssistantOwner assistantOwner = null;
        // An unrecognised type leaves the owner null, which is reported as an undefined owner just
        // below.
        switch (targetViewType)
        {
            case "XmlObject":
                assistantOwner = _viewDefinitionsProviderService.GetXmlObjectDef(targetViewName);
                break;
            case "ADIFScheme":
                assistantOwner = ADIF_SchemeManager.ReadScheme(_alfaContext, targetViewName);
                break;
            case "Report":
                assistantOwner = _reportRuntimeManager.GetReport(targetViewName);
                break;
            // Both type names resolve through the resource bundle service, so they share one owner
            // lookup.
            case "OASResourceBundleSet":
            case "ResourceBundleSetGrid":
                assistantOwner = _resourceBundleProviderService.GetResourceBundleInfo(targetViewName);
                break;
        }

        if (assistantOwner == null)
            throw new AlfaSolutionException(string.Format(Tr.Translate("The assistant owner {0} is not defined."), targetViewName));

        // The owner must name an assistant; a blank or whitespace name stops here before the
        // database is read.
        if (string.IsNullOrWhiteSpace(assistantOwner.Assistant))
            throw new AlfaSolutionException(Tr.Translate("Assistant is not defined"));

        // A new manager is created and filled from the database on every call, so the lookup below
        // sees the stored assistants rather than a cached list.
        var assistantManager = _assistantManagerFactory.Create();
        assistantManager.ReadFromDatabase();
        var assistant = assistantManager.Assistans.FindByName(assistantOwner.Assistant);
        if (assistant == null)
            throw new AlfaSolutionException(string.Format(Tr.Translate("The {0} assistant has not been found."), assistantOwner.Assistant));

        switch (assistant.ViewType)
        {
            // Editor assistants open the edit view named by the assistant on a new temporary
            // instance of that view's class, inside a transactional button with EditAfterCreate
            // set; the view is passed by its bare name.
            case AlfaAssistant.ViewTypes.Editor:
                {
                    var xod = _viewDefinitionsProviderService.GetEditViewDef(assistant.View);
                    if (xod == null)
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Assistant {0} with the view {1} has not been found."), assistant.Name, assistant.ViewType + ":" + assistant.View));

                    // A missing class raises AlfaException, while missing owners, assistants and
                    // views raise AlfaSolutionException.
                    var alfaClass = _alfaClassesService.FindClassByName(xod.ClassName);
                    if (alfaClass == null)
                        throw new AlfaException(string.Format(Tr.Translate("Class {0} has not been found."), xod.ClassName));
                        
                    ev.Type = PresentationEventType.Action;
                    ev.SubType = ButtonOperation.StartAssistant;
                    var button = new AlfaButton(ButtonOperation.StartAssistant)
                    {
                        Transaction = true,
                        Name = DesignContextDefinitions.StartAssistantButtonName,
                        EditAfterCreate = true,
                        Operation = ButtonOperation.StartAssistant
                    };
                    ev.ActionInfo = new AlfaActionInfo(button);
                    var instance = _alfaClassInstancesService.CreateTmpInstance(alfaClass);
                    ev.ActionInfo.Instance = instance;
                    ev.ActionInfo.View = assistant.View;
                    ev.ActionInfo.NextOperation = ButtonOperation.GetUserSelection;
                    // Later steps can read the owner from the globals; a value left by an earlier
                    // assistant is overwritten.
                    _appAccessor.PresentationApp.Globals["ASSISTANT_OWNER"] = assistantOwner;
                    break;
                }

            // Wizard assistants resolve the wizard definition and its class, and the view is
            // addressed as "Wizard:" followed by the assistant's view name.
            case AlfaAssistant.ViewTypes.Wizard:
                {
                    var wiz = _viewDefinitionsProviderService.GetWizardDef(assistant.View);
                    if (wiz == null)
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Assistant {0} with the view {1} has not been found."), assistant.Name, assistant.ViewType + ":" + assistant.View));

                    var cls = _alfaClassesService.FindClassByName(wiz.ClassName);
                    if (cls == null)
                        throw new AlfaException(string.Format(Tr.Translate("Class {0} has not been found."), wiz.ClassName));

                    var bt = new AlfaButton
                    {
                        Name = DesignContextDefinitions.StartAssistantButtonName,
                        Operation = ButtonOperation.StartWizard,
                        Transaction = true
                    };

                    var app = _appAccessor.PresentationApp;
                    var startEv = new PresentationEvent(app, bt)
                    {
                        Type = PresentationEventType.Action,
                        SubType = ButtonOperation.StartWizard
                    };
                    var instance = _alfaClassInstancesService.CreateTmpInstance(cls);
                    startEv.ActionInfo.Instance = instance;
                    startEv.ActionInfo.View = "Wizard:" + assistant.View;
                    startEv.ActionInfo.NextOperation = ButtonOperation.GetUserSelection;
                    // The wizard path builds its action info on a separate event tied to the
                    // application and copies it into the incoming event, whose type and
                    // subtype are set as on the object path.
                    ev.Type = PresentationEventType.Action;
                    ev.SubType = ButtonOperation.StartWizard;
                    ev.ActionInfo = startEv.ActionInfo;

                    app.Globals["ASSISTANT_OWNER"] = assistantOwner;
                    break;
                }
            // Any view type other than Editor or Wizard cannot be started and throws.
            default:
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot create Assistant {0} View {1}."), assistant.Name, assistant.ViewType + ":" + assistant.View));
        }
    }

    /// <summary>
    /// Accepts either "Type|Name" or, only for a Design_CustomizeObjectView event, a target that
    /// does not split into two parts, which is then taken whole as an object view name. For example
    /// "Orders" on such an event becomes ObjectView/Orders, while the same target on any other
    /// event type returns with the event untouched.
    /// </summary>
    public void StartObjectDesign(PresentationEvent e)
    {
        var target = e.HtmlOperation.Target;

        var targetViewType = string.Empty;
        var targetViewName = string.Empty;

        var tokens = new AlfaStrArray(target, "|");
        if (tokens.Count != 2)
        {
            if (e.Type == PresentationEventType.Design_CustomizeObjectView)
            {
                targetViewType = "ObjectView";
                targetViewName = target;
            }
            else
                return;
        }
        else
        {
            targetViewType = tokens[0];
            targetViewName = tokens[1];
        }

        switch (targetViewType)
        {
            // Opens the wizard on a temporary instance in CustomizeWizard mode; unlike the
            // assistant wizard path the button is not transactional and the view name comes from
            // the definition's own Name.
            case "Wizard":
                {
                    var wiz = _viewDefinitionsProviderService.GetWizardDef(targetViewName);
                    if (wiz == null)
                        throw new AlfaSolutionException(string.Format(Tr.Translate("{0} {1} has not been found."), targetViewType, targetViewName));

                    var cls = _alfaClassesService.FindClassByName(wiz.ClassName);
                    if (cls == null)
                        throw new AlfaException(string.Format(Tr.Translate("Class {0} has not been found."), wiz.ClassName));

                    var bt = new AlfaButton
                    {
                        Name = DesignContextDefinitions.StartAssistantButtonName,
                        Operation = ButtonOperation.StartWizard,
                        Transaction = false
                    };

                    e.Type = PresentationEventType.Action;
                    e.SubType = ButtonOperation.StartWizard;
                    e.ActionInfo = new AlfaActionInfo(bt);
                    var instance = _alfaClassInstancesService.CreateTmpInstance(cls);
                    e.ActionInfo.Instance = instance;
                    e.ActionInfo.View = "Wizard:" + wiz.Name;
                    e.ActionInfo.NextOperation = ButtonOperation.GetUserSelection;

                    e.TestMode = AlfaViewTestMode.CustomizeWizard;
                    break;
                }

            // Opens an object view in CustomizeObjectView mode on an instance chosen from the
            // arguments, the first stored record, or a new temporary instance.
            case "ObjectView":
                {
                    var xod = _viewDefinitionsProviderService.GetObjectViewDef(targetViewName);
                    if (xod == null)
                        throw new AlfaSolutionException(string.Format(Tr.Translate("{0} {1} has not been found."), targetViewType, e.HtmlOperation.Target));

                    var r = AlfaReference.Empty;
                    // The argument is read as "&"-separated key=value pairs, and only the first
                    // pair whose key equals ParamObjectReference is parsed; for "a=1&<key>=X" the
                    // value X is parsed as the reference. Pairs that do not split into exactly two
                    // parts are skipped.
                    var args = new AlfaStrArray(e.HtmlOperation.Argument, "&");
                    for (int i = 0; i < args.Count; i++)
                    {
                        var arg = new AlfaStrArray(args[i], "=");
                        if (arg.Count == 2 && arg[0] == DesignContextDefinitions.ParamObjectReference)
                        {
                            AlfaReference.TryParse(arg[1], out r);
                            break;
                        }
                    }

                    // The initial-request tag is cleared so it is acted on once, and the user's
                    // stored content area usage for this view is deleted so the design starts
                    // without it.
                    if (e.Tag is string sct && sct == DesignContextDefinitions.InitialDesignContentAreaRequest)
                    {
                        e.Tag = null;
                        AlfaCore.ContentAreaRepository.CA_ExpandCustomizationManager.DeleteConfigContentAreaUsageInstance(
                            _msAccessor.UserModelSource,
                            _msAccessor.UserModelSource.User.Reference,
                            xod.Reference
                        );
                    }

                    AlfaInstance ins = null;
                    // With no reference given, the first row's REFSTR is read from the class's
                    // table and loaded; an empty table yields a new temporary instance. If the
                    // class is not found, no instance is chosen and the action info gets null.
                    if (AlfaReference.IsNullOrEmpty(r))
                    {
                        var xodCls = _alfaClassesService.FindClassByName(xod.ClassName);
                        if (xodCls != null)
                        {
                            // The table name is inserted into the SQL text directly, and TOP 1
                            // picks whichever row the database returns first, with no ORDER BY.
                            var sql = $"SELECT TOP 1 REFSTR FROM {xodCls.DBTableName}";
                            var ds = _datasetService.GetDataSetSql(sql);
                            if (ds.Count > 0)
                            {
                                r = ds.GetReference(0, "REFSTR");
                                ins = _alfaClassInstancesService.GetInstance(r);
                            }
                            else
                            {
                                ins = _alfaClassInstancesService.CreateTmpInstance(xodCls);
                            }
                        }
                    }
                    else
                    {
                        ins = _alfaClassInstancesService.GetInstance(r);
                    }

                    // The event becomes a navigation to open the object view rather than an
                    // action, and its HTML operation is rewritten to match.
                    var bt = new AlfaButton
                    {
                        Name = DesignContextDefinitions.StartAssistantButtonName,
                        Operation = ButtonOperation.Navigate,
                        Transaction = false
                    };

                    e.Type = PresentationEventType.Navigate_OpenObjectView;
                    e.SubType = ButtonOperation.Navigate;
                    e.ActionInfo = new AlfaActionInfo(bt);
                    e.ActionInfo.Instance = ins;
                    e.ActionInfo.NextOperation = ButtonOperation.GetUserSelection;

                    e.TestMode = AlfaViewTestMode.CustomizeObjectView;
                    e.HtmlOperation.Type = PresentationEventType.Navigate_OpenObjectView;
                    e.HtmlOperation.View = targetViewName;
                    // View names the designed view and Target the record reference; with no
                    // instance the target becomes null.
                    e.HtmlOperation.Target = ins?.Reference.ToString();
                    break;
                }
            // Only Wizard and ObjectView targets can be designed; any other type throws.
            default:
                throw new AlfaException(string.Format(Tr.Translate("Design of the {0} {1} is not supported."), targetViewType, targetViewName));
        }
    }

    /// <summary>
    /// Here the target is the selector name itself, not a "Type|Name" pair; a missing HTML
    /// operation or an empty target both throw before any lookup.
    /// </summary>
    public void StartSelectorReview(PresentationEvent e)
    {
        var tg = e.HtmlOperation?.Target;
        if (string.IsNullOrEmpty(tg))
            throw new AlfaSolutionException(Tr.Translate("No selector name has been provided."));

        var xod = _viewDefinitionsProviderService.GetSelectorDef(tg);
        if (xod == null)
            throw new AlfaSolutionException(string.Format(Tr.Translate("Selector '{0}' has not been found."), tg));

        // Builds a default selector view definition with a fresh GUID name, SaveContext on and
        // CheckRights off, and wraps the named selector and its selectable classes in the selector
        // info shown by that view.
        var sd = AlfaSelectorDef.CreateDefaultSelectorViewDef();
        sd.Name = AlfaGuid.New();
        sd.SaveContext = true;
        sd.CheckRights = false;

        var selInfo = new AlfaSelectorInfo
        {
            SelectorDef = xod,
            Caption = xod.Caption
        };
        selInfo.SelectableClasses.Set(xod.ClassNames);

        var av = new AlfaView(_msAccessor.UserModelSource, sd, "Selector")
        {
            TestMode = AlfaViewTestMode.CustomizeSelector,
            ShowDeveloperInfo = false,
            SelectorInfo = selInfo,
            Activator = null
        };
        // The view is initialised before it becomes the application's current view, and the event
        // itself is left unchanged; the application's test mode is set to CustomizeSelector as
        // well as the view's.
        av.Init();
        _appAccessor.PresentationApp.SetCurrentView(av);

        _appAccessor.PresentationApp.TestMode = AlfaViewTestMode.CustomizeSelector;
    }
}

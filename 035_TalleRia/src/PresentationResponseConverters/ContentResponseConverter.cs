/*
 * Turns a server-side response (a BaseResponseModel) into an ASP.NET Core action result carrying
 * JSON for the browser client. The response's ResponseType picks the path, and its Parts list
 * carries the typed pieces. The two public entry points switch on ResponseType. GUI updates go to
 * CreateContentResponseAsync, which walks the parts in order and, for each part type, either calls
 * an injected converter or renders a Razor view. The results are appended as html blocks, tagged
 * script blocks, navigations or control data on one AlfaResponseClientModel. Login and logout take
 * their own paths that render whole views into the page_root element.
 */
using TalleRia.Factories;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.AlfaPropertyGrid;
using TalleRia.Models.ClientContentModels.DxDataGrid;
using TalleRia.Models.ClientContentModels.ExplorerTree;
using TalleRia.Models.PresentationObjectsClientModels;
using TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
using TalleRia.Support;
using MibeNor.Model;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.ContextMenu;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using MibeNor.Model.Response.AlfaControlModels.Dataset;
using MibeNor.Model.Response.AlfaControlModels.InplaceEditing;
using MibeNor.Model.Response.AlfaControlModels.PropertyGrid;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.Dataset;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DevExpDashboard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Newtonsoft.Json.Linq;
using MibeNor.Model.Response.Masthead;
using MibeNor.Model.Response.EventNotifications;
using MibeNor.Model.Response.ContentArea;
using Microsoft.Extensions.Configuration;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// All fields are readonly and assigned once in the constructor; the conversion methods read
    /// them but never reassign them. Most converters are typed
    /// IPresentationModelToClientModelConverter&lt;T&gt;, whose Convert returns an async stream
    /// that is consumed with await foreach or FirstAsync.
    /// </summary>
    public class ContentResponseConverter
    {
        readonly IPresentationModelToClientModelConverter<AlfaViewModel> _viewConverter;
        readonly IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> _toolbarConverter;
        readonly IPresentationModelToClientModelConverter<PresentationObjectCaptionbarModel> _captionBarConverter;
        readonly IPresentationModelToClientModelConverter<NavigateUrlModel> _navigateUrlConverter;
        readonly IPresentationModelToClientModelConverter<MastHeadModel> _mastheadModelConverter;
        readonly BreadcrumbResponseConverter _breadcrumbModelConverter;
        /// <summary>
        /// Serves two different cases: it streams edit dialog widgets, and it turns a
        /// RemovePopupModel into a dialog-action command through ConvertCommandResponseModel.
        /// </summary>
        readonly EditDialogResponseConverter _editDialogConverter;
        readonly SubViewResponseConverter _subViewConverter;
        readonly IPresentationModelToClientModelConverter<DialogModel> _messageDialogResponseConverter;
        readonly IPresentationModelToClientModelConverter<AboutBriritorDialogModel> _aboutBriritorDialogResponseConverter;
        readonly IPresentationModelToClientModelConverter<TabControlModel> _tabControlconverter;
        readonly IPresentationModelToClientModelConverter<PresentationObjectModel> _presentationObjectConverter;
        readonly ControlModelConverter _controlConverter;
        readonly ViewHostingModelConverter _viewHostingConverter;
        /// <summary>
        /// Supplies the Razor view name for tab control and presentation object models, so those
        /// views are chosen by model rather than hard-coded here.
        /// </summary>
        readonly ControlViewNameFactory _viewNameFactory;
        /// <summary>
        /// Renders a Razor view to a string; its third argument is the partial flag, passed as true
        /// for every view here except the design view.
        /// </summary>
        readonly ViewToStringRenderer _viewRender;
        /// <summary>
        /// Built once from the action context present when the constructor runs, not per call; it
        /// is used only to build the Logout action URL in the event path.
        /// </summary>
        readonly IUrlHelper _urlHelper;
        readonly AlfaPropertyGridEditorDataResponseConverter _editorDataResponseConverter;
        readonly ViewUpdateModelConverter _viewUpdateModelConverter;
        readonly PresentationObjectToolbarStateConverter _presentationObjectToolbarStateConverter;
        readonly PresentationObjectCaptionBarStateConverter _presentationObjectCaptionBarStateConverter;
        /// <summary>
        /// Shared by several dataset part types: inline editor commands, data pages, level data,
        /// selector values and expanded-row info, each through its own method.
        /// </summary>
        readonly HierarchyDataSetModelConverter _datasetConverter;
        readonly IControlUpdateResponseConverter<ExplorerUpdateModel> _explorerUpdateConverter;
        readonly IControlUpdateResponseConverter<ExplorerSearchResultModel> _explorerSearchResultConverter;
        readonly ValidationResultDerivedModelsConverter _validationResultDerivedModelsConverter;
        readonly IPresentationModelToClientModelConverter<DiagramDesignerDialogModel> _diagramDesignerDialogConverter;
        readonly IPresentationModelToClientModelConverter<MastheadUpdateModel> _mastheadUpdateConverter;
        readonly IPresentationModelToClientModelConverter<MainNavigationMenuModel> _mainNavigationMenuConverter;
        readonly IPresentationModelToClientModelConverter<EventNotificationCenterViewModel> _notificationCenterModelConverter;
        readonly IPresentationModelToClientModelConverter<LoginPageModel> _loginConverter;
        readonly ContentAreaToolbarStateConverter _contentAreaToolbarStateConverter;
        readonly ContextMenuConverter _contextMenuConverter;
        /// <summary>
        /// Creates the AlfaResponseClientModel shell from a BaseResponseModel; the GUI-update,
        /// login and event-logout paths start from it, while the content-logout path and request
        /// cancellation create a bare model instead.
        /// </summary>
        readonly AlfaBaseResponseConverter _baseResponseConverter;
        readonly DiagramDesignerInteractionModelConverter _diagramDesignerInteractionConverter;
        readonly IIconSourceUrlProvider _iconUrlProvider;
        readonly ContentAreaFetchItemsModelConverter _contentAreaFetchConverter;
        readonly FileDownloadResponseConverter _downloadConverter;
        readonly DevExpressDashboardUpdateModelConverter _dashboardUpdateModelConverter;
        readonly LegacyHTMLRenderingModelConverter _legacyHTMLRenderingModelConverter;

        /// <summary>
        /// Every dependency is stored exactly as passed in; only the URL helper is derived here,
        /// from whatever action context the accessor holds at construction time.
        /// </summary>
        public ContentResponseConverter(ViewToStringRenderer viewRender, IActionContextAccessor actionContextAccessor,
                                        IUrlHelperFactory urlHelperFactory, IPresentationModelToClientModelConverter<AlfaViewModel> viewConverter,
                                        IPresentationModelToClientModelConverter<PresentationObjectToolbarModel> toolbarConverter,
                                        IPresentationModelToClientModelConverter<PresentationObjectCaptionbarModel> captionBarConverter,
                                        IPresentationModelToClientModelConverter<NavigateUrlModel> navigateUrlConverter,
                                        IPresentationModelToClientModelConverter<MastHeadModel> mastheadModelConverter,
                                        BreadcrumbResponseConverter breadcrumbModelConverter, EditDialogResponseConverter editDialogConverter,
                                        SubViewResponseConverter subViewConverter,
                                        IPresentationModelToClientModelConverter<DialogModel> messageDialogResponseConverter,
                                        IPresentationModelToClientModelConverter<TabControlModel> tabControlconverter,
                                        IPresentationModelToClientModelConverter<PresentationObjectModel> presentationObjectConverter,
                                        ControlModelConverter controlConverter, ControlViewNameFactory viewNameFactory,
                                        AlfaPropertyGridEditorDataResponseConverter editorDataResponseConverter,
                                        ViewHostingModelConverter viewHostingConverter,
                                        ViewUpdateModelConverter viewUpdateModelConverter,
                                        IPresentationModelToClientModelConverter<AboutBriritorDialogModel> aboutBriritorDialogResponseConverter,
                                        PresentationObjectToolbarStateConverter presentationObjectToolbarStateConverter,
                                        PresentationObjectCaptionBarStateConverter presentationObjectCaptionBarStateConverter,
                                        HierarchyDataSetModelConverter datasetConverter,
                                        ValidationResultDerivedModelsConverter validationResultDerivedModelsConverter,
                                        IControlUpdateResponseConverter<ExplorerUpdateModel> explorerUpdateConverter,
                                        IControlUpdateResponseConverter<ExplorerSearchResultModel> explorerSearchResultConverter,
                                        IPresentationModelToClientModelConverter<DiagramDesignerDialogModel> diagramDesignerDialogConverter,
                                        IPresentationModelToClientModelConverter<MastheadUpdateModel> mastheadUpdateConverter,
                                        IPresentationModelToClientModelConverter<MainNavigationMenuModel> mainNavigationMenuConverter,
                                        IPresentationModelToClientModelConverter<EventNotificationCenterViewModel> notificationCenterModelConverter,
                                        IPresentationModelToClientModelConverter<LoginPageModel> loginConverter,
                                        ContextMenuConverter contextMenuConverter,
                                        AlfaBaseResponseConverter baseResponseConverter,
                                        ContentAreaToolbarStateConverter contentAreaToolbarStateConverter,
                                        DiagramDesignerInteractionModelConverter diagramDesignerInteractionConverter,
                                        IIconSourceUrlProvider iconUrlProvider,
                                        FileDownloadResponseConverter downloadConverter,
                                        ContentAreaFetchItemsModelConverter contentAreaFetchConverter,
                                        DevExpressDashboardUpdateModelConverter dashboardUpdateModelConverter,
                                        LegacyHTMLRenderingModelConverter legacyHTMLRenderingModelConverter)
        {
            _urlHelper = urlHelperFactory.GetUrlHelper(actionContextAccessor.ActionContext);
            _viewRender = viewRender;
            _viewConverter = viewConverter;
            _toolbarConverter = toolbarConverter;
            _captionBarConverter = captionBarConverter;
            _navigateUrlConverter = navigateUrlConverter;
            _mastheadModelConverter = mastheadModelConverter;
            _breadcrumbModelConverter = breadcrumbModelConverter;
            _editDialogConverter = editDialogConverter;
            _subViewConverter = subViewConverter;
            _messageDialogResponseConverter = messageDialogResponseConverter;
            _aboutBriritorDialogResponseConverter = aboutBriritorDialogResponseConverter;
            _tabControlconverter = tabControlconverter;
            _presentationObjectConverter = presentationObjectConverter;
            _controlConverter = controlConverter;
            _viewNameFactory = viewNameFactory;
            _editorDataResponseConverter = editorDataResponseConverter;
            _viewHostingConverter = viewHostingConverter;
            _viewUpdateModelConverter = viewUpdateModelConverter;
            _presentationObjectToolbarStateConverter = presentationObjectToolbarStateConverter;
            _presentationObjectCaptionBarStateConverter = presentationObjectCaptionBarStateConverter;
            _contentAreaToolbarStateConverter = contentAreaToolbarStateConverter;
            _datasetConverter = datasetConverter;
            _validationResultDerivedModelsConverter = validationResultDerivedModelsConverter;
            _explorerUpdateConverter = explorerUpdateConverter;
            _explorerSearchResultConverter = explorerSearchResultConverter;
            _diagramDesignerDialogConverter = diagramDesignerDialogConverter;
            _mastheadUpdateConverter = mastheadUpdateConverter;
            _mainNavigationMenuConverter = mainNavigationMenuConverter;
            _notificationCenterModelConverter = notificationCenterModelConverter;
            _loginConverter = loginConverter;
            _contextMenuConverter = contextMenuConverter;
            _baseResponseConverter = baseResponseConverter;
            _diagramDesignerInteractionConverter = diagramDesignerInteractionConverter;
            _iconUrlProvider = iconUrlProvider;
            _contentAreaFetchConverter = contentAreaFetchConverter;
            _downloadConverter = downloadConverter;
            _dashboardUpdateModelConverter = dashboardUpdateModelConverter;
            _legacyHTMLRenderingModelConverter = legacyHTMLRenderingModelConverter;
        }


        /// <summary>
        /// Used for loading content: login and GUI-update responses become JSON of the built client
        /// model, and logout renders the Logout view. Any other ResponseType falls out of the
        /// switch and yields an HTTP 204 NoContentResult rather than a JSON body.
        /// </summary>
        public async Task<IActionResult> FromContentResponseAsync(BaseResponseModel aResponse)
        {
            switch(aResponse.ResponseType)
            {
                case PresentationResponseTypes.Login:
                    return new JsonResult(await CreateLoginContentResponseAsync(aResponse));
                case PresentationResponseTypes.GuiUpdate:
                    return new JsonResult(await CreateContentResponseAsync(aResponse));
                case PresentationResponseTypes.Logout:
                    // A logout response must carry a LogoutResultModel part; First throws
                    // InvalidOperationException when none exists, and only the first such part is
                    // used if there are several.
                    var logoutModel = aResponse.Parts.OfType<LogoutResultModel>().First();
                    return new JsonResult(await CreateLogouResponseAsync(logoutModel));
            }

            return new NoContentResult();
        }

        /// <summary>
        /// Event counterpart of FromContentResponseAsync. GUI updates and login are handled the
        /// same way, but an unknown response type gives an empty JSON object instead of a 204.
        /// Logout becomes a navigation to the Logout action instead of a rendered view. The
        /// optional callback runs only for GUI updates and receives the finished model before it is
        /// wrapped.
        /// </summary>
        public async Task<IActionResult> FromHandleEventResponseAsync(BaseResponseModel aResponse, Func<AlfaResponseClientModel, Task> onAfterCreatingResponseModel = null)
        {
            // Every branch of the switch below assigns result, so this initial value is always
            // replaced before the method returns.
            IActionResult result = CreateNothingResult(aResponse);

            switch (aResponse.ResponseType)
            {
                case PresentationResponseTypes.GuiUpdate:
                    var responseModel = await CreateContentResponseAsync(aResponse);
                    // Awaited before the model is wrapped, so anything the callback changes on the
                    // model is part of what gets serialized.
                    if (onAfterCreatingResponseModel != null)
                    {
                        await onAfterCreatingResponseModel(responseModel);
                    }
                    result = new JsonResult(responseModel);
                    break;
                case PresentationResponseTypes.Login:
                    result = new JsonResult(await CreateLoginContentResponseAsync(aResponse));
                    break;
                case PresentationResponseTypes.Logout:
                    // Passing only an action name makes the URL helper use the ambient route
                    // values, so the controller part of the URL comes from the action context
                    // captured in the constructor; the navigation targets the same window.
                    string logoutAction = _urlHelper.Action("Logout");
                    AlfaNavigateUrlClientModel navigateToLogoutPageURL = new AlfaNavigateUrlClientModel() { Href = logoutAction, NavigateTo = "same-window" };
                    // The envelope from the base converter is kept and only the navigation is
                    // added; nothing is rendered on this path, unlike the content-logout path.
                    var logoutResponse = _baseResponseConverter.Create(aResponse);
                    logoutResponse.AddNavigation(navigateToLogoutPageURL);
                    result = new JsonResult(logoutResponse);
                    break;
                default:
                    result = CreateNothingResult(aResponse);
                    break;
            }

            return result;
        }


        /// <summary>
        /// Fallback for event responses; the JsonResult always serializes to an empty object, {},
        /// whatever the response contains.
        /// </summary>
        IActionResult CreateNothingResult(BaseResponseModel aResponse)
        {
            return new JsonResult(new JObject());
        }


        /// <summary>
        /// Builds by hand a JSON payload of shape
        /// {"html":[{"inserttype":"inner","sourceid":"page_root","content":...}]}, which puts a
        /// fixed paragraph inside the page_root element; the output is the same for any arguments.
        /// </summary>
        IActionResult GetTmpDummyResult(BaseResponseModel aResponse, Controller aController)
        {
            var dummyContent = "<p>Dummy content.</p>";
            JObject dummyUpdate = new JObject { { "inserttype", "inner" }, { "sourceid", "page_root" }, { "content", dummyContent } };
            var dummyResponse = new JObject { { "html", new JArray { dummyUpdate } } };

            return new JsonResult(dummyResponse);
        }


        /// <summary>
        /// Builds the login page in four steps: resolve the logo URL, render the Login view into
        /// page_root, add the login converter's widgets as scripts, then add a navigation from the
        /// first NavigateUrlModel part if one exists. A LoginPageModel part is required; First
        /// throws InvalidOperationException otherwise.
        /// </summary>
        async Task<object> CreateLoginContentResponseAsync(BaseResponseModel aResponse)
        {
            LoginPageModel pageModel = aResponse.Parts.OfType<LoginPageModel>().First();

            // Replaces the logo path on the part itself with the resolved icon URL before
            // rendering, so the Login view sees the URL. This changes the caller's model as a side
            // effect.
            pageModel.ProductLogoPath = _iconUrlProvider.GetIconSourceUrl(pageModel.ProductLogoPath);


            // Rendered as a partial, like the other views here except the design view; the
            // resulting string becomes the inner content of page_root.
            var viewBase = await _viewRender.RenderAsync<LoginPageModel>("Login", pageModel, true);

            var respClientModel = _baseResponseConverter.Create(aResponse);
            
            AlfaHtmlBlockClientModel htmlBlock = new AlfaHtmlBlockClientModel() { inserttype = "inner", sourceid = "page_root", content = viewBase };
            respClientModel.AddHtml(htmlBlock);


            // Each item the login converter yields becomes one script block tagged with that
            // item's own Type, added in the order the stream yields them.
            await foreach (var scriptBlock in _loginConverter.Convert(pageModel))
            {
                respClientModel.AddScript(new AlfaScriptBlockClientModel()
                {
                    scriptType = scriptBlock.Type,
                    content = scriptBlock
                });
            }

            var nav = aResponse.Parts.OfType<NavigateUrlModel>().FirstOrDefault();
            if (nav != null)
            {
                // Only the first converted item is used. Cast throws InvalidCastException if that
                // item is not an AlfaNavigateUrlClientModel, and FirstAsync throws when the
                // converter yields nothing.
                AlfaNavigateUrlClientModel aNav = await _navigateUrlConverter.Convert(nav).Cast<AlfaNavigateUrlClientModel>().FirstAsync();
                respClientModel.AddNavigation(aNav);
            }
            return respClientModel;
        }

        

        /// <summary>
        /// Starts from the base converter's shell and walks the parts in list order, so the client
        /// model's blocks follow the order of the parts. Each case appends html blocks, tagged
        /// script blocks, navigations or control data, or hands the whole client model to a
        /// converter that appends to it. Cases are tried top to bottom and the first match wins. A
        /// part whose type is matched by no case throws.
        /// </summary>
        async Task<AlfaResponseClientModel> CreateContentResponseAsync(BaseResponseModel respModel)
        {
            AlfaResponseClientModel respClientModel = _baseResponseConverter.Create(respModel);

            foreach (var responsePart in respModel.Parts)
            {
                switch (responsePart)
                {
                    // A cancel part ends processing at once. The returned model has only
                    // RequestCanceled set, anything already built from earlier parts is discarded,
                    // and later parts are never read.
                    case CancelRequestResponseModel:
                        return new AlfaResponseClientModel() { RequestCanceled = true };
                    // A page part adds the landing shell and then its own nested parts; see
                    // CreatePageResponseContentAsync for which nested types are handled.
                    case PageModel page:
                        await CreatePageResponseContentAsync(page, respClientModel);
                        break;
                    case PresentationObjectToolbarModel toolbar:
                        // The tag depends on WithoutView. When it is true, each widget keeps its
                        // own Type. When it is false, every widget is tagged control-update; for
                        // example, a toolbar yielding two widgets produces two control-update
                        // scripts whatever their Type values are.
                        await foreach (var widget in _toolbarConverter.Convert(toolbar))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel()
                            {
                                scriptType = toolbar.WithoutView ? widget.Type : "control-update",
                                content = widget
                            });
                        }
                        break;
                    case PresentationObjectCaptionbarModel w:
                        // Caption bar widgets are always tagged control-update; there is no
                        // WithoutView choice as there is for toolbars.
                        await foreach (var widget in _captionBarConverter.Convert(w))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel()
                            {
                                scriptType = "control-update",
                                content = widget
                            });
                        }
                        break;
                    case NavigateUrlModel nav:
                        // Every converted navigation is cast and added, unlike the login path,
                        // which keeps only the first.
                        await foreach (AlfaNavigateUrlClientModel aNav in _navigateUrlConverter.Convert(nav).Cast<AlfaNavigateUrlClientModel>())
                        {
                            respClientModel.AddNavigation(aNav);
                        }
                        break;
                    case ViewHostingModel model:
                        // This converter writes into respClientModel itself instead of yielding
                        // items for this method to add.
                        await _viewHostingConverter.Convert(model, respClientModel);
                        break;
                    case PageTitleModel tm:
                        // Each title part overwrites the previous one, so when several appear the
                        // last one in the list wins.
                        respClientModel.PageTitle = tm.Title;
                        break;
                    case AlfaViewModel:
                        // A bare AlfaViewModel is rejected at this level; view models are accepted
                        // only nested inside a PageModel, where CreatePagePartResponseContentAsync
                        // converts them.
                        throw new InvalidOperationException("AlfaViewModel is not supposed to be produced directly.");
                    case LegacyHTMLRenderingModel model:
                        // The legacy converter is synchronous. Its html blocks are added as they
                        // are, then each script is wrapped and tagged legacy-method-call, so all
                        // of this part's html comes before its scripts.
                        var legacyClientModel = _legacyHTMLRenderingModelConverter.Convert(model);
                        foreach(var htmlBlock in legacyClientModel.HtmlBlocks)
                        {
                            respClientModel.AddHtml(htmlBlock);
                        }
                        foreach(var script in legacyClientModel.Scripts)
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel() { scriptType = "legacy-method-call", content = script });
                        }
                        break;
                    case AlfaViewUpdateModel viewUpdateModel:
                        // Like view hosting, the view update converter appends to respClientModel
                        // itself; here the client model is passed as the first argument.
                        await _viewUpdateModelConverter.Convert(respClientModel, viewUpdateModel);
                        break;
                    case MultipleViewUpdateModel multipleViewUpdateModel:
                        // Each nested part is cast to AlfaViewUpdateModel, so a nested part of any
                        // other type throws InvalidCastException. Valid parts are applied in
                        // order, just as separate AlfaViewUpdateModel parts would be.
                        foreach (var viewModel in multipleViewUpdateModel.Parts)
                        {
                            await _viewUpdateModelConverter.Convert(respClientModel, (AlfaViewUpdateModel)viewModel);
                        }
                        break;
                    case ExplorerUpdateModel explorerUpdateModel:
                        // Explorer updates and search results both go out as control data rather
                        // than scripts, each through ConvertUpdateModel on its own converter.
                        ControlDataBaseClientModel update = _explorerUpdateConverter.ConvertUpdateModel(explorerUpdateModel);
                        respClientModel.AddControlData(update);
                        break;
                    case ExplorerSearchResultModel explorerSearchResultModel:
                        ControlDataBaseClientModel updateResult = _explorerSearchResultConverter.ConvertUpdateModel(explorerSearchResultModel);
                        respClientModel.AddControlData(updateResult);
                        break;
                    // Dialog and sub-view widgets keep their own Type as the script tag, so the
                    // tag the client receives comes from the converter, not from this method.
                    case AboutBriritorDialogModel aboutDialogModel:
                        await foreach (var dialog in _aboutBriritorDialogResponseConverter.Convert(aboutDialogModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = dialog.Type, content = dialog });
                        }
                        break;
                    case EditDialogModel editDialogModel:
                        await foreach (var dialog in _editDialogConverter.Convert(editDialogModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = dialog.Type, content = dialog });
                        }
                        break;
                    case DiagramDesignerDialogModel designerDialogModel:
                        await foreach (var dialog in _diagramDesignerDialogConverter.Convert(designerDialogModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = dialog.Type, content = dialog });
                        }
                        break;
                    // This general dialog case comes after the three specific dialog cases, and
                    // the first matching case wins, so it receives only dialog parts that none of
                    // those cases matched.
                    case DialogModel messageDialogModel:
                        await foreach (var dialog in _messageDialogResponseConverter.Convert(messageDialogModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = dialog.Type, content = dialog });
                        }
                        break;
                    case SubViewModel subViewModel:
                        await foreach (var widget in _subViewConverter.Convert(subViewModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = widget.Type, content = widget });
                        }
                        break;
                    case RemovePopupModel removePupupModel:
                        // Removing a popup is sent as a dialog-action script whose content is a
                        // command built by the edit dialog converter.
                        ControlDataBaseClientModel removePopupCommand = _editDialogConverter.ConvertCommandResponseModel(removePupupModel);
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = "dialog-action", content = removePopupCommand });
                        break;
                    case ServerMonitorCommandModel serverMonitorCommandModel:
                        // Only an exact, case-sensitive "start" selects server-monitor-start; any
                        // other value, including "Start" or null, selects server-monitor-stop. The
                        // script block carries no content.
                        string scriptToExecute = serverMonitorCommandModel.Command == "start" ? "server-monitor-start" : "server-monitor-stop";
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = scriptToExecute });
                        break;
                    case ExecutePendingEventResponsePart _:
                        // Adds a script tagged ExecutePendingEvent with no content.
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = "ExecutePendingEvent" });
                        break;
                    case PresentationPageImageModel model:
                        // The helper returns the same instance it was given, so this assignment
                        // keeps respClientModel pointing at the model already being built.
                        respClientModel = await CreatePresentationPageImageResponseContentAsync(model, respClientModel);
                        break;
                    // Handled with no output so that these parts do not fall through to the
                    // default case and throw.
                    case EmptyResponseModel _:
                        break;
                    case TabControlModel tabModel:
                        // The tab control is rendered on the server by the view the factory names
                        // and sent as an outer block targeting tabModel.Id. Only the first widget
                        // from its converter follows, as a script tagged with that widget's Type.
                        var tabControlContent = await _viewRender.RenderAsync<TabControlModel>(_viewNameFactory.GetControlViewName(tabModel), tabModel, true);
                        var htmlTabBlock = new AlfaHtmlBlockClientModel { sourceid = tabModel.Id, inserttype = "outer", content = tabControlContent };
                        respClientModel.AddHtml(htmlTabBlock);
                        var widgetTabModel = await _tabControlconverter.Convert(tabModel).FirstAsync();
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = widgetTabModel.Type, content = widgetTabModel });
                        break;

                    case PresentationObjectModel poModel:
                        var poControlContent = await _viewRender.RenderAsync<PresentationObjectModel>(_viewNameFactory.GetControlViewName(poModel), poModel, true);
                        // Same pattern as tab controls, but the html is inserted with
                        // outer-keep-style and the widget is always tagged po-update instead of
                        // its own Type.
                        var htmlPOBlock = new AlfaHtmlBlockClientModel { sourceid = poModel.Id, inserttype = "outer-keep-style", content = poControlContent };
                        respClientModel.AddHtml(htmlPOBlock);
                        var widgetPOModel = await _presentationObjectConverter.Convert(poModel).FirstAsync();
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = "po-update", content = widgetPOModel });
                        break;
                    case ValidationResultModel lmodel:
                        // The validation converter writes its derived output into respClientModel
                        // itself.
                        await _validationResultDerivedModelsConverter.Convert(lmodel, respClientModel);
                        break;
                    case PropertyGridCommandResponseModel propertyGridCommandResponseModel:
                        AlfaPropertyGridControlDataClientModel clientModel = _editorDataResponseConverter.Convert(propertyGridCommandResponseModel);
                        respClientModel.AddControlData(clientModel);
                        break;
                    case MibeNor.Model.Response.AlfaControlModels.InplaceEditing.InplaceEditFieldEditorCommandResponseModel inlineEditorCommandResponseModel:
                        AlfaEditableDataSetCellDataClientModel inlineEditorClientModel = _datasetConverter.ConvertInlineEditorCommandResponse(inlineEditorCommandResponseModel);
                        respClientModel.AddControlData(inlineEditorClientModel);
                        break;
                    case DatasetClientSideStateResponseModel datasetClientSideStateResponseModel:
                        // Built inline without a converter: the client-side state and the owner
                        // are copied through unchanged as State and Sender.
                        DatasetClientStateClientModel datasetClientStateClientModel = new DatasetClientStateClientModel()
                        {
                            State = datasetClientSideStateResponseModel.ClientSideState,
                            Sender = datasetClientSideStateResponseModel.Owner
                        };
                        respClientModel.AddControlData(datasetClientStateClientModel);
                        break;
                    case DataSetDataResponsePresentationModel dataSetDataResponsePresentationModel:
                    {
                        DataSetDataResponseClientModel clientModelData = await _datasetConverter.ConvertData(dataSetDataResponsePresentationModel);
                        respClientModel.AddControlData(clientModelData);
                        break;
                    }
                    case DatasetLevelResponseModel datasetLevelResponseModel:
                    {
                        LevelDatasetClientModel clientModelData = await _datasetConverter.ConvertLevelClientDataAsync(datasetLevelResponseModel);
                        respClientModel.AddControlData(clientModelData);
                        break;
                    }
                    case SelectorValuesResponsePresentationModel selectorValuesResponse:
                    {
                        SelectorValuesClientResponseModel selectorValuesClientResponse = await _datasetConverter.ConvertSelectorValuesResponse(selectorValuesResponse);
                        respClientModel.AddControlData(selectorValuesClientResponse);
                        break;
                    }
                     case MainNavigationSectionClientSideStateResponseModel mainNavigationSectionClientSideStateResponseModel:
                        // Built inline like the dataset state, but only State is set; no Sender is
                        // copied for the navigation section.
                        MainNavigationSectionClientSideClientModel mainNavigationSectionClientSideClientModel = new MainNavigationSectionClientSideClientModel()
                        {
                            State = mainNavigationSectionClientSideStateResponseModel.ClientSideState
                        };
                        respClientModel.AddControlData(mainNavigationSectionClientSideClientModel);
                        break;
                    case DatasetExpandedRowsInfoModel expandedRowsInfoModel:
                        HierarchyDatasetExpandedRowsInfoClientModel expandedRowsInfoClientModel = await _datasetConverter.ConvertExpandedRowsInfo(expandedRowsInfoModel);
                        respClientModel.AddControlData(expandedRowsInfoClientModel);
                        break; 
                    case PresentationObjectToolbarStateModel presentationObjectToolbarStateModel:
                        // Toolbar, caption bar and content area state models are each converted
                        // synchronously and sent as one script tagged with the client model's own
                        // Type.
                        AlfaPresentationToolbarStateClientModel ClientModel = _presentationObjectToolbarStateConverter.Convert(presentationObjectToolbarStateModel);
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = ClientModel.Type, content = ClientModel });
                        break;
                    case PresentationObjectCaptionBarStateModel presentationObjectCaptionBarStateModel:
                        AlfaPresentationCaptionBarStateClientModel CaptionBarClientModel = _presentationObjectCaptionBarStateConverter.Convert(presentationObjectCaptionBarStateModel);
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = CaptionBarClientModel.Type, content = CaptionBarClientModel });
                        break;
                    case ConenteAreaToolbarStateModel contentAreaToolbarStateModel:
                        AlfaContentAreaToolbarStateClientModel ClienteTuModel = _contentAreaToolbarStateConverter.Convert(contentAreaToolbarStateModel);
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = ClienteTuModel.Type, content = ClienteTuModel });
                        break;
                    case MastheadUpdateModel mastheadUpdateModel:
                        // Only the first item from the masthead update stream is used; FirstAsync
                        // throws if the stream yields none.
                        var clientUpdateModel = await _mastheadUpdateConverter.Convert(mastheadUpdateModel).FirstAsync();
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = clientUpdateModel.Type, content = clientUpdateModel });
                        break;
                    case DiagramDesignerInteractionModel designerInteractionModel:
                        var clientInteractionModel = await _diagramDesignerInteractionConverter.Convert(designerInteractionModel);
                        // Designer interactions share the dialog-action tag with popup removal,
                        // and this converter returns its result directly instead of streaming it.
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { content = clientInteractionModel, scriptType = "dialog-action" });
                        break;
                    case EventNotificationCenterViewModel notificationCenterViewModel:
                        // Calls Update rather than Convert, so the notification center converter
                        // writes into respClientModel instead of yielding widgets.
                        await _notificationCenterModelConverter.Update(notificationCenterViewModel, respClientModel);
                        break;
                    case MainNavigationMenuModel mainNavigationMenuModel:
                        await foreach (var mainNavigationMenu in _mainNavigationMenuConverter.Convert(mainNavigationMenuModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = mainNavigationMenu.Type, content = mainNavigationMenu });
                        }
                        break;
                    case DynamicContextMenuContentModel dynamicContextMenuContentModel:
                        ExplorerConextMenuContentResponseClientModel explorerConextMenuContentResponseClientModel = _contextMenuConverter
                                                       .ConvertDynamicContextMenuContentResponseModel(dynamicContextMenuContentModel);
                        respClientModel.AddControlData(explorerConextMenuContentResponseClientModel);
                        break;
                    case BreadcrumbModel breadcrumbModel:
                        // The breadcrumb converter receives respClientModel as well as the model;
                        // each breadcrumb widget it yields is added here as a script tagged with
                        // its own Type.
                        await foreach(var breadcrumb in _breadcrumbModelConverter.Convert(respClientModel, breadcrumbModel))
                        {
                            respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = breadcrumb.Type, content = breadcrumb });
                        }
                        break;
                    case DevExpDashboardUpdateModel devExpDashboardUpdateModel:
                        var devExpDashboardUpdateModelClientModel = await _dashboardUpdateModelConverter.Convert(devExpDashboardUpdateModel);
                        // Dashboard updates are tagged control-update-push rather than the
                        // control-update used for toolbars and caption bars.
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { content = devExpDashboardUpdateModelClientModel, scriptType = "control-update-push" });
                        break;
                    case AlfaDesignViewModel _:
                        var aVM = _baseResponseConverter.Create(respModel);
                        // Rendered as a full, non-partial view from an explicit path. The part is
                        // cast from responsePart because the pattern above discards the typed
                        // variable. The html then replaces the inner content of page_root.
                        var mainView = await _viewRender.RenderAsync<AlfaDesignViewModel>("~/Views/Shared/AlfaDesignView.cshtml", model: (AlfaDesignViewModel)responsePart, partial: false);
                       
                        AlfaHtmlBlockClientModel mainViewHtmlBlock = new AlfaHtmlBlockClientModel() { inserttype = "inner", sourceid = "page_root", content = mainView };
                        respClientModel.AddHtml(mainViewHtmlBlock);
                        break;
                    case ContentAreaFetchItemsRequestModel contentAreaFetchItemsRequestModel:
                        // The fetch converter receives the client model and fills it itself.
                        await _contentAreaFetchConverter.Convert(respClientModel, contentAreaFetchItemsRequestModel);
                        break;
                    // Matched only so that autocomplete parts add nothing and do not reach the
                    // default exception.
                    case AutocompleteResponseModelPart _:
                        break;
                    case FileDownloadInfoResponseModel downloadModel:
                        // Conversion is synchronous; the download script is tagged with its own
                        // Type.
                        var downloadScript = _downloadConverter.Convert(downloadModel);
                        respClientModel.AddScript(new AlfaScriptBlockClientModel { scriptType = downloadScript.Type, content = downloadScript });
                        break;
                    case GanttDependencyResponseModel ganttDependencyRespModel:
                        // Copied field by field without a converter; DependencyType, RefId, Hint
                        // and ID pass through unchanged.
                        GanttDependencyClientModel GanttDependencyClientModel = new GanttDependencyClientModel()
                        {
                            DependencyType = ganttDependencyRespModel.DependencyType,
                            RefId = ganttDependencyRespModel.RefId,
                            Hint = ganttDependencyRespModel.Hint,
                            ID = ganttDependencyRespModel.ID
                        };
                        respClientModel.AddControlData(GanttDependencyClientModel);
                        break;
                    case GanttEditTaskResponseModel gantEditTaskRespModel:
                        // Only Hint is carried over from each item. A list of three items gives
                        // Data three entries holding just their hints, in the same order, and an
                        // empty list gives an empty Data list rather than null. Sender is read
                        // from the part's Id through the ResponseModelPart cast.
                        var gantClientModel = new GanttEditTaskResponseClientModel();
                        gantClientModel.Data = new List<GanttEditTaskItemResponseClientModel>();
                        foreach(var par in gantEditTaskRespModel.GanttRespModelList)
                        {
                            GanttEditTaskItemResponseClientModel p = new GanttEditTaskItemResponseClientModel();
                            p.Hint = par.Hint;
                            gantClientModel.Data.Add(p);
                        }
                        gantClientModel.Sender = ((ResponseModelPart)gantEditTaskRespModel).Id;
                        respClientModel.AddControlData(gantClientModel);
                        break;
                    default:
                        // Any part type without a case aborts the whole conversion with this
                        // exception, so each new response part type needs a case here, even one
                        // that produces no output.
                        throw new InvalidOperationException("Unknown response type: " + responsePart.GetType().FullName);
                }
            }
            
            return respClientModel;
        }

        /// <summary>
        /// Built directly rather than through the base converter, so the result has only the html
        /// list set here, with the rendered Logout view as the inner content of page_root.
        /// </summary>
        async Task<object> CreateLogouResponseAsync(LogoutResultModel resultModel)
        {
            var loginPage = await _viewRender.RenderAsync<LogoutResultModel>("Logout", resultModel, true);

            return new AlfaResponseClientModel() { html = new List<AlfaHtmlBlockClientModel>() { new AlfaHtmlBlockClientModel() { inserttype = "inner", sourceid = "page_root", content = loginPage } } };
        }


        /// <summary>
        /// Renders the Landing shell with a null model into page_root first, then appends the
        /// page's parts, so the shell's html block comes before any script from those parts. The
        /// same instance that was passed in is returned.
        /// </summary>
        async Task<AlfaResponseClientModel> CreatePageResponseContentAsync(PageModel page, AlfaResponseClientModel respModel)
        {
            var viewBase = await _viewRender.RenderAsync<AlfaViewModel>("Landing", model: null, true);
            
            AlfaHtmlBlockClientModel htmlBlock = new AlfaHtmlBlockClientModel() { inserttype = "inner", sourceid = "page_root", content = viewBase };
            respModel.AddHtml(htmlBlock);

            await CreatePagePartResponseContentAsync(page, respModel);

            return respModel;
        }

        /// <summary>
        /// Handles only the part types a PageModel may contain. Unlike the top-level switch there
        /// is no default case, so other types are skipped without error. AlfaViewModel is accepted
        /// here although it is rejected at the top level.
        /// </summary>
        async Task<AlfaResponseClientModel> CreatePagePartResponseContentAsync(PageModel page, AlfaResponseClientModel respModel)
        {
            foreach (var part in page.Parts)
            {
                switch (part)
                {
                    case AlfaViewModel viewModel:
                        await foreach (var script in _viewConverter.Convert(viewModel))
                        {
                            respModel.AddScript(new AlfaScriptBlockClientModel { scriptType = script.Type, content = script });
                        }
                        break;
                    case ViewHostingModel viewHostingModel:
                        await _viewHostingConverter.Convert(viewHostingModel, respModel);
                        break;
                    case MastHeadModel model:
                        await foreach (var script in _mastheadModelConverter.Convert(model))
                        {
                            respModel.AddScript(new AlfaScriptBlockClientModel { scriptType = script.Type, content = script });
                        }
                        break;
                    case BreadcrumbModel model:
                        await foreach (var script in _breadcrumbModelConverter.Convert(respModel, model))
                        {
                            respModel.AddScript(new AlfaScriptBlockClientModel { scriptType = script.Type, content = script });
                        }
                        break;
                    case MainNavigationMenuModel model:
                        await foreach (var script in _mainNavigationMenuConverter.Convert(model))
                        {
                            respModel.AddScript(new AlfaScriptBlockClientModel { scriptType = script.Type, content = script });
                        }
                        break;
                }
            }
            return respModel;
        }

        /// <summary>
        /// Unlike the page shell, the image view targets the element whose id is pageModel.Id
        /// rather than page_root. It is rendered as a partial from an explicit view path, and the
        /// same client model is returned.
        /// </summary>
        async Task<AlfaResponseClientModel> CreatePresentationPageImageResponseContentAsync(PresentationPageImageModel pageModel, AlfaResponseClientModel respModel)
        {
            string viewContent = await _viewRender.RenderAsync<PresentationPageImageModel>("~/ControlViews/PresentationPageImageView.cshtml",
                                                                                                pageModel, true);
            AlfaHtmlBlockClientModel htmlBlock = new AlfaHtmlBlockClientModel() { inserttype = "inner", sourceid = pageModel.Id, content = viewContent };
            respModel.AddHtml(htmlBlock);
            return respModel;
        }

    }
}

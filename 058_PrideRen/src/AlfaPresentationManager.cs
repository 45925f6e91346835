/*
 * Builds presentation events and carries them through the handling pipeline for one model source.
 * It also holds static helpers that copy embedded resources and GUI scheme files into the
 * temporary folder and build navigation hrefs for application links. An instance keeps the current
 * handler, a stack of earlier handlers and a workflow handler. Lookups use the current handler's
 * presentation object first, then the first non-null one on the stack. Events that open an
 * IDocument, URI or feedback attachment are rewritten as Output actions, and PrepareDocumentEvent
 * downloads or resolves the target. HandleEvent checks for cancellation between its stages and
 * turns AlfaSolutionException into a dialog response part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Exceptions;
using PrideRen.FeedbackBot;
using PrideRen.NextGen;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.PresentationEventHandlers;
using MibeNor.Model.Common;
using MibeNor.Factories;
using ObveVo;
using Aspose.Html;
using Aspose.Slides;
using Aspose.Slides.Export;
using DevExpress.DataAccess;
using FlexCel.XlsAdapter;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using NLog.Fluent;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.Pdf;
using yWorks.Layout.Hierarchic;

namespace PrideRen
{
    public partial class AlfaPresentationManager
    {
        
        /// <summary>
        /// URL attribute to indicate to the client code to use the event ID as the ID of the the browser control to focus on
        /// when an briritor dialog was closed
        /// </summary>
        public const string FocusControlIdEventAttribute = "msg_form_close_focus";
        /// <summary>
        /// Id given to the handler the constructor creates; it starts at zero.
        /// </summary>
        protected int handlerId = 0;
        /// <summary>
        /// Non-generic stack whose items are cast to AlfaPresentationHandler when enumerated, so an
        /// item of any other type makes those lookups throw InvalidCastException.
        /// </summary>
        protected Stack handlerStack = new Stack();
        protected AlfaModelSource ms;
        protected IPresentationObject presObject;
        /// <summary>
        /// Handler in charge now. InEditMode, IsWizardActive and every CreateEvent overload read
        /// it, and the CreateEvent overloads dereference its PresentationObject without a null
        /// check.
        /// </summary>
        protected AlfaPresentationHandler curHandler;
        protected PresentationEvent nextEvent;
        protected AlfaWorkflowHandler workflowHandler;
        protected AlfaStrArray objectsToRescan = new AlfaStrArray();
        /// <summary>
        /// Exposed read-only through WebData: callers can change the contents but not replace the
        /// collection.
        /// </summary>
        protected AlfaNameObjectCollection webData = new AlfaNameObjectCollection();
        
        protected Stack wizardsStack = new Stack();
        protected AutomatedHelp autHelp = new AutomatedHelp();
        public bool testSplitOffFilterPanel = true;
        /// <summary>
        /// Runtime path service kept from the constructor.
        /// </summary>
        private readonly AlfaCore.Infrastructure.IRuntimePathManager _pathManager;
        /// <summary>
        /// Logger created by the injected factory under the Presentation log subject.
        /// </summary>
        private readonly ILogger _logger;

        public PresentationEvent NextEvent
        {
            get { return this.nextEvent; }
            set { this.nextEvent = value; }
        }

        /// <summary>
        /// Separate from NextEvent; nothing in this code links the two properties.
        /// </summary>
        public PresentationEvent PendingEvent { get; set; }

        /// <summary>
        /// The first handler is built before _pathManager and _logger are assigned, so anything
        /// reading them during the handler's construction sees null. The new handler gets handlerId
        /// (0) as its Id.
        /// </summary>
        public AlfaPresentationManager(AlfaModelSource aMS, IPresentationObject anObj, AlfaCore.Infrastructure.IRuntimePathManager pathManager, MibeNor.Factories.IBriritorLoggerFactory loggerFactory) : base()
        {
            this.ms = aMS;
            this.presObject = anObj;
            curHandler = new AlfaPresentationHandler(this, presObject);
            curHandler.Id = handlerId;
            workflowHandler = new AlfaWorkflowHandler(this);

            this._pathManager = pathManager;

            this._logger = loggerFactory.CreateLogger<AlfaPresentationManager>(LogSubjects.Presentation);
        }

        /// <summary>
        /// Copies an embedded resource to the temporary physical folder under aResFileName, taking
        /// it from the assembly that holds AlfaPresentationBusinessGraphics. For
        /// ("PrideRen.Resources.HTML5_JS", "alfaembeddedhtml.js") the resource name is
        /// "PrideRen.Resources.HTML5_JS.alfaembeddedhtml.js". Each failure is only logged at debug
        /// level and never rethrown, so callers cannot tell whether the file exists afterwards.
        /// </summary>
        public static void WriteResourceFile(string aResourcePath, string aResFileName)
        {
            Assembly ownAssy = typeof(AlfaPresentationBusinessGraphics).Module.Assembly;
            string sPhysTmpPath = AlfaRunTimeEnv.TmpPhysicalPath;
            string physFileName = AlfaRunTimeEnv.GetTmpPhysFileName(aResFileName);
            System.IO.FileInfo fi = new System.IO.FileInfo(physFileName);
            // An old copy is removed first. The read-only flag is cleared because File.Delete
            // refuses read-only files.
            if (fi.Exists)
            {
                try
                {
                    fi.IsReadOnly = false;
                    System.IO.File.Delete(physFileName);
                }
                catch (System.Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
                }
            }
            // Set only after WriteEmbeddedResource returns normally; the finally block uses it to
            // spot a failed write.
            bool written = false;
            try
            {
                AlfaEmbeddedResources.WriteEmbeddedResource(ownAssy, aResourcePath + "." + aResFileName, sPhysTmpPath, aResFileName);
                written = true;
            }
            catch (System.Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
            }
            finally
            {
                // A fresh FileInfo is needed because the earlier instance caches the file state it
                // read before the write. After a failed write, any partial file left behind is
                // deleted.
                fi = new System.IO.FileInfo(physFileName);
                if (!written && fi.Exists)
                {
                    try
                    {
                        fi.IsReadOnly = false;
                        System.IO.File.Delete(physFileName);
                    }
                    catch (System.Exception exc)
                    {
                        LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
                    }
                }
            }
        }
        /// <summary>
        /// True when the current handler is an AlfaPresentationHandlerEdit or a subclass of it.
        /// </summary>
        public bool InEditMode
        {
            get { return (this.curHandler is AlfaPresentationHandlerEdit); }
        }

        /// <summary>
        /// Blocking variant of DownloadResourcesAsync. Wait() wraps an icon download failure in an
        /// AggregateException. Icons come first, then the presentation object resources, then the
        /// GUI schemes.
        /// </summary>
        public static void DownloadResources(AlfaModelSource aMS)
        {
            AlfaViewManager.DownloadIconsAsync(aMS).Wait();

            DownloadPresentationObjectsSpecificResources(aMS);
            DownloadGuiSchemes(aMS);
        }

        /// <summary>
        /// Writes the explorer resources, the embedded HTML script and stylesheet, and the start
        /// page image. Dashboard and business graphics resources follow.
        /// </summary>
        private static void DownloadPresentationObjectsSpecificResources(AlfaModelSource aMS)
        {
            AlfaPresentationExplorer.DownloadResources();
            WriteResourceFile("PrideRen.Resources.HTML5_JS", "alfaembeddedhtml.js");
            WriteResourceFile("PrideRen.Resources.HTML5_CSS", "alfaembeddedhtml.css");
            AlfaPresentationManager.WriteResourceFile("PrideRen.Resources", "SolutionStartPage.png");

            DashboardNavigationView.DownloadResources(aMS);
            AlfaPresentationBusinessGraphics.DownloadResources(aMS);
        }

        /// <summary>
        /// Only the icon download is awaited; the remaining steps run synchronously once it
        /// completes.
        /// </summary>
        public static async Task DownloadResourcesAsync(AlfaModelSource aMS)
        {
            await AlfaViewManager.DownloadIconsAsync(aMS);

            DownloadPresentationObjectsSpecificResources(aMS);
            DownloadGuiSchemes(aMS);
        }

        /// <summary>
        /// Each GUI scheme writes its files using its list index as an identifier, so the third
        /// scheme gets "2". The invariant culture keeps the digits the same under any locale.
        /// </summary>
        private static void DownloadGuiSchemes(AlfaModelSource aMS)
        {
            for (int i = 0; i < aMS.ViewManager.GuiSchemes.Count; i++)
            {
                aMS.ViewManager.GuiSchemes[i].WriteResourceFiles(
                    i.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    AlfaRunTimeEnv.TmpRelativePath,
                    AlfaRunTimeEnv.TmpPhysicalPath);
            }
        }

        /// <summary>
        /// Builds the href value for an application link: the navigation prefix of the matching
        /// event type, then the link's base reference and an escaped "&amp;View=" name. For an
        /// ObjectView link named "My View" the result is prefix + BaseRef + "&amp;View=My%20View".
        /// A link type not handled by the switch leaves the string empty before arguments are
        /// added.
        /// </summary>
        public static string GetGPLinkAttributeValue(GPAppLink aLink, AlfaModelSource ms, bool bWithArguments)
        {
            string sHRef = "";
            switch (aLink.AppLinkType)
            {
                // Business functions carry only the escaped function name, with no base reference
                // and no View parameter.
                case GPAppLinkType.BusinessFunction:
                    sHRef = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_BusinessFunction) +
                        Uri.EscapeDataString(aLink.BusinessFunction);
                    break;

                case GPAppLinkType.Report:
                    // Report links have no base object, so the fixed "0-0-0" stands in the base
                    // reference position that other link types fill from BaseRef.
                    sHRef = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenReportView) + "0-0-0" +
                        "&View=" + Uri.EscapeDataString(aLink.Report);
                    break;

                case GPAppLinkType.GraphicView:
                    sHRef = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenGraphicView) + aLink.BaseRef + "&View=" +
                        Uri.EscapeDataString(aLink.GraphicView);
                    break;

                case GPAppLinkType.ObjectView:
                    sHRef = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenObjectView) + aLink.BaseRef + "&View=" +
                        Uri.EscapeDataString(aLink.ObjectView);
                    break;
                
                case GPAppLinkType.DataWorkbench:
                    // Falls back to the business function name when no data workbench name is set.
                    string view = (!string.IsNullOrEmpty(aLink.DataWorkbench)) ? aLink.DataWorkbench : aLink.BusinessFunction;
                    
                    sHRef = AlfaHtmlOperation.GetNavigationParamPrefix(PresentationEventType.Navigate_OpenDataWorkbench) + aLink.BaseRef +
                        "&View=" + Uri.EscapeDataString(view);
                    break;
            }

            // Arguments are formatted by GPAppLink.GetParametersString. An empty result adds
            // nothing, so no trailing "&" appears.
            if (bWithArguments)
            {
                if (aLink.Arguments != "")
                {
                    string args = GPAppLink.GetParametersString(aLink.Arguments);
                    if (!string.IsNullOrEmpty(args))
                        sHRef += "&" + args;
                }
            }

            // In high URL security mode the whole string, arguments included, is encrypted by the
            // AlfaUrlManager from the model source's services. GetRequiredService throws if that
            // service is not registered.
            var useEncryptedAppUrls = aLink!.Project.SecMode == UrlSecurityMode.High;
            if (useEncryptedAppUrls)
                sHRef = ms.ServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(sHRef);
            
            return sHRef;
        }

        /// <summary>
        /// Replacing the model source does not rebuild curHandler or workflowHandler.
        /// </summary>
        public AlfaCore.AlfaModelSource ModelSource
        {
            get { return this.ms; }
            set { this.ms = value; }
        }

        public AlfaNameObjectCollection WebData
        {
            get { return this.webData; }
        }
        public AlfaPresentationHandler CurrentHandler
        {
            get { return curHandler; }
        }
        public AlfaWorkflowHandler WorkflowHandler
        {
            get { return workflowHandler; }
            set { workflowHandler = value; }
        }
        /// <summary>
        /// Only AlfaPresentationObject senders rebuild their event; for other senders this does
        /// nothing.
        /// </summary>
        public void RecreateEvent(PresentationEvent e)
        {
            if (e.Sender is AlfaPresentationObject)
            {
                ((AlfaPresentationObject)e.Sender).RecreateEvent(e);
            }
        }
        /// <summary>
        /// Stack enumeration runs from the most recently pushed handler down. The first non-null
        /// presentation object found there is returned when the current handler has none. Returns
        /// null if no handler has one.
        /// </summary>
        public IPresentationObject GetCurrentPresentationObject()
        {
            if (curHandler.PresentationObject != null)
            {
                return curHandler.PresentationObject;
            }
            return handlerStack.Cast<AlfaPresentationHandler>().Select(h => h.PresentationObject)
                .FirstOrDefault(po => po != null);
        }
        /// <summary>
        /// Lazily evaluated, so it reflects the stack at enumeration time. It includes curHandler
        /// only if that handler was pushed.
        /// </summary>
        public IEnumerable<IPresentationObject> GetCurrentPresentationObjectsFromHandlersStack()
        {
            return handlerStack.Cast<AlfaPresentationHandler>().Select(h => h.PresentationObject)
                .Where(h => h != null);
        }

        /// <summary>
        /// Gathers every child of the current presentation object and searches them by ID. Returns
        /// null without searching when there is no current object.
        /// </summary>
        public IPresentationObject FindObjectByID(string anId)
        {
            IPresentationObject ap = GetCurrentPresentationObject();
            if (ap == null)
            {
                return null;
            }
            PresentationObjectArray paoa = new PresentationObjectArray(100);
            ap.GetChildObjects(paoa);
            return paoa.FindByID(anId);
        }
        /// <summary>
        /// Returns an empty array rather than null when there is no current presentation object.
        /// </summary>
        public PresentationObjectArray GetAllPresentationObjects()
        {
            PresentationObjectArray paoa = new PresentationObjectArray(100);
            IPresentationObject ap = GetCurrentPresentationObject();
            if (ap == null)
            {
                return paoa;
            }
            ap.GetChildObjects(paoa);
            return paoa;
        }
        /// <summary>
        /// Unlike FindObjectByID, this searches only the current handler's object, with no fallback
        /// to the stack. An unknown sender ID throws PrideRenException with the ID appended to the
        /// message.
        /// </summary>
        public PresentationEvent CreateEvent(string aSenderId, PresentationEventType aType)
        {
            PresentationEvent e = new PresentationEvent();
            e.Type = aType;
            PresentationObjectArray paoa = new PresentationObjectArray(100);
            curHandler.PresentationObject.GetChildObjects(paoa);
            e.Sender = paoa.FindByID(aSenderId);
            if (e.Sender == null)
            {
                throw new PrideRenException(Tr.Translate("Cannot find the presentation object: ") + aSenderId);
            }
            return e;
        }

        /// <summary>
        /// Same lookup as the two-argument overload, with the button operation stored as SubType.
        /// </summary>
        public PresentationEvent CreateEvent(string aSenderId, PresentationEventType aType, QuanoLix.ButtonOperation aSubType)
        {
            PresentationEvent event2 = this.CreateEvent(aSenderId, aType);
            event2.SubType = aSubType;
            return event2;
        }
        /// <summary>
        /// Looks up the button on the sender itself. ApplicationURL buttons become
        /// Explorer_NavigateToNode events; any other operation becomes an Action carrying that
        /// operation. An Output button therefore yields Action/Output, which CheckOpenDocumentEvent
        /// may later turn into a document event.
        /// </summary>
        public PresentationEvent CreateEvent(string aSenderId, string aBtnId)
        {
            PresentationEvent e = new PresentationEvent();
            PresentationObjectArray paoa = new PresentationObjectArray(100);
            curHandler.PresentationObject.GetChildObjects(paoa);
            e.Sender = paoa.FindByID(aSenderId);
            if (e.Sender == null)
            {
                throw new PrideRenException(Tr.Translate("Cannot find the presentation object: ") + aSenderId);
            }
            if (!(e.Sender is AlfaPresentationObject))
            {
                throw new PrideRenException(Tr.Translate("The buttons cannot be defined because the object is not a presentation object."));
            }
            QuanoLix.AlfaButton btn = ((AlfaPresentationObject)e.Sender).FindButtonById(aBtnId);
            if (btn == null)
            {
                throw new PrideRenException(Tr.Translate("Cannot find the button: ") + aBtnId);
            }
            e.ButtonId = aBtnId;
            if (btn.Operation == QuanoLix.ButtonOperation.ApplicationURL)
            {
                e.Type = PresentationEventType.Explorer_NavigateToNode;
                e.SubType = QuanoLix.ButtonOperation.ApplicationURL;
            }
            else
            {
                e.Type = PresentationEventType.Action;
                e.SubType = btn.Operation;
            }
            // Action details are copied from the button so later stages need not look it up again.
            e.ActionInfo = new AlfaActionInfo(btn);
            return e;
        }

        /// <summary>
        /// Same mapping as the button-ID overload, but the button is supplied by the caller and is
        /// not checked against the sender's buttons.
        /// </summary>
        public PresentationEvent CreateEvent(string aSenderId, QuanoLix.AlfaButton aBtn)
        {
            PresentationEvent event2 = new PresentationEvent();
            PresentationObjectArray paoa = new PresentationObjectArray(100);
            this.curHandler.PresentationObject.GetChildObjects(paoa);
            event2.Sender = paoa.FindByID(aSenderId);
            if (event2.Sender == null)
            {
                throw new PrideRenException(Tr.Translate("Cannot find the presentation object: ") + aSenderId);
            }
            if (!(event2.Sender is AlfaPresentationObject))
            {
                throw new PrideRenException(Tr.Translate("Buttons cannot be defined because the object is not a presentation object."));
            }
            event2.ButtonId = aBtn.Id;
            if (aBtn.Operation == QuanoLix.ButtonOperation.ApplicationURL)
            {
                event2.Type = PresentationEventType.Explorer_NavigateToNode;
                event2.SubType = QuanoLix.ButtonOperation.ApplicationURL;
            }
            else
            {
                event2.Type = PresentationEventType.Action;
                event2.SubType = aBtn.Operation;
            }
            event2.ActionInfo = new AlfaActionInfo(aBtn);
            return event2;
        }

        public bool IsWizardActive
        {
            get
            {
                return curHandler.IsWizardHandler;
            }
        }
        /// <summary>
        /// For Start events the BaseType decides the branch. Returns true after rewriting the event
        /// to Action/Output and preparing it, when the target class derives from ALFA_URI or
        /// ALFA_IDOCUMENT. A feedback info class also qualifies, but only for OpenDocument.
        /// Otherwise it returns false and leaves the event unchanged.
        /// </summary>
        public bool CheckOpenDocumentEvent(PresentationEvent e)
        {
            PresentationEventType busType = (e.Type == PresentationEventType.Start) ? e.BaseType : e.Type;
            if (busType == PresentationEventType.Action)
            {
                if (e.SubType == ButtonOperation.Output || e.SubType == ButtonOperation.OpenDocument)
                {
                    if (e.ActionInfo != null)
                    {
                        AlfaClass cls = null;
                        // A result file with an "IDOC:" prefix (any case) is resolved by class
                        // name, not by the class ID of the action reference.
                        if (e.ActionInfo.ResultFile.StartsWith("IDOC:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            cls = this.ms.FindClassByName("ALFA_IDOCUMENT");
                        }
                        else
                        {
                            cls = this.ms.FindClassById(e.ActionInfo.Reference.ClassId);
                        }
                        if (cls != null)
                        {
                            if (cls.HasParent("ALFA_URI") || cls.HasParent("ALFA_IDOCUMENT")
                                || (cls.Name == "ALFA_FEEDBACK_INFO" && e.SubType == ButtonOperation.OpenDocument))
                            {
                                e.Type = PresentationEventType.Action;
                                e.SubType = QuanoLix.ButtonOperation.Output;
                                PrepareDocumentEvent(e, cls);
                                return true;
                            }
                        }
                    }
                }
            }
            else if (busType == PresentationEventType.Navigate_OpenObjectView)
            {
                // For object view navigation the reference travels in ButtonId; every "href=" in
                // it is removed before parsing.
                AlfaReference aRef = new AlfaReference(e.ButtonId.Replace("href=", ""));
                AlfaClass cls = this.ms.FindClassById(aRef.ClassId);
                if (cls != null)
                {
                    if (cls.HasParent("ALFA_URI") || cls.HasParent("ALFA_IDOCUMENT"))
                    {
                        e.Type = PresentationEventType.Action;
                        e.SubType = QuanoLix.ButtonOperation.Output;
                        PrepareDocumentEvent(e, cls);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Sets the viewer type and result file details on the event's action info. The order is:
        /// IDocument classes, then feedback info, then URI classes, then a plain "IDocument:"
        /// result file. Each exception is stored in e.EventMessage instead of thrown, so callers
        /// must check it.
        /// </summary>
        public void PrepareDocumentEvent(PresentationEvent e, AlfaClass aClass)
        {
            try
            {
                // Stays None when no branch below applies.
                e.ShowViewerType = ShowViewerType.None;
                // The document is opened, printed output too (Open refuses executable files).
                IDocOperation io = IDocOperation.Open;

                if (aClass != null)
                {

                    if (aClass.HasParent("ALFA_IDOCUMENT"))
                    {
                        e.ShowViewerType = ShowViewerType.IDocument;
                        string sItemPath = string.Empty;
                        string fileName = string.Empty;

                        // "IDOC:" result files are downloaded by path. Otherwise the action
                        // reference is used, first replaced by the text after an "IDocument:"
                        // prefix if there is one.
                        if (e.ActionInfo.ResultFile.StartsWith("IDOC:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            fileName = DownloadManager.DownloadIDocumentByPath(this.ms, e.ActionInfo.ResultFile,
                                io, ref sItemPath);
                        }
                        else
                        {
                            if (e.ActionInfo.ResultFile.StartsWith("IDocument:", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string aFile = e.ActionInfo.ResultFile.Replace("IDocument:", "");
                                e.ActionInfo.Reference = new AlfaReference(aFile);
                            }
                            fileName = DownloadManager.DownloadIDocumentByReference(this.ms, e.ActionInfo.Reference,
                                io, ref sItemPath, null);
                        }
                        e.ActionInfo.ItemImage = sItemPath;
                        // Prefers the item path filled in by the download and falls back to the
                        // downloaded file name.
                        var idocInterpretedFilepath = (!string.IsNullOrEmpty(sItemPath)) ? sItemPath : fileName;
                        e.ActionInfo.ResultFileInfo = new AlfaActionInfo.ResultFileInformation(idocInterpretedFilepath, fileName);
                        return;
                    }

                    // The attachment name comes from the feedback file name format filled with
                    // IDPrefix, a dash and the instance ID.
                    if (aClass.Name == "ALFA_FEEDBACK_INFO"
                        && !AlfaReference.IsNullOrEmpty(e.ActionInfo.Reference))
                    {
                        string sFile = string.Format(PrideRen.FeedbackBot.FeedbackBotClient.FeedbackAttachmentFileName,
                            aClass.IDPrefix + "-" + e.ActionInfo.Reference.InstanceId);

                        // Single quotes are doubled so both values stay inside their SQL string
                        // literals.
                        sFile = sFile.Replace("'", "''");
                        string sObject = e.ActionInfo.Reference.ToString().Replace("'", "''");

                        string sSql =
                            $"select DOCUMENT from ALFA_DOC_ATTACHMENT WHERE OBJECT = '{sObject}' AND NAME = '{sFile}' AND DOCUMENT IS NOT NULL ORDER BY ALFA_INSTID ASC";

                        // Of the matching attachments only the row with the lowest ALFA_INSTID is
                        // used. With no rows the viewer type stays None.
                        AlfaDataSet ds = ms.GetDataSetSql(sSql);
                        if (ds.Count > 0)
                        {
                            AlfaReference aRef = ds.GetReference(0, "DOCUMENT");

                            e.ActionInfo.Reference = aRef;
                            e.ShowViewerType = ShowViewerType.IDocument;
                            string sItemPath = string.Empty;
                            string fileName = DownloadManager.DownloadIDocumentByReference(ms, e.ActionInfo.Reference, io, ref sItemPath, null);
                            var idocInterpretedFilepath = (!string.IsNullOrEmpty(sItemPath)) ? sItemPath : fileName;
                            e.ActionInfo.ResultFileInfo = new AlfaActionInfo.ResultFileInformation(idocInterpretedFilepath, fileName);
                            e.ActionInfo.ItemImage = sItemPath;
                        }
                        return;
                    }

                    // The instance is loaded when not already present; the AlfaSolutionException
                    // thrown when it is missing ends in EventMessage through the outer catch.
                    if (aClass.HasParent("ALFA_URI"))
                    {
                        e.ShowViewerType = ShowViewerType.Url;
                        if (e.ActionInfo.Instance == null)
                        {
                            e.ActionInfo.Instance = this.ms.GetInstance(e.ActionInfo.Reference);
                        }
                        if (e.ActionInfo.Instance == null)
                        {
                            throw new QuanoLix.AlfaSolutionException(Tr.Translate("The document cannot be found."));
                        }
                        AlfaValue aVal = null;
                        aVal = e.ActionInfo.Instance.GetValue("LINK");

                        if (aVal != null && aVal.Defined())
                        {
                            try
                            {
                                // Server variables are expanded before parsing. File URIs switch
                                // to the file viewer. Other schemes, except javascript, keep the
                                // Url viewer with the expanded string as result file. A string
                                // that does not parse as an absolute URI is only logged, and
                                // ResultFile is left unchanged.
                                string sExpStr = this.ms.ApplyServerVarsTo(aVal.ToString());
                                Uri uri = new Uri(sExpStr);
                                if (uri.IsFile)
                                {
                                    e.ActionInfo.ResultFile = sExpStr;
                                    e.ShowViewerType = ShowViewerType.File;
                                }
                                else if (uri.Scheme.ToLowerInvariant() != "javascript")
                                {
                                    e.ActionInfo.ResultFile = sExpStr;
                                }
                            }
                            catch (Exception exc)
                            {
                                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
                            }
                        }
                        return;
                    }
                }

                // Reached when no class is given or it matched no branch above. The module file
                // extension is passed through to the download here only.
                if (e.ActionInfo.ResultFile.StartsWith("IDocument:", StringComparison.InvariantCultureIgnoreCase))
                {
                    e.ShowViewerType = ShowViewerType.IDocument;
                    string sFile = e.ActionInfo.ResultFile.Replace("IDocument:", "");
                    e.ActionInfo.Reference = new AlfaReference(sFile);
                    string sItemPath = "";
                    string sModuleFileExt = e.ActionInfo.ModuleFileExt;
                    string fileName = DownloadManager.DownloadIDocumentByReference(this.ms, e.ActionInfo.Reference,
                        io, ref sItemPath, sModuleFileExt);
                    var idocInterpretedFilepath = (!string.IsNullOrEmpty(sItemPath)) ? sItemPath : fileName;
                    e.ActionInfo.ResultFileInfo = new AlfaActionInfo.ResultFileInformation(idocInterpretedFilepath, fileName);
                    e.ActionInfo.ItemImage = sItemPath;
                }
            }
            catch (Exception exc)
            {
                // Converts any failure into a message on the event so that the document
                // preparation never throws to its caller.
                e.EventMessage = new EventMessage(exc);
            }
        }
 
        
        /// <summary>
        /// Runs the stages in order: preprocessing, internal handling, response handling and
        /// finalizing, with a cancellation check between them. An exception already attached to the
        /// event is rethrown first. When an AlfaSolutionException comes from internal handling, a
        /// message dialog part is added to the incoming event's responses, and the preprocessed
        /// event is returned without response handling or a masthead update. Other exceptions
        /// propagate.
        /// </summary>
        public PresentationEvent HandleEvent(PresentationEvent e)
        {
            if (e.Exception != null)
            {
                throw e.Exception;
            }
            if (e.ClearPresentationState)
            {
                // The flag is reset after clearing so the state is not cleared again when the same
                // event passes through later.
                Clear();
                App.ClearSubViews();
                e.ClearPresentationState = false;
            }
            // Decided from the incoming event type, before preprocessing can change it.
            var updateMasthead = !_eventTypesToSkipMastheadUpdate.Contains(e.Type);

            ModelSource.CancelToken.ThrowIfCancellationRequested();

            PresentationEvent preprocessedEvent = PreprocessManagementEvent(e);

            ModelSource.CancelToken.ThrowIfCancellationRequested();

            PresentationEvent busRetState = null;

            try
            {
                busRetState = HandleEventInternal(preprocessedEvent);
            }
            catch (AlfaSolutionException alfaException)
            {
                MessageDialogFactory messageDialogFactory = BriritorServicesProvider.GetRequiredService<MessageDialogFactory>();
                EventMessage eventMessage = new EventMessage(alfaException);

                var alfaExceptionDialogParams = messageDialogFactory.Create(eventMessage.ToEnumerable(), PresentationEventType.ExceptionMessage_Show, null, false);

                e.ResponseParts.Add(alfaExceptionDialogParams);
                return preprocessedEvent;
            }

            ModelSource.CancelToken.ThrowIfCancellationRequested();

            PresentationEvent filteredResult = HandlePresentationResponse(busRetState);

            ModelSource.CancelToken.ThrowIfCancellationRequested();

            ModelSource.CancelToken.ThrowIfCancellationRequested();
            return FinalizeEventProcessing(filteredResult, false, updateMasthead);
        }

        /// <summary>
        /// Adds the masthead model only when asked and returns the same event object.
        /// </summary>
        private PresentationEvent FinalizeEventProcessing(PresentationEvent e, bool bClearPresentationState, bool bCreateMastheadModel)
        {
            if (bCreateMastheadModel)
                AddUpdateMastheadModel(e);

            return e;
        }
    }
}

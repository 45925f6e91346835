/*
 * Holds one presentation event: who sent it, what kind of event it is, the button and action info
 * behind it, messages for the client, an XML data document, a JSON payload and response parts.
 * Events can be chained: CreateNextEvent builds a follow-up event from this one through the copy
 * constructor and links the two both ways through PreviousEvent and NextEvent. CopyProps copies a
 * fixed set of fields by reference. Context, license state and payload are copied only by the copy
 * constructor, Set and CopyEventPayload, each covering a different subset. XML output is built
 * under a "data" root by AddXmlElement and read back by GetXmlDataElement.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using Newtonsoft.Json.Linq;

namespace PrideRen;

public partial class PresentationEvent
{
    /// <summary>
    /// Kept in step with senderId by the constructors and the Sender setter, but only when a
    /// non-null sender is assigned, so a null sender leaves the earlier id in place.
    /// </summary>
    private IPresentationObject sender;
    private PresentationEventType type;
    private ButtonOperation subType;
    private object argument;
    private EventMessage eventMessage;
    private EventMessageArray eventMessages;
    private AlfaHtmlOperation htmlOperation;
    private PresentationEventType baseType;
    private ButtonOperation baseSubType;
    private PresentationEventType nextType;
    private ButtonOperation nextSubType;
    private AlfaActionInfo actionInfo;
    private IPresentationPanel winControl;
    private object senderControl;
    /// <summary>
    /// Set together with nextEvent by CreateNextEvent, which links the new event back to this one.
    /// </summary>
    private PresentationEvent prevEvent;
    private PresentationEvent nextEvent;
    private bool bNeedRescan;
    private IPresentationObject curObject;
    private bool bStop;
    private Exception exception;
    private ExplorerState explorerState;
    private AlfaViewTestMode testMode;
    public AlfaView TestView;
    private AlfaViewScheme viewScheme;
    private AlfaLicenseValidationState licenseState;

    public const string DefaultNavigationButtonId = "Navigate";
    public const string SelectorToolsClipboardButtonName = "_alfaSelectorToolsClipboard";

    /// <summary>
    /// The field can be used by client to store any object associated with the current presentation
    /// </summary>
    public object Tag { get; set; }

    /// <summary>
    /// Gets client skin version. Null means unkown.
    /// Used to provide backward client skin compatibility
    /// </summary>
    public string ClientViewSkinVersion { get; set; }

    /// <summary>
    /// Gets a flag to NOT use presentation state history to find the next event for processing.
    /// 
    /// If True, skip the state retrieval and just use the current event.
    /// Useful when having the state from which the next event will be derived.
    /// 
    /// If False (and not event.Bookmark), use state to get the next event.
    /// </summary>
    public bool ClearPresentationState { get; set; }

    /// <summary>
    /// Gets client event payload.
    /// </summary>
    public JObject EventPayload { get; set; }

    /// <summary>
    /// Gets client device characteristics
    /// </summary>
    public ClientMediaModel ClientMedia { get; set; }

    /// <summary>
    /// Target browser for the next event
    /// </summary>
    public NavigationTargetOptions NavigationTarget { get; set; }

    /// <summary>
    /// Flags to force PendingEvent according to the flag.
    /// 
    /// If null, use the event PendingEvent property value.
    /// Sometimes is needed to have PendingEvent true to collect response and
    /// part of the response shouldn't be pending event.
    /// </summary>
    public bool? PendingNavigation { get; set; }

    /// <summary>
    /// Client license state
    /// </summary>
    public AlfaLicenseValidationState LicenseState
    {
        get => licenseState;
        set => licenseState = value;
    }

    /// <summary>
    /// Starts as an empty string rather than null, so callers can compare it without a null check.
    /// </summary>
    private string senderId = "";
    private string buttonId = "";
    /// <summary>
    /// An empty value here makes the Message getter fall back to the action info's message.
    /// </summary>
    private string message = "";
    /// <summary>
    /// Carried over by the single-argument copy constructor and by Set, but not by the constructor
    /// taking a new type, so events from CreateNextEvent start with an empty context.
    /// </summary>
    private string context = "";
    private string fileExt = "";
    private string result = "";
    private AlfaRefArray refs = new AlfaRefArray();
    private string baseSenderId = "";
    private EditorType editorType = EditorType.Instance;
    private SelectorType selectorType = SelectorType.Instance;
    private ShowViewerType showViewerType = ShowViewerType.Instance;
    private bool bRegularEvent = true;
    /// <summary>
    /// Each event gets its own empty document. CopyProps does not copy it, so a derived event
    /// starts with no XML data.
    /// </summary>
    private XmlDocument xmlDocument = new XmlDocument();
    /// <summary>
    /// Copied key by key by CopyEventPayload into this event's own collection rather than shared
    /// with the source.
    /// </summary>
    private NameValueCollection xmlAttributes = new NameValueCollection();
    private string bookmarkUrl = "";
    private string subSession = "";
    private string _urlQuery = "";
    private string jsResult = "";
    /// <summary>
    /// Exposed through a getter only, so callers add parts to this one list in place.
    /// </summary>
    private ResponseModelPartsArray _responseParts = new ResponseModelPartsArray();


    /// <summary>
    /// Gets the Browser specific ID to identify session
    /// </summary>
    public string BrowserSpecificID { get; set; } = string.Empty;

    public PresentationEvent() { }

    /// <summary>
    /// aBtn must be non-null, since its Id and Operation are read directly. The sender may be null,
    /// in which case senderId stays empty.
    /// </summary>
    public PresentationEvent(IPresentationObject aSender, AlfaButton aBtn)
    {
        this.sender = aSender;
        if (aSender != null) this.senderId = aSender.Id;
        this.type = PresentationEventType.Action;
        this.subType = aBtn.Operation;
        this.buttonId = aBtn.Id;
        this.actionInfo = new AlfaActionInfo(aBtn);
    }

    public PresentationEvent(IPresentationObject aSender, PresentationEventType aType)
    {
        this.sender = aSender;
        if (aSender != null) this.senderId = aSender.Id;
        this.type = aType;
    }
    public PresentationEvent(IPresentationObject aSender, PresentationEventType aType, ButtonOperation aSubType)
    {
        this.sender = aSender;
        if (aSender != null) this.senderId = aSender.Id;
        this.type = aType;
        this.subType = aSubType;
    }
    public PresentationEvent(IPresentationObject aSender, PresentationEventType aType, ButtonOperation aSubType, string aBtnId)
    {
        this.sender = aSender;
        if (aSender != null) this.senderId = aSender.Id;
        this.type = aType;
        this.subType = aSubType;
        this.buttonId = aBtnId;
    }

    /// <summary>
    /// Copy custom event data
    /// </summary>
    /// <param name="source">Source event</param>
    public void CopyEventPayload(PresentationEvent source)
    {
        // The payload is deep-cloned, so later edits to one event's JSON do not show in the other.
        // A missing payload becomes null here.
        var payload = source?.EventPayload;
        EventPayload = payload == null ? null : (JObject)payload.DeepClone();

        // Existing attributes are dropped first, so afterwards the collection matches the source's
        // keys. Reading a multi-valued key through the indexer yields its values joined by commas,
        // which is then stored as one value.
        xmlAttributes.Clear();
        for (int i = 0; i < source.xmlAttributes.Keys.Count; i++)
        {
            string key = source.xmlAttributes.Keys[i];
            xmlAttributes[key] = source.xmlAttributes[key];
        }
    }

    /// <summary>
    /// Copies context, the CopyProps field set with the same type, and the license state. The JSON
    /// payload and XML attributes are not copied; CopyEventPayload does that.
    /// </summary>
    public PresentationEvent(PresentationEvent anEvent)
    {
        this.context = anEvent.context;
        this.CopyProps(anEvent, anEvent.type);
        LicenseState = anEvent.LicenseState;
    }

    /// <summary>
    /// Like the copy constructor but with a new type. Context and license state are not copied.
    /// </summary>
    public PresentationEvent(PresentationEvent anEvent, PresentationEventType aType)
    {
        this.CopyProps(anEvent, aType);
    }

    /// <summary>
    /// Copy properties from the source event.
    /// </summary>
    /// <param name="anEvent">Source event</param>
    /// <param name="bCopyEventPayload">Copy event payload from the source event</param>
    public void Set(PresentationEvent anEvent, bool bCopyEventPayload)
    {
        // Overwrites this event's context and the CopyProps fields. The payload is replaced only
        // when bCopyEventPayload is true, otherwise the current one is kept.
        context = anEvent.context;
        CopyProps(anEvent, anEvent.type);

        if (bCopyEventPayload)
        {
            CopyEventPayload(anEvent);
        }
    }

    /// <summary>
    /// Shallow copy: sender, action info, argument, control, exception and PendingEvent are shared
    /// with the source, not cloned. Message, result, refs, XML data, event messages, base and next
    /// fields and the prev/next links are left untouched.
    /// </summary>
    private void CopyProps(PresentationEvent anEvent, PresentationEventType aType)
    {
        this.type = aType;
        this.buttonId = anEvent.buttonId;
        this.sender = anEvent.sender;
        // The check reads the sender just assigned above, so a null source sender keeps this
        // event's previous senderId.
        if (sender != null) this.senderId = anEvent.senderId;
        this.subType = anEvent.subType;
        this.actionInfo = anEvent.actionInfo;
        this.argument = anEvent.argument;
        this.winControl = anEvent.winControl;
        this.curObject = anEvent.curObject;
        this.Stop = anEvent.bStop;
        this.bRegularEvent = anEvent.bRegularEvent;
        this.exception = anEvent.exception;
        this.explorerState = anEvent.explorerState;
        this.PendingEvent = anEvent.PendingEvent;
        this.fileExt = anEvent.fileExt;
        this.NavigationTarget = anEvent.NavigationTarget;
        this.testMode = anEvent.testMode;
        this.viewScheme = anEvent.viewScheme;
        this.subSession = anEvent.subSession;
        this.jsResult = anEvent.jsResult;
    }

    /// <summary>
    /// Any existing NextEvent is replaced, not appended to, so only one follow-up is linked at a
    /// time. The new event gets the CopyProps fields but no context.
    /// </summary>
    public void CreateNextEvent(PresentationEventType aType, ButtonOperation aSubType)
    {
        PresentationEvent ev = new PresentationEvent(this, aType);
        ev.subType = aSubType;
        this.nextEvent = ev;
        ev.prevEvent = this;
        ev.PendingEvent = PendingEvent;
    }

    /// <summary>
    /// No subtype is passed, so the next event keeps this event's subtype through CopyProps.
    /// </summary>
    public void CreateNextEvent(PresentationEventType aType)
    {
        PresentationEvent ev = new PresentationEvent(this, aType);
        this.nextEvent = ev;
        ev.prevEvent = this;
        ev.PendingEvent = PendingEvent;
    }
    public AlfaViewScheme ViewScheme
    {
        get { return this.viewScheme; }
        set { this.viewScheme = value; }
    }
    public AlfaViewTestMode TestMode
    {
        get { return this.testMode; }
        set { this.testMode = value; }
    }

    public IPresentationObject CurrentObject
    {
        set { curObject = value; }
        get { return curObject; }
    }
    public object SenderControl
    {
        set { senderControl = value; }
        get { return senderControl; }
    }
    public bool IsRegularEvent
    {
        set { bRegularEvent = value; }
        get { return bRegularEvent; }
    }
    public Exception Exception
    {
        set { this.exception = value; }
        get { return exception; }
    }
    public bool NeedRescan
    {
        set { bNeedRescan = value; }
        get { return bNeedRescan; }
    }

    public string JSResult
    {
        set { jsResult = value; }
        get { return jsResult; }
    }

    public bool Stop
    {
        set { this.bStop = value; }
        get { return this.bStop; }
    }
    public EditorType EditorType
    {
        set { editorType = value; }
        get { return editorType; }
    }

    public SelectorType SelectorType
    {
        set { this.selectorType = value; }
        get { return selectorType; }
    }
    public ShowViewerType ShowViewerType
    {
        get { return this.showViewerType; }
        set { this.showViewerType = value; }
    }
    /// <summary>
    /// Assigning null does not clear SenderId.
    /// </summary>
    public IPresentationObject Sender
    {
        get { return sender; }
        set
        {
            this.sender = value;
            if (this.sender != null) this.senderId = sender.Id;
        }
    }
    public PresentationEventType Type
    {
        get { return type; }
        set { type = value; }
    }
    public ButtonOperation SubType
    {
        get { return subType; }
        set { subType = value; }
    }
    public string ButtonId
    {
        get { return buttonId; }
        set { buttonId = value; }
    }
    public EventMessage EventMessage
    {
        get { return eventMessage; }
        set { eventMessage = value; }
    }
    public EventMessageArray EventMessages
    {
        get { return eventMessages; }
        set { eventMessages = value; }
    }
    /// <summary>
    /// Returns the explicit message if one was set; otherwise the action info's message, or an
    /// empty string when there is no action info.
    /// </summary>
    public string Message
    {
        get
        {
            if (message != "") return message;
            if (actionInfo != null) return actionInfo.Message;
            return "";
        }
        set { message = value; }
    }
    /// <summary>
    /// Read-only: it comes from the action info's button and is empty when there is no action info
    /// or button.
    /// </summary>
    public string MessageCaption
    {
        get
        {
            if (actionInfo != null && actionInfo.Button != null) return actionInfo.Button.ConfirmMessageCaption_RT;
            return "";
        }
    }
    public PresentationEvent PreviousEvent
    {
        get { return prevEvent; }
        set { prevEvent = value; }
    }
    public PresentationEvent NextEvent
    {
        get { return nextEvent; }
        set { nextEvent = value; }
    }

    /// <summary>
    /// Method InvokeButton could have more than one event.
    /// If PendingEvent == true, some proccessing (like update screen)
    /// should wait until the last event in the chain. 
    /// </summary>
    public PresentationEvent PendingEvent { get; set; }

    public AlfaActionInfo ActionInfo
    {
        get { return actionInfo; }
        set { actionInfo = value; }
    }

    public IPresentationPanel WindowsControl
    {
        get { return winControl; }
        set { winControl = value; }
    }
    public string Result
    {
        set { result = value; }
        get { return result; }
    }
    public object Arg
    {
        get { return this.argument; }
        set { this.argument = value; }
    }
    public string FileExt
    {
        get { return fileExt; }
        set { fileExt = value; }
    }

    /// <summary>
    /// Gets or sets file extension used for client-side dynamic package binary download from the server
    /// </summary>
    public string ModuleFileExt { get; set; }

    public string BookmarkUrl
    {
        get { return bookmarkUrl; }
        set { bookmarkUrl = value; }
    }
    public string SubSession
    {
        get { return subSession; }
        set { subSession = value; }
    }
    public NameValueCollection XmlAttributes
    {
        get { return this.xmlAttributes; }
        set { this.xmlAttributes = value; }
    }

    public ExplorerState ExplorerState
    {
        get { return explorerState; }
        set { explorerState = value; }
    }
    /// <summary>
    /// True only for "ok" or "yes" in any letter case. For example, "OK" and "Yes" give true, while
    /// "cancel", an empty string or null give false.
    /// </summary>
    public bool IsResultPositive
    {
        get
        {
            return !string.IsNullOrEmpty(result) &&
                (result.Equals("ok", StringComparison.InvariantCultureIgnoreCase) || result.Equals("yes", StringComparison.InvariantCultureIgnoreCase));
        }
    }

    /// <summary>
    /// False when there is no sender; otherwise the sender's own IsSecondaryView flag.
    /// </summary>
    public bool IsSenderSecondaryView
    {
        get
        {
            bool bSender = false;
            if (sender != null)
            {
                if (sender.IsSecondaryView)
                {
                    bSender = true;
                }
            }
            return bSender;
        }
    }

    /// <summary>
    /// Gets custom event attribute value.
    /// </summary>
    /// <param name="attrName">Attribute name</param>
    /// <returns>Attribute value</returns>
    public string GetEventAttribute(string attrName)
    {
        // Returns an empty string both when there is no payload and when the attribute is absent
        // or null, so callers cannot tell these cases apart.
        return (string)EventPayload?[attrName] ?? string.Empty;
    }

    /// <summary>
    /// Sets explorerState from the old and new objects and updates parent visibility. The same
    /// reference, including both null, gives None. A null old object gives Open and shows parents.
    /// A null new object gives Close and hides them. When both are different non-null objects,
    /// explorerState keeps its previous value.
    /// </summary>
    public void SetExplorerState(object aPrevObj, object aNewObj)
    {
        if (aPrevObj == aNewObj)
        {
            this.explorerState = ExplorerState.None;
            return;
        }

        if (aPrevObj == null)
        {
            this.explorerState = ExplorerState.Open;
            if (aNewObj != null)
            {
                // The new object must implement IPresentationObject, or this cast throws.
                IPresentationObject newObj = (IPresentationObject)aNewObj;
                PresentationObjectArray parentArray = new PresentationObjectArray();
                newObj.GetParentObjects(parentArray);

                // Only parents that are applications, explorers or selector-based views are made
                // visible; other parent types are left as they are.
                for (int i = 0; i < parentArray.Count; i++)
                {
                    if (parentArray[i] is AlfaPresentationApplication)
                    {
                        ((AlfaPresentationApplication)parentArray[i]).Visible = true;
                    }
                    if (parentArray[i] is AlfaPresentationExplorer)
                    {
                        ((AlfaPresentationExplorer)parentArray[i]).Visible = true;
                    }
                    if (parentArray[i] is SelectorBasedObjectView)
                    {
                        ((SelectorBasedObjectView)parentArray[i]).Visible = true;
                    }
                }
            }
        }
        else if (aNewObj == null)
        {
            // The same three parent kinds are hidden here as were shown on open.
            this.explorerState = ExplorerState.Close;
            if (aPrevObj != null)
            {
                IPresentationObject oldObj = (IPresentationObject)aPrevObj;
                PresentationObjectArray parentArray = new PresentationObjectArray();
                oldObj.GetParentObjects(parentArray);

                for (int i = 0; i < parentArray.Count; i++)
                {
                    if (parentArray[i] is AlfaPresentationApplication)
                    {
                        ((AlfaPresentationApplication)parentArray[i]).Visible = false;
                    }
                    if (parentArray[i] is AlfaPresentationExplorer)
                    {
                        ((AlfaPresentationExplorer)parentArray[i]).Visible = false;
                    }
                    if (parentArray[i] is SelectorBasedObjectView)
                    {
                        ((SelectorBasedObjectView)parentArray[i]).Visible = false;
                    }
                }
            }
        }
    }

    public string Context
    {
        get { return context; }
        set { context = value; }
    }
    public string SenderId
    {
        set { senderId = value; }
        get { return senderId; }
    }
    /// <summary>
    /// Gets sender id which called async event
    /// </summary>
    public string BaseSenderId
    {
        set { baseSenderId = value; }
        get { return baseSenderId; }
    }
    public PresentationEventType BaseType
    {
        set { baseType = value; }
        get { return this.baseType; }
    }
    public ButtonOperation BaseSubType
    {
        set { baseSubType = value; }
        get { return this.baseSubType; }
    }
    public AlfaRefArray Refs
    {
        get { return this.refs; }
        set { this.refs = value; }
    }
    public PresentationEventType NextType
    {
        set { nextType = value; }
        get { return this.nextType; }
    }
    public ButtonOperation NextSubType
    {
        set { nextSubType = value; }
        get { return this.nextSubType; }
    }
    public AlfaHtmlOperation HtmlOperation
    {
        set { this.htmlOperation = value; }
        get { return this.htmlOperation; }
    }

    /// <summary>
    /// Gets file IDs.
    /// Business logic can populate this list with IDs of source
    /// files from which final AlfaSource will be compiled.
    /// </summary>
    public ICollection<string> FileIDs { get; set; }

    /// <summary>
    /// Yields the type and subtype names separated by a space. Enum.GetName returns null for an
    /// undefined value, and that part then comes out empty.
    /// </summary>
    public override string ToString()
    {
        return Enum.GetName(typeof(PresentationEventType), this.type) + " " + Enum.GetName(typeof(ButtonOperation), this.subType);
    }

    /// <summary>
    /// True only when the action's button is a drag-and-drop button with at least one menu item. A
    /// missing action info or button gives false.
    /// </summary>
    public bool IsDragDropMultiEvent()
    {
        if (actionInfo == null) return false;
        if (actionInfo.Button == null) return false;
        if (actionInfo.Button.Type != AlfaButtonType.DragDrop) return false;
        if (actionInfo.Button.MenuItems.Count == 0) return false;

        return true;
    }

    /// <summary>
    /// Reuses an existing action info instead of replacing it, so other data held there is kept.
    /// aBtn must be non-null, since its Id and Operation are read.
    /// </summary>
    public void SetButton(AlfaButton aBtn)
    {
        if (actionInfo == null)
        {
            actionInfo = new AlfaActionInfo(aBtn);
        }
        else
        {
            actionInfo.SetButton(aBtn);
        }

        buttonId = aBtn.Id;
        subType = aBtn.Operation;
    }

    /// <summary>
    /// Both sources are cleared, so the Message getter returns an empty string afterwards instead
    /// of falling back to the action info.
    /// </summary>
    public void ClearMessage()
    {
        message = "";
        if (actionInfo != null) actionInfo.Message = "";
    }

    public XmlDocument XmlDocument
    {
        get { return this.xmlDocument; }
        set { this.xmlDocument = value; }
    }

    /// <summary>
    /// No setter: the list created with the event is the one callers fill.
    /// </summary>
    public ResponseModelPartsArray ResponseParts
    {
        get { return _responseParts; }
    }

    public string UrlQuery
    {
        get { return _urlQuery; }
        set { _urlQuery = value; }
    }

    /// <summary>
    /// Finds the first element named "data" anywhere in the document, not only at the root. Returns
    /// null when the document is null or has no such element.
    /// </summary>
    public XmlElement GetXmlDataElement()
    {
        if (xmlDocument != null)
        {
            XmlNodeList list = xmlDocument.GetElementsByTagName("data");
            if (list.Count > 0) return list[0] as XmlElement;
        }

        return null;
    }

    /// <summary>
    /// The element belongs to this document but is not attached; the caller must append it.
    /// </summary>
    public XmlElement CreateXmlElement(string aTagName)
    {
        return xmlDocument.CreateElement(aTagName);
    }

    /// <summary>
    /// Removes all child nodes, including the root, so the next AddXmlElement call creates a fresh
    /// "data" root.
    /// </summary>
    public void ClearXmlDocument()
    {
        xmlDocument.RemoveAll();
    }

    /// <summary>
    /// Creates the "data" root on first use, then appends the new element to whatever element is
    /// the document root. A document loaded with another root name gets its children added there.
    /// </summary>
    public XmlElement AddXmlElement(string aTagName)
    {
        if (xmlDocument.DocumentElement == null)
            xmlDocument.AppendChild(xmlDocument.CreateElement("data"));
        XmlElement element = xmlDocument.CreateElement(aTagName);
        xmlDocument.DocumentElement.AppendChild(element);

        return element;
    }

    /// <summary>
    /// Case-sensitive checks, with "C" taking precedence over "S": "CS" gives NewTab and "S" gives
    /// NewWindow. A null, empty or non-matching key leaves NavigationTarget unchanged, and the
    /// current value is returned either way.
    /// </summary>
    public NavigationTargetOptions SetEventTab(string aKey)
    {
        if (!string.IsNullOrEmpty(aKey))
        {
            if (aKey.IndexOf("C") != -1)
            {
                NavigationTarget = NavigationTargetOptions.NewTab;
            }
            else if (aKey.IndexOf("S") != -1)
            {
                NavigationTarget = NavigationTargetOptions.NewWindow;
            }
        }
        return NavigationTarget;
    }
}

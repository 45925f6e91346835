/*
 * Converts navigation requests to and from the encrypted query strings that carry them. Parse
 * decrypts a query through the AlfaUrlManager service and tests it against event-type prefixes in
 * a fixed order. It then fills the instance's fields: the type, a target taken from before the
 * first '&', the raw argument, and named values that ParseParameters reads from the later
 * name=value pairs. The static builders work in the other direction: CreateViewNavigationLink
 * chooses the leading event-type pair from a view type, BuildCommonQueryArguments appends the
 * shared pairs, and MakeBriritorQueryString escapes and encrypts the result. The parameter names
 * and the '|' and '_del_' delimiters are used by both directions, so a change on one side has to
 * be made on the other as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml;
using QuanoLix;
using QuanoLix.Exceptions;
using AlfaCore;
using ObdaLix;
using PrideRen.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;

namespace PrideRen
{/// <summary>
/// Предоставляет набор операций с объектами и библиотекой html документов
/// </summary>
    public class AlfaHtmlOperation
    {
        /// <summary>Разделитель для параметров навигации по сессии</summary>
        public const string NavigationTargetDelimiter = "=";

        /// <summary>
        /// Set by Parse from the matched prefix or through the Type setter. GetNameForObjectView
        /// and GetViewType both switch on it, so it decides which prefix the view name gets.
        /// </summary>
        private PresentationEventType type;
        /// <summary>
        /// Only ParseParameters sets this, from the Application, Explorer or GraphicView names.
        /// Otherwise it keeps the enum's default value.
        /// </summary>
        private AlfaViewType subType;
        private IPresentationObject sender;
        /// <summary>
        /// Null until an _externalVars_ parameter is parsed or the property is assigned, so readers
        /// must allow for null.
        /// </summary>
        private AlfaHashTable externalValueHash;
        /// <summary>
        /// Turned on by the presence of the ro parameter alone. Nothing in Parse turns it back off.
        /// </summary>
        private bool bReadOnly;
        /// <summary>
        /// Filled from the tab parameter only when the value parses as an int. A value that does
        /// not parse leaves the earlier number in place.
        /// </summary>
        private int newTab;
        /// <summary>
        /// What Parse took as the object. Usually this is the text before the first '&amp;' of the
        /// argument, but for workflow step links it is the whole query, '?' included.
        /// </summary>
        private string target = "";
        private string argument = "";
        private string contextArgs = "";
        private string navBackArg = "";
        /// <summary>
        /// Filled from the View parameter after unescaping. GetNameForObjectView puts the type
        /// prefix in front of it.
        /// </summary>
        private string view = "";
        /// <summary>
        /// Holds the raw text of the prf parameter. It is parsed as an int only in
        /// CheckProfileAccess, so a non-numeric value shows up there and not during Parse.
        /// </summary>
        private string profileId = "";
        /// <summary>
        /// Only Parse fills this field, because the UserRef property has no setter.
        /// </summary>
        private string userRef = "";
        /// <summary>
        /// Defaults to true, so the navigation stack is cleared unless a ClearStack parameter
        /// parses as false.
        /// </summary>
        private bool bClearStack = true;
        private string senderId = "";
        private string buttonId = "";
        private string userName = "";
        private string userProfile = "";
        private string locale = "";
        private string globalsKey = "";
        private string ssg = "";
        /// <summary>
        /// These constants are the literal parameter names in the query. ParseParameters, the
        /// builders and _paramTypeToName all use them, so renaming one changes the format in both
        /// directions.
        /// </summary>
        private const string PARAMETER_VIEW = "View";
        private const string PARAMETER_BUTTONID = "ButtonId";
        private const string PARAMETER_SENDERID = "SenderID";
        private const string PARAMETER_ALLPICATION = "Application";
        private const string PARAMETER_EXPLORER = "Explorer";
        private const string PARAMETER_GRAPHICVIEW = "GraphicView";
        private const string PARAMETER_READONLY = "ro";
        private const string PARAMETER_SUBSESSIONGUID = "ssg";
        private const string PARAMETER_PROFILEID = "prf";
        private const string PARAMETER_USER_REFERENCE = "userref";
        private const string PARAMETER_TAB = "tab";
        private const string PARAMETER_CLEAR_STACK = "ClearStack";
        private const string PARAMETER_EXTERNAL_VARIABLES = "_externalVars_";
        private const string PARAMETER_USER_NAME = "UserName";
        private const string PARAMETER_USER_PROFILE = "UserProfile";
        private const string PARAMETER_LOCALE = "Locale";
        private const string PARAMETER_GLOBALS_KEY = "glb";
        /// <summary>
        /// Separates a name from its value inside one external variable. BuildCommonQueryArguments
        /// writes it through localVars.ToString, and ParseExternalVars splits on it again.
        /// </summary>
        private const string PairDelimiter = "_del_";
        /// <summary>
        /// Separates one external variable from the next. A name or value that contains '|' or
        /// '_del_' is cut at that point when the string is parsed back.
        /// </summary>
        private const string ExternalVarPartsDelimiter = "|";

        /// <summary>
        /// Maps each AlfaUrlQueryParameters member to its name in the query. Each of the 18 enum
        /// members has an entry, so the lookups in ReplaceUrlQueryParameters throw
        /// KeyNotFoundException only for values cast from outside the enum. The ContextArgs entry
        /// is a literal that must stay equal to the one used in ParseParameters and
        /// BuildCommonQueryArguments.
        /// </summary>
        static readonly Dictionary<AlfaUrlQueryParameters, string> _paramTypeToName = new Dictionary<AlfaUrlQueryParameters, string>()
        {
            { AlfaUrlQueryParameters.View, PARAMETER_VIEW },
            { AlfaUrlQueryParameters.ButtonID, PARAMETER_BUTTONID },
            { AlfaUrlQueryParameters.ContextArgs, "ContextArgs" },
            { AlfaUrlQueryParameters.SenderID, PARAMETER_SENDERID },
            { AlfaUrlQueryParameters.Application, PARAMETER_ALLPICATION },
            { AlfaUrlQueryParameters.Explorer, PARAMETER_EXPLORER },
            { AlfaUrlQueryParameters.GraphicView, PARAMETER_GRAPHICVIEW },
            { AlfaUrlQueryParameters.ReadOnly, PARAMETER_READONLY },
            { AlfaUrlQueryParameters.SubsessionGuid, PARAMETER_SUBSESSIONGUID },
            { AlfaUrlQueryParameters.ProfileID, PARAMETER_PROFILEID },
            { AlfaUrlQueryParameters.UserReference, PARAMETER_USER_REFERENCE },

            { AlfaUrlQueryParameters.NewTab, PARAMETER_TAB },
            { AlfaUrlQueryParameters.ClearStack, PARAMETER_CLEAR_STACK },
            { AlfaUrlQueryParameters.ExternalVariables, PARAMETER_EXTERNAL_VARIABLES },

            { AlfaUrlQueryParameters.UserName, PARAMETER_USER_NAME },
            { AlfaUrlQueryParameters.UserProfile, PARAMETER_USER_PROFILE },
            { AlfaUrlQueryParameters.Locale, PARAMETER_LOCALE },
            { AlfaUrlQueryParameters.GlobalsKey, PARAMETER_GLOBALS_KEY },
        };

        /// <summary>Конструктор</summary>
        public AlfaHtmlOperation()
        {
        }

        /// <summary>Объект, породивший событие</summary>
        public IPresentationObject Sender
        {
            get
            {
                return sender;
            }

            set
            {
                sender = value;
                // Setting Sender also rewrites senderId, to the sender's Id or to an empty string
                // for null, so both fields describe the same object right after this setter runs.
                if (sender is not null)
                {
                    senderId = sender.Id;
                }
                else
                {
                    senderId = string.Empty;
                }
            }
        }

        /// <summary>Идентификатор объекта, породившего событие</summary>
        public string SenderID
        {
            get
            {
                return senderId;
            }

            // Changes only the id. Sender keeps whatever object it held, so after this call the
            // two can name different objects.
            set
            {
                senderId = value;
            }
        }

        /// <summary>Идентификатор кнопки, при нажатии на которую произошла операция</summary>
        public string ButtonID
        {
            get
            {
                return buttonId;
            }

            set
            {
                buttonId = value;
            }
        }

        /// <summary>Тип операции</summary>
        public PresentationEventType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        /// <summary>Дополнительные параметры навигации</summary>
        public AlfaHashTable ExternalValueHash
        {
            get
            {
                return externalValueHash;
            }

            set
            {
                externalValueHash = value;
            }
        }

        /// <summary>Необходимо ли очищать стэк навигации по сессии</summary>
        public bool ClearStack
        {
            get
            {
                return bClearStack;
            }

            set
            {
                bClearStack = value;
            }
        }

        /// <summary>Имя объекта или индекс библиотечного документа (в документе из библиотеки)</summary>
        public string  Target
        {
            get
            {
                return target;
            }

            set
            {
                target = value;
            }
        }

        /// <summary>Тип объекта</summary>
        public AlfaViewType SubType
        {
            get
            {
                return subType;
            }

            set
            {
                subType = value;
            }
        }

        /// <summary>Представление объекта</summary>
        public string  View
        {
            get
            {
                return view;
            }

            set
            {
                view = value;
            }
        }

        /// <summary>
        /// Holds the text after the matched prefix. Later steps may narrow it to a single value:
        /// ParseParameters does this for Application, Explorer and GraphicView, and the Silverlight
        /// branch does it for some commands. How to read it therefore depends on Type and SubType.
        /// </summary>
        public string  Argument
        {
            get
            {
                return argument;
            }

            set
            {
                argument = value;
            }
        }

        /// <summary>Контекстные аргументы</summary>
        public string ContextArgs
        {
            get
            {
                return contextArgs;
            }

            set
            {
                contextArgs = value;
            }
        }

        /// <summary>Аргументы навигации по истории</summary>
        public string NavigationBackArg
        {
            get
            {
                return navBackArg;
            }

            set
            {
                navBackArg = value;
            }
        }

        /// <summary>Открывать в новой вкладке</summary>
        public int NewTab
        {
            get
            {
                return newTab;
            }

            set
            {
                newTab = value;
            }
        }

        public string ProfileId
        {
            get
            {
                return profileId;
            }
            set
            {
                profileId = value;
            }
        }
        /// <summary>
        /// Read-only from outside. Its value comes from the userref parameter during Parse and has
        /// already been unescaped.
        /// </summary>
        public string UserRef
        {
            get
            {
                return userRef;
            }
        }

        /// <summary>Открыть объект только для чтения</summary>
        public bool ReadOnly
        {
            get
            {
                return bReadOnly;
            }

            set
            {
                bReadOnly = value;
            }
        }

        /// <summary>
        /// м.б. пустая строка
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        /// <summary>
        /// м.б. пустая строка
        /// </summary>
        public string UserProfile
        {
            get
            {
                return userProfile;
            }
            set
            {
                userProfile = value;
            }
        }

        /// <summary>
        /// м.б. пустая строка
        /// </summary>
        public string Locale
        {
            get
            {
                return locale;
            }
            set
            {
                locale = value;
            }
        }

        /// <summary>
        /// м.б. пустая строка
        /// </summary>
        public string GlobalsKey
        {
            get
            {
                return globalsKey;
            }
            set
            {
                globalsKey = value;
            }
        }

        /// <summary>Идентификатор информбазы для отображения ссылок на объекты из сторонних баз данных</summary>
        public string SubSessionGuid
        {
            get
            {
                return ssg;
            }
            set
            {
                ssg = value;
            }
        }

        public AlfaReference OfflineResultReference
        {
            get;
            private set;
        }

        /// <summary>
        /// добавить спец. символ в зависимости от типа операции, переданный в ссылке
        /// </summary>
        public static string GetNavigationParamPrefix(PresentationEventType aType)
        {
            // Both switch arms append the same '=' delimiter, so every type yields '?' followed by
            // its name and '='; Navigate_Home gives "?Navigate_Home=". Because the '=' is part of
            // the prefix, a type name that only begins with another, such as Navigate and
            // Navigate_Rescan, cannot match the wrong branch in Parse.
            return "?" + aType.ToString() + (aType switch
            {
                PresentationEventType.Action or PresentationEventType.Navigate_OpenBookmark or PresentationEventType.Navigate_BusinessFunction or PresentationEventType.Navigate_DesignInfo => NavigationTargetDelimiter,
                _ => NavigationTargetDelimiter,
            });
        }

        /// <summary>
        /// Turns the parsed view name into the prefixed name of the view to open, based on the
        /// event type. Report links whose view already parses as an Excel report or report
        /// are returned as they are, so the prefix is not added twice.
        /// </summary>
        public string GetNameForObjectView()
        {
            // Each navigation type is mapped to one view type, and AlfaView.GetPrefixForViewName
            // supplies the text placed before view. An object view named Card therefore becomes
            // the object-card prefix followed by Card.
            switch (type)
            {
                case PresentationEventType.Navigate_OpenGraphicView:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.GraphicView) + view;
                case PresentationEventType.Navigate_OpenWorkSpace:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.WorkSpace) + view;
                case PresentationEventType.Navigate_OpenObjectView:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.ObjectCard) + view;
                case PresentationEventType.Navigate_OpenReportView:
                    // ParseViewLink splits a typed view link into its view type and its name. Only
                    // the type is compared here, to decide whether the view already carries a
                    // report prefix.
                    var info = AlfaObjectDef.ParseViewLink(view);
                    if (info.Item1 == AlfaViewType.ExcelReport)
                    {
                        return view;
                    }
                    else if (info.Item1 == AlfaViewType.Report)
                    {
                        return view;
                    }
                    else
                    {
                        return AlfaView.GetPrefixForViewName(AlfaViewType.Report) + view;
                    }

                case PresentationEventType.Navigate_OpenDataWorkbench:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.DataWorkbench) + view;

                case PresentationEventType.Navigate_OpenGuidedDataView:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.GuidedDataView) + view;

                case PresentationEventType.Navigate_ExpandDesigner:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.ExpandDesigner) + view;

                case PresentationEventType.Navigate_BusinessFunction:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.BusinessFunction) + view;

                // This case uses Target instead of view, and a literal "Report:" instead of
                // GetPrefixForViewName, so the result depends on what Target holds for this event.
                case PresentationEventType.Design_CustomizeReport:
                    return "Report:" + Target;

                case PresentationEventType.Navigate_Explorer:
                    return AlfaView.GetPrefixForViewName(AlfaViewType.Explorer) + view;

                // Types without a view-type mapping, such as Navigate_OpenBookmark or
                // Navigate_GuidePage, get the view name unchanged.
                default:
                    return view;
            }
        }

        /// <summary>
        /// Lists the view types whose links carry an object reference. CreateViewNavigationLink
        /// writes the event type name with the reference as its value, followed by a separate View
        /// pair. UIButton shares the object-view event, while QuestionButton and Help share the
        /// graphic-view event.
        /// </summary>
        static readonly Dictionary<AlfaViewType, string> _navPrefixForViewsWithRef = new()
        {
            { AlfaViewType.ObjectCard, PresentationEventType.Navigate_OpenObjectView.ToString() },
            { AlfaViewType.WorkSpace, PresentationEventType.Navigate_OpenWorkSpace.ToString() },
            { AlfaViewType.GraphicView, PresentationEventType.Navigate_OpenGraphicView.ToString() },
            { AlfaViewType.Report, PresentationEventType.Navigate_OpenReportView.ToString() },
            { AlfaViewType.DataWorkbench, PresentationEventType.Navigate_OpenDataWorkbench.ToString() },
            { AlfaViewType.UIButton, PresentationEventType.Navigate_OpenObjectView.ToString() },
            { AlfaViewType.QuestionButton, PresentationEventType.Navigate_OpenGraphicView.ToString() },
            { AlfaViewType.Help, PresentationEventType.Navigate_OpenGraphicView.ToString() },
            { AlfaViewType.ExpandDesigner, PresentationEventType.Navigate_ExpandDesigner.ToString() },
            { AlfaViewType.GuidedDataView, PresentationEventType.Navigate_OpenGuidedDataView.ToString() },
        };

        /// <summary>
        /// Lists the view types whose links carry no reference. The view name itself becomes the
        /// value of the leading event-type pair, and no View pair is written.
        /// </summary>
        static readonly Dictionary<AlfaViewType, string> _navPrefixForViewsWithoutRef = new()
        {
            { AlfaViewType.BusinessFunction, PresentationEventType.Navigate_BusinessFunction.ToString() },
            { AlfaViewType.Bookmark, PresentationEventType.Navigate_OpenBookmark.ToString() },
            { AlfaViewType.Explorer, PresentationEventType.Navigate_Explorer.ToString() },
        };

        /// <summary>Тип разбираемого представления</summary>
        public AlfaViewType GetViewType()
        {
            // Event types with no view map to None. Report views always map to Report,
            // even when the view name is an Excel report.
            AlfaViewType result = AlfaViewType.None;
            // Only seven event types get a view type here. Navigate_Explorer,
            // Navigate_BusinessFunction and Design_CustomizeReport return None, although
            // GetNameForObjectView builds a prefixed name for them.
            switch (type)
            {
                case PresentationEventType.Navigate_OpenGraphicView:
                    result = AlfaViewType.GraphicView;
                    break;
                case PresentationEventType.Navigate_OpenWorkSpace:
                    result = AlfaViewType.WorkSpace;
                    break;
                case PresentationEventType.Navigate_OpenObjectView:
                    result = AlfaViewType.ObjectCard;
                    break;
                case PresentationEventType.Navigate_OpenReportView:
                    result = AlfaViewType.Report;
                    break;
                case PresentationEventType.Navigate_OpenDataWorkbench:
                    result = AlfaViewType.DataWorkbench;
                    break;
                case PresentationEventType.Navigate_ExpandDesigner:
                    result = AlfaViewType.ExpandDesigner;
                    break;
                case PresentationEventType.Navigate_OpenGuidedDataView:
                    result = AlfaViewType.GuidedDataView;
                    break;
            }
            return result;
        }

        public void Parse(Uri anUri, AlfaModelSource ms)
        {
            // Uri.Query keeps its leading '?'. The whole query is URL-decoded here, before the
            // string overload decrypts and parses it.
            var execQuery = HttpUtility.UrlDecode(anUri.Query);
            Parse(execQuery, ms);
        }

        public static void GetWorkflowEvent(PresentationEvent ev)
        {
            // ev.Result must split on '=' into exactly two pieces, an action name and a reference.
            // Any other count returns at once and leaves ev untouched.
            AlfaStrArray parts = new AlfaStrArray(ev.Result, NavigationTargetDelimiter);
            if (parts.Count != 2)
            {
                return;
            }

            // The button acts on the base instance without a transaction. The switch below only
            // sets the operation and, for steps that need input, the editor view to open.
            AlfaButton button = new AlfaButton();
            button.ApplyTo = AlfaButton.ApplyMode.BaseInstance;
            button.Transaction = false;
            switch (parts[0])
            {
                case PresentationEvent.WF_STEP_PERFORM:
                    button.Operation = ButtonOperation.WorkflowStepPerform;
                    button.View = "WF_ConfirmStepEditor";
                    break;
                case PresentationEvent.WF_STEP_CONFIRM:
                    button.Operation = ButtonOperation.WorkflowStepConfirm;
                    button.ApplyTo = AlfaButton.ApplyMode.BaseInstance;
                    button.View = "WF_ConfirmStepEditor";
                    break;
                // Completing a step sets no View, so no editor is named for this operation.
                case PresentationEvent.WF_STEP_COMPLETE:
                    button.Operation = ButtonOperation.WorkflowStepComplete;
                    break;
                case PresentationEvent.WF_STEP_DELEGATE:
                    button.Operation = ButtonOperation.WorkflowStepDelegate;
                    button.View = "WF_DelegateStepEditor";
                    break;
                case PresentationEvent.WF_STEP_REFUSE:
                    button.Operation = ButtonOperation.WorkflowStepRefuse;
                    button.View = "WF_RefuseStepEditor";
                    break;
                // An unknown action name still produces an Action event, carrying a button whose
                // operation was never set.
                default:
                    break;

            }
            // The event is rewritten in place: it becomes an Action holding the button and a
            // reference built from the second piece of the result.
            ev.Type = PresentationEventType.Action;
            ev.SetButton(button);
            ev.ActionInfo.Reference = new AlfaReference(parts[1]);
        }
        /// <summary>
        /// Разбирает строку запроса url
        /// </summary>
        public void Parse(string query, AlfaModelSource ms)
        {
            // Any exception is caught and logged at debug level, leaving the fields as far as they
            // had been filled. This includes failures from the URL manager lookup, decryption or
            // enum parsing.
            try
            {
                // Decryption comes first because the builders encrypt the whole query. The
                // prefixes below are then tested in order against the plain text.
                query = ms.ServiceProvider.GetRequiredService<AlfaUrlManager>().DecryptUrlDataString(query);
                string prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_GuidePage);
                // For a guide page, everything after the prefix becomes the target, and no named
                // parameters are read.
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_GuidePage;
                    target = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenObjectView);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenObjectView;
                    argument = query[prefix.Length..];
                    // The argument is split on '&'. The first piece is the target, here the object
                    // reference, and each later piece is a name=value pair. With
                    // "?Navigate_OpenObjectView=R&View=Card&ro=1" the target is R, view becomes
                    // Card and bReadOnly is set, while argument still holds "R&View=Card&ro=1".
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        // A piece that does not split on '=' into exactly two parts is skipped, so
                        // its setting is lost without any error.
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenGraphicView);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenGraphicView;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenReportView);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenReportView;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenDataWorkbench);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenDataWorkbench;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenGuidedDataView);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenGuidedDataView;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_ExpandDesigner);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_ExpandDesigner;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_Explorer);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_Explorer;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        // The explorer, business-function and bookmark branches match the view
                        // types whose links carry a view name instead of a reference. These three
                        // unescape their target, while the reference-carrying branches keep the
                        // first piece as it arrived.
                        target = Uri.UnescapeDataString(parts[0]);
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_BusinessFunction);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_BusinessFunction;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = Uri.UnescapeDataString(parts[0]);
                    }

                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_BookmarkDesktop);
                if (query.StartsWith(prefix))
                {
                    // Only the type is recorded; the rest of the query is not read.
                    type = PresentationEventType.Navigate_BookmarkDesktop;

                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_DesignInfo);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_DesignInfo;

                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate);
                // This branch does not return. The query therefore passes the remaining prefix
                // checks and reaches the generic fallback at the end, which parses "Navigate" as
                // the type again and also fills target and the named parameters.
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate;
                    argument = query[prefix.Length..];
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_Rescan);
                // Like the Navigate branch, this one falls through to the generic fallback, which
                // sets the same type and argument and adds target and named parameters.
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_Rescan;
                    argument = query[prefix.Length..];
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenBookmark);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenBookmark;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = Uri.UnescapeDataString(parts[0]);
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_SubmitForm);
                if (query.StartsWith(prefix))
                {
                    // This branch and the next five keep the whole remainder as argument and set
                    // neither target nor named parameters.
                    type = PresentationEventType.Navigate_SubmitForm;
                    argument = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_Home);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_Home;

                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_Breadcrumb);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_Breadcrumb;
                    argument = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_Help);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_Help;
                    argument = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_OpenDocument);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_OpenDocument;
                    argument = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_InlineOperation);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_InlineOperation;
                    argument = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_FromBusinessGraphic);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_FromBusinessGraphic;
                    argument = query[prefix.Length..];
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.Navigate_FromSilverlight);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Navigate_FromSilverlight;
                    argument = query[prefix.Length..];
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    // The split needs at least two pieces. The first becomes the target, and for
                    // RefreshPanel or ZoomFactor the argument narrows to the second piece. Other
                    // commands keep the full remainder as argument, and a single piece leaves
                    // target unchanged.
                    if (parts.Count > 1)
                    {
                        target = parts[0];
                        switch (target)
                        {
                            case "RefreshPanel":
                                argument = parts[1];
                                break;
                            case "ZoomFactor":
                                argument = parts[1];
                                break;
                            default:
                                break;
                        }
                    }
                    return;
                }

                prefix = GetNavigationParamPrefix(PresentationEventType.ObjectView_OpenItem);
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.ObjectView_OpenItem;
                    argument = query[prefix.Length..];
                    // The item-opening branch has the same shape as the object-view branch, with
                    // the target kept as it arrived.
                    AlfaStrArray parts = new AlfaStrArray(argument, '&');
                    if (parts.Count >= 1)
                    {
                        target = parts[0];
                    }
                    for (int i = 1; i < parts.Count; i++)
                    {
                        AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                        if (subParts.Count == 2)
                        {
                            ParseParameters(subParts);
                        }
                    }
                    return;
                }

                // навигация назад
                // Navigate_Back=;
                prefix = "?Navigate_Back=";
                if (query.StartsWith(prefix))
                {
                    // A back navigation is recorded as Navigate_BookmarkDesktop, with the text
                    // after the prefix as its argument.
                    type = PresentationEventType.Navigate_BookmarkDesktop;
                    argument = query[prefix.Length..];
                    return;
                }

                // Each of the five workflow step prefixes records an Action whose target is the
                // entire query, leading '?' included. None of them read named parameters.
                prefix = "?WF_StepPerform=";
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Action;
                    target = query;
                    return;
                }

                prefix = "?WF_StepConfirm=";
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Action;
                    target = query;
                    return;
                }

                prefix = "?WF_StepComplete=";
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Action;
                    target = query;
                    return;
                }

                prefix = "?WF_StepDelegate=";
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Action;
                    target = query;
                    return;
                }

                prefix = "?WF_StepRefuse=";
                if (query.StartsWith(prefix))
                {
                    type = PresentationEventType.Action;
                    target = query;
                    return;
                }
                // Any other query is read as "?Name=..." where Name must be a
                // PresentationEventType member. Enum.TryParse is case-sensitive here and also
                // accepts a numeric value. A name it cannot parse leaves every field unchanged.
                string objectName = query.TrimStart('?');
                int equalsPos = objectName.IndexOf('=');
                // An equalsPos of zero means an empty name, and -1 means there is no '=' at all;
                // both skip the fallback.
                if (equalsPos > 0)
                {
                    objectName = objectName.Substring(0, equalsPos);

                    PresentationEventType parsedType;
                    if (Enum.TryParse(objectName, out parsedType))
                    {
                        type = parsedType;
                        // equalsPos was measured after trimming the leading '?', so +2 skips both
                        // that '?' and the '='. With "?Navigate_ExternalUrl=abc", equalsPos is 20 and the
                        // argument starts at index 22, "abc". More than one leading '?' would
                        // shift this.
                        argument = query.Substring(equalsPos + 2); // 1 symbol for '?' and 1 symbol for '='

                        AlfaStrArray parts = new AlfaStrArray(argument, '&');
                        if (parts.Count >= 1)
                        {
                            // The target is decoded twice: first by UrlDecode, which also turns
                            // '+' into a space, then by UnescapeDataString. The text "%2541" ends
                            // up as "A".
                            target = Uri.UnescapeDataString(HttpUtility.UrlDecode(parts[0]));
                        }
                        for (int i = 1; i < parts.Count; i++)
                        {
                            AlfaStrArray subParts = new AlfaStrArray(parts[i], '=');
                            if (subParts.Count == 2)
                            {
                                ParseParameters(subParts);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e);
            }
        }

        void ParseParameters(AlfaStrArray tmp1)
        {
            // Names match exactly, case included. Names not listed are ignored, and a repeated
            // name overwrites the value stored before it.
            switch (tmp1[0])
            {
                case PARAMETER_VIEW:
                    view = Uri.UnescapeDataString(tmp1[1]);
                    break;
                // ButtonId, SenderID, ssg, prf and glb are stored as they arrive. View,
                // ContextArgs, the user fields and the sub-type arguments are unescaped first.
                case PARAMETER_BUTTONID:
                    buttonId = tmp1[1];
                    break;
                case "ContextArgs":
                    contextArgs = Uri.UnescapeDataString(tmp1[1]);
                    break;
                case PARAMETER_SENDERID:
                    senderId = tmp1[1];
                    break;
                // Application, Explorer and GraphicView set the sub-type and replace argument,
                // which until then held the whole text after the prefix. If several of them
                // appear, the last one wins.
                case PARAMETER_ALLPICATION:
                    subType = AlfaViewType.Application;
                    argument = tmp1[1];
                    break;
                case PARAMETER_EXPLORER:
                    subType = AlfaViewType.Explorer;
                    argument = Uri.UnescapeDataString(tmp1[1]);
                    break;
                case PARAMETER_GRAPHICVIEW:
                    subType = AlfaViewType.GraphicView;
                    argument = Uri.UnescapeDataString(tmp1[1]);
                    break;
                // Presence alone turns read-only on, so "ro=0" sets it too. This matches the
                // builders, which write ro=1 only for read-only links and otherwise leave the name
                // out.
                case PARAMETER_READONLY:
                    bReadOnly = true;
                    break;
                case PARAMETER_SUBSESSIONGUID:
                    ssg = tmp1[1];
                    break;
                case PARAMETER_PROFILEID:
                    profileId = tmp1[1];
                    break;
                case PARAMETER_USER_REFERENCE:
                    userRef = Uri.UnescapeDataString(tmp1[1]);
                    break;
                case PARAMETER_TAB:
                    if (int.TryParse(tmp1[1], out int nt))
                        newTab = nt;
                    break;
                // bool.TryParse accepts only true or false, in any letter case. A value such as
                // "ClearStack=0" therefore leaves the default of true.
                case PARAMETER_CLEAR_STACK:
                    if (bool.TryParse(tmp1[1], out bool cs))
                        bClearStack = cs;
                    break;
                case PARAMETER_EXTERNAL_VARIABLES:
                    string extValues = tmp1[1];
                    // The value is unescaped once more before ParseExternalVars splits it, and the
                    // new table replaces any table parsed earlier.
                    extValues = Uri.UnescapeDataString(extValues);
                    externalValueHash = ParseExternalVars(extValues);
                    break;
                case PARAMETER_USER_NAME:
                    userName = Uri.UnescapeDataString(tmp1[1]);
                    break;
                case PARAMETER_USER_PROFILE:
                    userProfile = Uri.UnescapeDataString(tmp1[1]);
                    break;
                case PARAMETER_LOCALE:
                    locale = Uri.UnescapeDataString(tmp1[1]);
                    break;
                case PARAMETER_GLOBALS_KEY:
                    globalsKey = tmp1[1];
                    break;
            }
        }

        /// <summary>
        /// Разбирает строку записи
        /// </summary>
        public static AlfaHashTable ParseExternalVars(string aStr)
        {
            AlfaHashTable result = new AlfaHashTable();

            // Entries are split on '|', and each entry is split on '_del_' into a name and a
            // value. "a_del_1|b_del_2" gives a=1 and b=2.
            AlfaStrArray pairs = new AlfaStrArray(aStr, ExternalVarPartsDelimiter);
            result = new AlfaHashTable();
            foreach (var pair in pairs)
            {
                AlfaStrArray parts = new AlfaStrArray(pair, PairDelimiter);
                // An entry that does not split into exactly two pieces is kept only when '_del_'
                // appears after at least one character. In that case its first piece becomes the
                // name, with an empty value. Entries without the delimiter, or starting with it,
                // are dropped.
                if (parts.Count == 2)
                {
                    // A name that appears again overwrites the value stored for it earlier.
                    result[parts[0]] = new AlfaStrValue(parts[1]);
                }
                else if (pair.IndexOf(PairDelimiter) > 0)
                {
                    result[parts[0]] = new AlfaStrValue(string.Empty);
                }
            }
            return result;
        }

        /// <summary>
        /// Строит ссылку
        /// </summary>
        public static string CreateViewNavigationLink(AlfaModelSource ms, AlfaActionInfo anInfo, string aGlobals, bool bAddProfile = true, AlfaReference aBookmarkRef = null)
        {
            string result = "";
            // Any exception is swallowed and yields an empty string, so callers must check for "".
            // This includes the InvalidOperationException the other overload throws for a view
            // type it cannot link.
            try
            {

                // The action's view string holds both the view type and the name. The read-only
                // flag comes from ViewMode, and the action's Parameters become the ContextArgs
                // pair.
                var info = AlfaObjectDef.ParseViewLink(anInfo.View);
                var viewType = info.Item1;
                var viewName = info.Item2;
                result = CreateViewNavigationLink(ms, viewType, viewName, anInfo.Reference, anInfo.Parameters, anInfo.LocalVars,
                                   anInfo.ViewMode == AppViewMode.ReadOnly, aGlobals, null, bAddProfile, aBookmarkRef);
            }
            catch
            {
                /* Ignore */
            }

            return result;
        }
        /// <summary>
        /// The address of a mail link, path-encoded so that its @ and parameters stay; spaces, which
        /// UrlPathEncode leaves in the query, become %20 too.
        /// </summary>
        public static string EncodeMailAddress(string anAddress)
        {
            return HttpUtility.UrlPathEncode(anAddress).Replace(" ", "%20");
        }

        /// <summary>
        /// Просто кусок нужной ссылки
        /// </summary>

        public static string ReplaceUrlQueryParameters(AlfaUrlManager urlManager, string sourceQuery, params KeyValuePair<AlfaUrlQueryParameters, object>[] replacements)
        {
            ArgumentNullException.ThrowIfNull(urlManager);
            ArgumentNullException.ThrowIfNull(sourceQuery);

            // With no replacements nothing is decrypted, so the input is returned in the form it
            // came in. Every other path re-encrypts its result.
            if (replacements.Length == 0)
            {
                return sourceQuery;
            }

            sourceQuery = urlManager.DecryptUrlDataString(sourceQuery);

            // The string is split at the first '&' only. The leading piece is the navigation pair,
            // such as "?Navigate_OpenObjectView=R", and is copied back untouched, while the rest
            // is parsed as ordinary query parameters. ParseNullableQuery gives null for an empty
            // string, which is why the empty dictionary is supplied.
            var localUrlPart = sourceQuery.Split('&', 2);
            var browserUrlPart = localUrlPart[0];
            var existingQueryParams = QueryHelpers.ParseNullableQuery(localUrlPart.Length == 1 ? string.Empty : localUrlPart[1])
                ?? new Dictionary<string, StringValues>();

            // Every existing parameter named by a replacement is removed first, even when the
            // replacement writes nothing, so passing ReadOnly=false deletes ro. With
            // "?X=R&View=Card&ro=1" and ReadOnly=false the result before encryption is
            // "?X=R&View=Card".
            var repl = replacements.Select(kvp => kvp.Key).Distinct().Select(kvp => _paramTypeToName[kvp]).ToHashSet();
            // ToDictionary throws ArgumentException if two replacements produce the same name.
            // Existing names cannot clash, because ParseNullableQuery merges duplicates into one
            // StringValues.
            var replacementsAsquery = existingQueryParams
                .Where(kvp => !repl.Contains(kvp.Key))
                .Concat(ReplacementsAsQuery(replacements))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // QueryString.Create escapes names and values and begins with '?'. That '?' is cut off
            // so the pairs can follow the kept first piece after a '&'.
            var resQueryString = QueryString.Create(replacementsAsquery).ToUriComponent();

            // спиливаем ? в начале
            resQueryString = resQueryString.Length > 0 ? resQueryString[1..] : resQueryString;
            // When nothing is left to add, only the first piece is kept, with no trailing '&'.
            var res = resQueryString.Length > 0 ? browserUrlPart + "&" + resQueryString : browserUrlPart;

            res = urlManager.EncryptUrlDataString(res);
            return res;

            // The expected value type depends on the parameter: ReadOnly needs a bool, NewTab an
            // int, and every other name a string or null. A boxed value of another type makes the
            // cast throw InvalidCastException, and a null ReadOnly or NewTab value throws
            // NullReferenceException.
            static IEnumerable<KeyValuePair<string, StringValues>> ReplacementsAsQuery(KeyValuePair<AlfaUrlQueryParameters, object>[] items)
            {
                foreach (var kvp in items)
                {
                    var name = _paramTypeToName[kvp.Key];
                    switch (kvp.Key)
                    {
                        case AlfaUrlQueryParameters.ReadOnly:
                            if ((bool)kvp.Value)
                            {
                                yield return new KeyValuePair<string, StringValues>(name, "1");
                            }
                            break;
                        case AlfaUrlQueryParameters.NewTab:
                            // XmlConvert writes the number without culture formatting, so the
                            // digits do not depend on the server's locale.
                            var value = XmlConvert.ToString((int)kvp.Value);
                            yield return new KeyValuePair<string, StringValues>(name, value);
                            break;
                        default:
                            yield return new KeyValuePair<string, StringValues>(name, (string)kvp.Value);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds "?&lt;event type&gt;=&lt;reference or empty&gt;&amp;View=&lt;name&gt;".
        /// BuildCommonQueryArguments then adds the profile id, because bAddProfile keeps its
        /// default of true, and the user reference when it is not empty.
        /// </summary>
        public static string CreateNavigationLinkForSolutionHtml(AlfaModelSource ms, PresentationEventType preseEvType, string aViewName, AlfaReference aRef = null)
        {
            var qb = new QueryArgumentsBuilder();
            qb.AddPair(preseEvType.ToString(), aRef is not null ? aRef.ToString() : string.Empty);
            qb.AddPair(PARAMETER_VIEW, aViewName);
            return BuildCommonQueryArguments(qb, ms, string.Empty, null, false, string.Empty, null);
        }

        public static string CreateViewNavigationLink(AlfaModelSource ms, AlfaViewType aViewType, string aViewName, AlfaReference aRef = null,
            string parameters = "", AlfaLocalVars localVars = null, bool bReadOnly = false, string aGlobals = "",
            IEnumerable<KeyValuePair<string, string>> extras = null, bool bAddProfile = true, AlfaReference BookmarkRef = null)
        {

            var qb = new QueryArgumentsBuilder();
            // A null reference becomes AlfaReference.Empty, so the ToString calls below never run
            // on null.
            aRef ??= AlfaReference.Empty;
            // The event-type pair always comes first, because Parse identifies a link by its
            // leading prefix. An ObjectCard view named Card with reference R starts as
            // "?Navigate_OpenObjectView=R&View=Card" before the common pairs, escaping and
            // encryption.
            if (_navPrefixForViewsWithRef.TryGetValue(aViewType, out var navPrefix))
            {
                qb.AddPair(navPrefix, aRef.ToString());
                qb.AddPair(PARAMETER_VIEW, aViewName);
            }
            else if (_navPrefixForViewsWithoutRef.TryGetValue(aViewType, out navPrefix))
            {
                qb.AddPair(navPrefix, aViewName);
            }
            else
            {
                switch (aViewType)
                {
                    case AlfaViewType.Url:
                        // Server variables are applied to the URL text before it becomes the value
                        // of Navigate_ExternalUrl. Parse has no dedicated branch for that name and
                        // reads it through its generic fallback.
                        var aViewUrl = ms.Alias.ServerOptions.ServerVars.ApplyTo(aViewName);
                        qb.AddPair(PresentationEventType.Navigate_ExternalUrl.ToString(), aViewUrl);
                        break;
                    case AlfaViewType.FileHandler:
                        // File links carry only the reference; the view name is not written.
                        qb.AddPair(PresentationEventType.Download_File.ToString(), aRef.ToString());
                        break;
                    default:
                        // Excel reports reuse the report-view event, with the reference and a View
                        // pair.
                        if (aViewType == AlfaViewType.ExcelReport)
                        {
                            qb.AddPair(PresentationEventType.Navigate_OpenReportView.ToString(), aRef.ToString());
                            qb.AddPair(PARAMETER_VIEW, aViewName);
                        }
                        else
                        {
                            // Any view type not handled above throws here. The overload that takes
                            // an AlfaActionInfo turns this into an empty string.
                            throw new InvalidOperationException("Not implemented view navigation type: " + aViewType.ToString());
                        }
                        break;
                }
            }

            // The bookmark reference follows the View pair and comes before the common pairs.
            if (!AlfaReference.IsNullOrEmpty(BookmarkRef))
            {
                qb.AddPair(BookmarksHelper.sBookmarkRef, BookmarkRef.ToString());
            }

            var result = BuildCommonQueryArguments(qb, ms, parameters, localVars, bReadOnly, aGlobals, extras, bAddProfile);
            return result;
        }

        private static string BuildCommonQueryArguments(
            QueryArgumentsBuilder qb,
            AlfaModelSource ms, string parameters, AlfaLocalVars localVars,
            bool bReadOnly, string aGlobals,
            IEnumerable<KeyValuePair<string, string>> extras = null, bool bAddProfile = true)
        {
            // After the leading pairs, the remaining pairs are appended in a fixed order:
            // ContextArgs, ro, glb, _externalVars_, prf, userref, then extras. Extras are added as
            // given, so one that reuses a name produces a second pair with that name.
            if (!string.IsNullOrEmpty(parameters))
            {
                qb.AddPair("ContextArgs", parameters);
            }
            if (bReadOnly)
            {
                qb.AddPair(PARAMETER_READONLY, "1");
            }

            if (!string.IsNullOrEmpty(aGlobals))
            {
                qb.AddPair(PARAMETER_GLOBALS_KEY, aGlobals);
            }

            if (localVars != null && localVars.Count > 0)
            {
                // Writes the same '|' and '_del_' format that ParseExternalVars reads. An empty or
                // null set of local variables writes nothing.
                qb.AddPair(PARAMETER_EXTERNAL_VARIABLES, localVars.ToString(ExternalVarPartsDelimiter, PairDelimiter));
            }

            if (bAddProfile)
            {
                // The profile id is written with the invariant culture and read back as prf by
                // Parse, then by CheckProfileAccess.
                qb.AddPair(PARAMETER_PROFILEID, ms.User.CurrentProfile.Reference.InstanceId.ToString(CultureInfo.InvariantCulture));
            }

            var userRef = ms.User.Reference;

            // An empty user reference writes no userref pair.
            if (!userRef.IsEmpty)
            {
                qb.AddPair(PARAMETER_USER_REFERENCE, userRef.ToString());
            }

            if (extras is not null)
            {
                foreach (var kvp in extras)
                {
                    qb.AddPair(kvp.Key, kvp.Value);
                }
            }

            var result = MakeBriritorQueryString(qb.BuildResult, ms);
            return result;
        }

        /// <summary>
        /// A list is used instead of a dictionary so that pairs keep their insertion order, which
        /// keeps the event-type pair first, and so that repeated names are allowed. BuildResult
        /// returns the list itself, not a copy.
        /// </summary>
        class QueryArgumentsBuilder
        {
            readonly List<KeyValuePair<string, string>> qp = [];

            internal void AddPair(string key, string value)
            {
                qp.Add(new(key, value));
            }

            internal IEnumerable<KeyValuePair<string, string>> BuildResult => qp;
        }

        public static string CreateOpenDiagramQueryString(AlfaReference diagramRef, AlfaModelSource ms)
        {
            // The event name carries an empty value, and the diagram reference goes in a separate
            // ref pair. The whole string is escaped and encrypted like the other links.
            return MakeBriritorQueryString(
                [
                    new KeyValuePair<string,string>(PresentationEventType.Navigate_OpenDiagram.ToString(), ""),
                new KeyValuePair<string,string>("ref", diagramRef.ToString())
                ],
                ms);
        }

        public static string MakeBriritorQueryString(IEnumerable<KeyValuePair<string, string>> qp, AlfaModelSource ms)
        {
            // QueryString.Create escapes each name and value and joins them as "?a=1&b=2". The
            // encrypted form of that text is what Parse decrypts. GetRequiredService throws
            // InvalidOperationException if no AlfaUrlManager is registered.
            var rawEscapedString = QueryString.Create(qp).ToUriComponent();

            var res = ms.ServiceProvider.GetRequiredService<AlfaUrlManager>().EncryptUrlDataString(rawEscapedString);
            return res;
        }

        public static string GetLinkProfileParam(AlfaModelSource ms)
        {
            // Returns a plain fragment that starts with '&' and is neither escaped nor encrypted,
            // for appending to a query built elsewhere. The userref pair is added only when the
            // user reference is not empty.
            string result = "&" + PARAMETER_PROFILEID + "=" + ms.User.CurrentProfile.Reference.InstanceId;
            if (!ms.User.Reference.IsEmpty)
                result += "&" + PARAMETER_USER_REFERENCE + "=" + ms.User.Reference.ToString();
            return result;
        }

        /// <summary>
        /// Проверка доступа к профилю
        /// </summary>
        /// <param name="ms">Модельный сервер</param>
        /// <param name="anOp">Объект навигации</param>
        /// <returns>Возвращает TRUE, если доступ есть</returns>
        public static (bool result, bool baseAccess, string profileName) CheckProfileAccess(AlfaModelSource ms, AlfaHtmlOperation anOp)
        {
            bool result = false;
            bool baseAccess = false;
            string profileName = string.Empty;

            // Checks run in order. No profile id, or an id of 0, allows access, and so does the
            // current profile. A profile among ExecutableProfiles allows access with baseAccess
            // set and its name returned. Any other profile is refused, and its name is still read
            // through ReadProfile.
            if (string.IsNullOrEmpty(anOp.ProfileId))
            {
                result = true;
            }
            else
            {
                try
                {
                    // int.Parse throws on text that is not a number or on a value that overflows
                    // an int. "abc" or "99999999999" lands in the catch and gives (false, false,
                    // "").
                    int pr = int.Parse(anOp.ProfileId);
                    if (pr == 0)
                    {
                        result = true;
                    }
                    else
                    {
                        // A match with the current profile returns true, with baseAccess false and
                        // an empty name.
                        if (pr == ms.User.CurrentProfile.Reference.InstanceId)
                        {
                            result = true;
                        }
                        else
                        {
                            for (int i = 0; i < ms.User.ExecutableProfiles.Count; i++)
                            {
                                if (ms.User.ExecutableProfiles[i].Reference.InstanceId == pr)
                                {
                                    result = true;
                                    baseAccess = true;
                                    profileName = ms.User.ExecutableProfiles[i].Name;
                                    break;
                                }
                            }
                            // A null from ReadProfile leaves the name empty. An exception from
                            // ReadProfile also ends in false through the catch.
                            if (!result)
                            {
                                AlfaUserProfile ap = ms.UserManager.ReadProfile(pr);
                                if (ap != null)
                                {
                                    profileName = ap.Name;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    result = false; // если профиль или пользователь не существуют, то ошибка
                }
            }
            return (result, baseAccess, profileName);
        }

        /// <summary>
        /// Names the parameters that ReplaceUrlQueryParameters can replace. Every member added here
        /// needs an entry in _paramTypeToName, or the lookup throws.
        /// </summary>
        public enum AlfaUrlQueryParameters
        {
        View,

        ButtonID,
        ContextArgs,
        SenderID,
        Application,
        Explorer,
        GraphicView,
        ReadOnly,
        SubsessionGuid,
        ProfileID,
        UserReference,
        
        NewTab,
        ClearStack,
        ExternalVariables,

        UserName,
        UserProfile,
        Locale,
        GlobalsKey,
    }
    }
}

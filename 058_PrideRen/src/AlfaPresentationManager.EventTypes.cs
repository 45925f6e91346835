/*
 * Static tables of presentation event types for the partial AlfaPresentationManager come first,
 * followed by plain data holders for a matrix display. The manager's sets and arrays are static
 * read-only fields, initialized once per type and shared by every instance. Two of them are
 * HashSets, which give constant-time membership tests; the other four are arrays. The matrix types
 * carry selection and zoom state, attribute and link records with typed AlfaObjectArray wrappers
 * whose indexers cast stored elements back, and a text item that reads its fields from XML
 * attributes and writes them back as a TextItem element. IndicatorInfo is a copyable record
 * ordered by IndicatorIndex alone.
 */
#pragma warning disable SA1600,CS1591

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen.PresentationEventHandlers;
using MibeNor;
using MibeNor.Model;

namespace PrideRen
{
    /// <summary>
    /// Inner representation of the application (see <paramref name="AlfaApplication.xml"/>.
    /// </summary>

    public partial class AlfaPresentationManager
    {
        /// <summary>
        /// Static, so one value is shared by every manager instance and subclass in the process. It
        /// starts empty, and nothing in this part assigns it.
        /// </summary>
        protected static string currentAlias = "";

        /// <summary>
        /// Holds three event types in a HashSet, so a Contains check costs constant time. Being
        /// static readonly, the field itself cannot be reassigned after type initialization.
        /// </summary>
        private static readonly ISet<PresentationEventType> _eventTypesToSkipMastheadUpdate = new HashSet<PresentationEventType>
        {
            PresentationEventType.DS_GetClientState,
            PresentationEventType.ContentArea_FetchItemContent,
            PresentationEventType.DevExpessDashboard_Request,
        };

        /// <summary>
        /// HashSet of event types grouped by feature area; membership marks an event as one after
        /// which a rescan may follow. A HashSet keeps each value once, so listing a type twice
        /// would not change any lookup. PresentationEventType.None is also a member, so an event
        /// whose type is None tests positive here as well.
        /// </summary>
        private static readonly ISet<PresentationEventType> _eventTypesThatMayRequireRescanAfterwards = new HashSet<PresentationEventType>
        {
            PresentationEventType.HelpForView,
            PresentationEventType.DoNotAutoTranslate,
            PresentationEventType.AutomatedPopupWinCommand,
            PresentationEventType.GP_AppLinkNavigate,
            PresentationEventType.GP_GetTopicsMarkup,
            PresentationEventType.Navigate_OpenDocument,
            PresentationEventType.Control_EditSearchGetDDData,
            PresentationEventType.Control_RoleEditSearchSetDDData,
            PresentationEventType.Selector_ChangeClass,
            PresentationEventType.MainAppToolbarClick,
            PresentationEventType.MainSlideInToolbarCommand,
            PresentationEventType.ChatBotCommand,
            PresentationEventType.HelpBotCommand,
            PresentationEventType.FeedbackBotCommand,
            PresentationEventType.HelpBotFilter,
            PresentationEventType.OpenChatBot,
            PresentationEventType.OpenFeedbackBot,
            PresentationEventType.GuidedNavCommand,
            PresentationEventType.WindowPosForWizardSecondaryViews,
            PresentationEventType.FlowPanelPresObjToggleExpand,

            PresentationEventType.VisibleResponseBotCmd,
            PresentationEventType.ShowSearchHelpDialog,
            PresentationEventType.SearchHelp,

            PresentationEventType.BkmDesktop_ItemMoved,
            PresentationEventType.TCLBR_PostSnapshot,

            // from CollaborationPanel
            PresentationEventType.CLBR_SendPost,
            PresentationEventType.TCLBR_GetMessageReplies,
            PresentationEventType.CLBR_RemoveBookmark,
            PresentationEventType.CLBR_RemoveDocument,
            PresentationEventType.CLBR_RemoveUser,
            PresentationEventType.CLBR_Download,
            PresentationEventType.CLBR_CloseObjectPanel,
            PresentationEventType.CLBR_SelectCollaboration,

            // 230730: commit a selection ('highlight' of items performed during executions of an OperationView) should trigger a rescan
            // see AlfaGeneralMenu.OnClick
            PresentationEventType.CommitSelection,

            // sorting in dataset
            PresentationEventType.SortDataSet,
            PresentationEventType.DsColHeaderInplaceFilterCommand,

            PresentationEventType.DS_CellNavigation,
            PresentationEventType.DS_ValueChanged,
            PresentationEventType.DS_Submitted,
            
            PresentationEventType.Explorer_SelectNode,
            PresentationEventType.Explorer_ExpandNode,
            PresentationEventType.Explorer_CollapseNode,
            PresentationEventType.Explorer_ExpandNodeInfo,
            PresentationEventType.Explorer_CollapseNodeInfo,
            PresentationEventType.Explorer_ChangeWidth,
            PresentationEventType.Explorer_TreeLevel,
            PresentationEventType.Explorer_PrepareSearch,
            PresentationEventType.Explorer_FindNextNode,
            PresentationEventType.Explorer_Refresh,
            
            // (paging)
            PresentationEventType.DS_ScrollUp,
            PresentationEventType.DS_ScrollDown,

            // (dashboard executions)
            PresentationEventType.ObjectView_OpenItem,

            PresentationEventType.CustomizeView_Show,
            PresentationEventType.StartGenericInplaceEdit,
            PresentationEventType.EndGenericInplaceEdit,

            PresentationEventType.PropertyGrid_Cmd,
            PresentationEventType.TextInput_Dialog_Closed,
            PresentationEventType.Reorder_Dialog_Closed,

            PresentationEventType.CardsViewCommand,

            // AQL.Builder Assistance
            PresentationEventType.AQLBulder_Cmd,

            // ClassProperty Selector Dialog Builder Assistance
            PresentationEventType.ClassPropSelector_Cmd,

            // SplashScreen Builder Assistance
            PresentationEventType.SplashScreenBulder_Cmd,

            // System Actions
            PresentationEventType.SystemAction_Fit2Window,
            PresentationEventType.SystemAction_OriginalSize,
            PresentationEventType.SystemAction_ZoomIn,
            PresentationEventType.SystemAction_ZoomOut,
            PresentationEventType.SystemAction_InternalEditorShow,
            PresentationEventType.SystemAction_PrintShow,
            PresentationEventType.SystemAction_PrintClose,
            PresentationEventType.SystemAction_ExportShow,
            PresentationEventType.SystemAction_ExportClose,
            PresentationEventType.SystemAction_PageNext,
            PresentationEventType.SystemAction_PagePrevious,
            PresentationEventType.SystemAction_PageTop,
            PresentationEventType.SystemAction_PageBottom,

            PresentationEventType.CTRL_Tab_SelectPage,

            // controls
            PresentationEventType.Control_Submit,   // whereby SelectCmd::Submit does introduce a bit of a bottleneck
            PresentationEventType.Control_Edit,
            PresentationEventType.Control_EditSearch,
            PresentationEventType.Control_RoleEditSearch,
            PresentationEventType.Control_RoleEditSearch_Edit,
            PresentationEventType.SimpleTab_SetSelectedIndex,

            // going to start also including multi search (MLXML)
            PresentationEventType.Control_MultiEditSearch,
            
            // 230731: automatic reload of MLXML client administrations when properties are changed
            PresentationEventType.DoubleClick,
            
            // (b1h) Navigation requests which most likely will require a rescan
            PresentationEventType.NavigateToBookmark,

            PresentationEventType.GetTeamsMeInfo,
            PresentationEventType.GetTeamsRefreshToken,

            // (see AAW-431)
            PresentationEventType.UploadFile_Check,

            // Export/import functionality in ADIF
            PresentationEventType.ADIF_StandardExport,
            PresentationEventType.ADIF_StandardImport,

            // Datatable and its subordinate actions
            PresentationEventType.DT_ReloadContent, 
            PresentationEventType.DT_GetContentPage, 
            PresentationEventType.DT_GetColHeaderPage,
            PresentationEventType.DT_Scroll,
            PresentationEventType.DT_TreeEvent, 
            PresentationEventType.DT_ResizeCol,
            PresentationEventType.DT_ShowConfigForm, 
            PresentationEventType.DT_CloseConfigForm, 
            PresentationEventType.DT_ShowFieldForm, 
            PresentationEventType.DT_CloseFieldForm,
            PresentationEventType.DT_ShowPreFilterForm, 
            PresentationEventType.DT_ShowColorRuleForm,
            PresentationEventType.DT_ShowPictureRuleForm,
            PresentationEventType.DT_Sort,
            
            // ("sync" several form generations)
            PresentationEventType.SolutionHtmlEvent,
            
            PresentationEventType.Logout,
            PresentationEventType.ResumeSession,
            PresentationEventType.Editor_Message_Close,
            PresentationEventType.AdvancedFilterPanelStateToggle,

            // DevExpress Dashboard callbacks
            PresentationEventType.DevExpressDashboard_Cmd,
            
            // Offline Execution parameter dialogs
            PresentationEventType.OfflineExecution_SetName,
            PresentationEventType.OfflineExecution_Confirm,

            PresentationEventType.Action,
            PresentationEventType.ChangeDataCultureCheckTrToPrimary,
            PresentationEventType.Message_Close,
            PresentationEventType.CustomizeView_Close,
            PresentationEventType.StereotypeSelector_Show,
            PresentationEventType.LeadLanguageSelector_Show,
            PresentationEventType.AsyncOperation_Start,
            PresentationEventType.AsyncOperation_Poll,
            PresentationEventType.AsyncOperation_Completed,
            PresentationEventType.Editor_Close,
            PresentationEventType.Wizard_Close,
            PresentationEventType.Selector_Close,
            PresentationEventType.RecreatePageModel,

            PresentationEventType.Bookmark_CreateRootFolder,
            PresentationEventType.Bookmark_CreateSubFolder,
            PresentationEventType.Bookmark_Delete,
            PresentationEventType.Bookmark_Edit,
            PresentationEventType.Bookmark_Move,

            PresentationEventType.UserNotification_SelectGroup,

            PresentationEventType.None,

            // File Upload
            PresentationEventType.UploadFile_Close,

            // Gantt
            PresentationEventType.Gantt_Update,

            // Workflow
            PresentationEventType.Workflow_Empty,

            //Message Handler
            PresentationEventType.Message_Show,
        };

        /// <summary>These result handling events will search for a PresentationHandler within the args nested Model, and from there obtain its HttpCallId to trigger a response event, iff found.</summary>
        /// <remarks>If possible, replace with use of 'marker' interface approach, need to keep middle ground approach while handlers are 'in middle' of moving.</remarks>
        private static readonly PresentationEventType[] _resultHandlingEventTypes =
        {
            PresentationEventType.Message_Close,
            PresentationEventType.Editor_Message_Close,
            PresentationEventType.Editor_TrToPrimaryMessage_Close,
            PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close,
            PresentationEventType.Wizard_TrToPrimaryMessage_Close,
            PresentationEventType.Wizard_Message_Close,
            PresentationEventType.Wizard_CancelStepMessage_Close,
            PresentationEventType.LicenseMessage_Close,
            PresentationEventType.CustomizeView_Close,
            PresentationEventType.SystemAction_InternalEditorClose,
            PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close,
            PresentationEventType.Wizard_TrToPrimaryMessage_Close,
            PresentationEventType.Wizard_Message_Close,
            PresentationEventType.Wizard_CancelStepMessage_Close,
            PresentationEventType.Editor_Close,
            PresentationEventType.Selector_Close,
            PresentationEventType.Diagram_Close,
            PresentationEventType.Explorer_Prompt_Close,
        };

        /// <summary>Events considered to display a dialog overlay.</summary>
        private static readonly PresentationEventType[] _dialogShowEvents =
        {
            PresentationEventType.Message_Show,
            PresentationEventType.Editor_Message_Show,
            PresentationEventType.Wizard_Message_Show,
            PresentationEventType.Wizard_CancelStepMessage_Show,
            PresentationEventType.Wizard_TrToPrimaryMessage_Show,
            PresentationEventType.Editor_TrToPrimaryMessage_Show,
            PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Show,
            PresentationEventType.SolutionMessage_Show,
            PresentationEventType.LicenseMessage_Show,
            PresentationEventType.ExceptionMessage_Show,
            PresentationEventType.Editor_Validation_Error,
            PresentationEventType.UploadFile_Show,
            PresentationEventType.Explorer_Prompt_Show,
        };

        /// <summary>Events considered to hide a dialog overlay.</summary>
        private static readonly PresentationEventType[] _dialogCloseEvents =
        {
            PresentationEventType.Message_Close,
            PresentationEventType.Editor_Message_Close,
            PresentationEventType.Wizard_Message_Close,
            PresentationEventType.Wizard_CancelStepMessage_Close,
            PresentationEventType.Wizard_TrToPrimaryMessage_Close,
            PresentationEventType.Editor_TrToPrimaryMessage_Close,
            PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close,
            PresentationEventType.LicenseMessage_Close,
            PresentationEventType.ExceptionMessage_Close,
            PresentationEventType.Editor_Close,
            PresentationEventType.UploadFile_Close,
            PresentationEventType.Explorer_Prompt_Close,
        };

        /// <summary>These extra events require a rescan afterwards and a PropertyGrid update, alongside those executed from the PropertyGrid in '_eventTypesThatMayRequireRescanAfterwards'.</summary>
        private static readonly PresentationEventType[] _propertyGridRebuildResponseEventTypes =
        {
            PresentationEventType.PropertyGrid_Cmd,
            PresentationEventType.Reorder_Dialog_Closed,
            PresentationEventType.UploadFile_Close,
            PresentationEventType.TextInput_Dialog_Closed,
        };
    }

    /// <summary>
    /// Selection and zoom state for a matrix view. The two index fields start at -1, the zoom
    /// factor at 1.0, the item at AlfaReference.Empty and the connection flag at false. The
    /// properties are plain pass-throughs with no range checks, so a caller can store any int or
    /// any zoom value, including zero or a negative one.
    /// </summary>
    [DataContract]
    public class MatrixWebSettings
    {
        int selectedCell = -1;
        float zoomFactor = 1.0f;
        AlfaReference selectedItem = AlfaReference.Empty;
        bool isConnectionSelected = false;
        int selectedArea = -1;
        public int SelectedCell
        {
            get => this.selectedCell;
            set => this.selectedCell = value;
        }

        public float ZoomFactor
        {
            get => this.zoomFactor;
            set => this.zoomFactor = value;
        }

        public AlfaReference SelectedItem
        {
            get => this.selectedItem;
            set => this.selectedItem = value;
        }

        public bool IsConnectionSelected
        {
            get => this.isConnectionSelected;
            set => this.isConnectionSelected = value;
        }

        public int SelectedArea
        {
            get => this.selectedArea;
            set => this.selectedArea = value;
        }

        /// <summary>
        /// Delegates to AlfaPresentationObject.CreateHashKey with the fixed tag "MTRX", so the key
        /// depends only on aPO and that constant tag.
        /// </summary>
        public static string CreateHashKey(AlfaPresentationObject aPO)
        {
            return AlfaPresentationObject.CreateHashKey(aPO, "MTRX");
        }
    }

    /// <summary>
    /// unused.  See <paramref name="AlfaPresentationMatrix"/>
    /// </summary>
    public class MatrixAttribute
    {
        /// <summary>
        /// Both fields keep their defaults (index 0, text empty) unless the public constructor or
        /// the setters change them.
        /// </summary>
        int index;
        string text = "";

        /// <summary>
        /// Parameterless constructor visible only inside this assembly; it leaves the defaults
        /// above in place.
        /// </summary>
        internal MatrixAttribute()
        {
        }

        /// <summary>
        /// Stores both arguments without checks; a null aText replaces the empty default.
        /// </summary>
        public MatrixAttribute(string aText, int anIndex)
        {
            text = aText;
            index = anIndex;
        }

        public int Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
            }
        }
    }

    /// <summary>
    /// Represents a collection with strongly typed elements of type <see cref="MatrixAttribute"/>
    /// </summary>
    public class MatrixAttributeArray : AlfaObjectArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixAttributeArray"/> class with a given initial size.
        /// </summary>
        public MatrixAttributeArray()
            : base(4)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixAttributeArray"/> class with a given initial size.
        /// </summary>
        /// <param name="aSize">Initial size of the <em>ArrayList</em>.</param>
        public MatrixAttributeArray(int aSize)
            : base(aSize)
        {
        }

        /// <summary>
        /// Gets or sets the element of the <see cref="AlfaMatrixLink"/> at the given index.
        /// </summary>
        /// <value><see cref="MatrixAttribute"/>.</value>
        new public MatrixAttribute this[int index]
        {
            // Casts whatever the base collection stores at that index. A slot holding another type
            // throws InvalidCastException, while a null slot returns null.
            get
            {
                return (MatrixAttribute)(base[index]);
            }

            set
            {
                // Through this typed indexer only a MatrixAttribute, or null, can be stored.
                base[index] = value;
            }
        }

        /// <summary>
        /// Adds an element of type <see cref="MatrixAttribute"/> into the collection.
        /// </summary>
        /// <param name="anItem"><see cref="MatrixAttribute"/> embodying the object which should be added to the collection.</param>
        /// <returns>Index of the new element in the collection.</returns>
        public int Add(MatrixAttribute anItem)
        {
            // Returns the index that the base Add reports for the new element.
            return base.Add(anItem);
        }
    }

    /// <summary>
    /// Record for a link between two matrix items, with its own text, reference, colours, lane, id,
    /// owning cell and drawing rectangle. Every accessor reads or writes its field directly,
    /// without validation.
    /// </summary>
    public class AlfaMatrixLink
    {
        AlfaMatrixItem from = null;
        AlfaMatrixItem to = null;
        /// <summary>
        /// IsDeleted is only a flag; setting it does not detach From, To or Cell.
        /// </summary>
        bool bDeleted = false;
        AlfaMatrixCell cell;
        string text = "";

        AlfaReference reference = AlfaReference.Empty;
        /// <summary>
        /// All three default colours use alpha 220 of 255, so they are partly transparent when
        /// blended. FColor is (0,0,0), BColor is (247,240,183) and BorderColor is (69,0,0).
        /// </summary>
        Color fColor = Color.FromArgb(220, 0, 0, 0);
        Color bColor = Color.FromArgb(220, 247, 240, 183);
        Color borderColor = Color.FromArgb(220, 69, 0, 0);
        /// <summary>
        /// Lane and ID both start at -1 until assigned.
        /// </summary>
        int lane = -1;
        int id = -1;
        /// <summary>
        /// Stays Rectangle.Empty until a caller sets ItemRect.
        /// </summary>
        Rectangle itemRect = Rectangle.Empty;

        public AlfaMatrixLink()
        { }

        /// <summary>
        /// Only the end points are set here; Cell stays null and the other fields keep their
        /// defaults.
        /// </summary>
        public AlfaMatrixLink(AlfaMatrixItem aFrom, AlfaMatrixItem aTo)
        {
            from = aFrom;
            to = aTo;
        }

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
            }
        }

        public string Image
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
            }
        }

        public AlfaReference Reference
        {
            get
            {
                return reference;
            }

            set
            {
                reference = value;
            }
        }

        public Color FColor
        {
            get
            {
                return fColor;
            }

            set
            {
                fColor = value;
            }
        }

        public Color BColor
        {
            get
            {
                return bColor;
            }

            set
            {
                bColor = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return borderColor;
            }

            set
            {
                borderColor = value;
            }
        }

        public AlfaMatrixItem From
        {
            get
            {
                return from;
            }

            set
            {
                from = value;
            }
        }

        public AlfaMatrixItem To
        {
            get
            {
                return to;
            }

            set
            {
                to = value;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return bDeleted;
            }

            set
            {
                bDeleted = value;
            }
        }

        public int Lane
        {
            get { return lane; }
            set { lane = value; }
        }

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public AlfaMatrixCell Cell
        {
            get { return cell; }
            set { cell = value; }
        }

        public Rectangle ItemRect
        {
            get => this.itemRect;
            set => this.itemRect = value;
        }
    }

    /// <summary>
    /// Represents a collection with strongly typed elements of type <see cref="AlfaMatrixLink"/>
    /// </summary>
    public class AlfaMatrixLinkArray : AlfaObjectArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlfaMatrixLinkArray"/> class with a given initial size.
        /// </summary>
        public AlfaMatrixLinkArray()
            : base(4)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlfaMatrixLinkArray"/> class with a given initial size.
        /// </summary>
        /// <param name="aSize">Initial size of the <em>ArrayList</em>.</param>
        public AlfaMatrixLinkArray(int aSize)
            : base(aSize)
        {
        }

        /// <summary>
        /// Gets or sets the element of the <see cref="AlfaMatrixLink"/> at the given index.
        /// </summary>
        /// <value><see cref="AlfaMatrixLink"/>.</value>
        new public AlfaMatrixLink this[int index]
        {
            // Casts the base collection's element at that index. A slot holding another type
            // throws InvalidCastException, while a null slot returns null.
            get
            {
                return (AlfaMatrixLink)(base[index]);
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Adds an element of type <see cref="AlfaMatrixLink"/> into the collection.
        /// </summary>
        /// <param name="aLink"><see cref="AlfaMatrixLink"/> embodying the object which should be added to the collection.</param>
        /// <returns>Index of the new element in the collection.</returns>
        public int Add(AlfaMatrixLink aLink)
        {
            // Returns the index that the base Add reports for the new link.
            return base.Add(aLink);
        }
    }

    /// <summary>
    /// Text entry of a given MatrixTextItemType with three colours, able to round-trip through a
    /// TextItem XML element. The font colour starts from the GUI scheme, while the background and
    /// border start as Color.Transparent.
    /// </summary>
    public class MatrixTextItem
    {
        AlfaGuiScheme guiScheme;
        MatrixTextItemType type = MatrixTextItemType.Caption;
        string text = "";
        Color fColor = Color.Empty;
        Color bColor = Color.Transparent;
        Color borderColor = Color.Transparent;

        /// <summary>
        /// Reads AppFontColor at once, so a null aGuiScheme makes construction throw
        /// NullReferenceException.
        /// </summary>
        public MatrixTextItem(AlfaGuiScheme aGuiScheme)
        {
            guiScheme = aGuiScheme;
            fColor = guiScheme.AppFontColor;
        }

        /// <summary>
        /// Chains to the scheme constructor first, so the font colour comes from the scheme before
        /// text and type are applied.
        /// </summary>
        public MatrixTextItem(AlfaGuiScheme aGuiScheme, string aText, MatrixTextItemType aType)
            : this(aGuiScheme)
        {
            text = aText;
            type = aType;
        }

        public MatrixTextItemType Type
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

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
            }
        }

        public Color FColor
        {
            get
            {
                return fColor;
            }

            set
            {
                fColor = value;
            }
        }

        public Color BColor
        {
            get
            {
                return bColor;
            }

            set
            {
                bColor = value;
            }
        }

        public Color BorderColor
        {
            get
            {
                return borderColor;
            }

            set
            {
                borderColor = value;
            }
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Walks the attributes by position and matches their names case-sensitively. Unknown
            // attributes are ignored, and a missing attribute leaves the current field value, such
            // as the scheme's font colour, unchanged.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Text")
                {
                    text = reader.Value;
                }
                else if (reader.Name == "Type")
                {
                    // Parsing ignores case, so "caption" maps to Caption. An unknown name makes
                    // Enum.Parse throw, and that exception is not caught here, unlike the colour
                    // cases.
                    type = (MatrixTextItemType)Enum.Parse(typeof(MatrixTextItemType), reader.Value, true);
                }
                else if (reader.Name == "BColor")
                {
                    try
                    {
                        // FromHtml accepts forms such as "#FF0000" or a colour name. If parsing
                        // fails, the exception is logged under the Startup subject and bColor
                        // keeps its previous value; the loop then goes on to the next attribute.
                        bColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
                    }
                }
                else if (reader.Name == "FColor")
                {
                    try
                    {
                        // On a parse failure this works like the background case: the error is
                        // logged and fColor stays as set by the constructor.
                        fColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
                    }
                }
                else if (reader.Name == "BorderColor")
                {
                    try
                    {
                        // On a parse failure the error is logged in the same way and borderColor
                        // keeps its previous value.
                        borderColor = ColorTranslator.FromHtml(reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
                    }
                }
            }

            // Moves back from the last attribute to the element node, so that IsEmptyElement
            // describes the element itself rather than an attribute.
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                // For a non-empty element, reads forward and stops on the first end element it
                // meets, leaving the reader positioned on that node. Any child content is skipped,
                // not parsed.
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one TextItem element that has attributes only and no child content, which is the
        /// shape ReadXml consumes.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter wr)
        {
            wr.WriteStartElement("TextItem");
            // Type is written as its enum name, which ReadXml parses back case-insensitively.
            wr.WriteAttributeString("Type", Enum.GetName(typeof(MatrixTextItemType), type));
            wr.WriteAttributeString("Text", text);
            // Colours equal to Color.Transparent are left out, so a freshly built item writes no
            // BColor, and reading it back keeps the transparent default. ToHtml emits a colour
            // name or a #RRGGBB value, so a partial alpha is not preserved.
            if (bColor != Color.Transparent)
            {
                wr.WriteAttributeString("BColor", ColorTranslator.ToHtml(bColor));
            }

            // FColor normally holds the scheme's font colour, so it is written unless that colour
            // equals Transparent.
            if (fColor != Color.Transparent)
            {
                wr.WriteAttributeString("FColor", ColorTranslator.ToHtml(fColor));
            }

            // A border left at its transparent default produces no attribute.
            if (borderColor != Color.Transparent)
            {
                wr.WriteAttributeString("BorderColor", ColorTranslator.ToHtml(borderColor));
            }

            wr.WriteEndElement();
        }
    }

    /// <summary>
    /// Container for information about an Indicator value which should be highlighted in a EVBERO-graphics item.
    /// </summary>
    public class IndicatorInfo : IComparable<IndicatorInfo>, IComparable
    {
        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        public string IndicatorName { get; set; } = string.Empty;

        /// <summary>
        /// Starts at double.MinValue rather than zero, so an unset value can be told apart from a
        /// real zero.
        /// </summary>
        public double IndicatorValue { get; set; } = double.MinValue;

        /// <summary>
        /// Starts at 1; it is the only field that CompareTo looks at.
        /// </summary>
        public int IndicatorIndex { get; set; } = 1;

        public AlfaImage PictureImage { get; set; }

        public Rectangle Rectangle { get; set; } = Rectangle.Empty;

        public AlfaItemActiveArea Area { get; set; }

        public IndicatorInfo()
        {
        }

        /// <summary>
        /// Sets only name and value; the index stays 1 and Area stays null.
        /// </summary>
        public IndicatorInfo(string aName, double aValue)
        {
            IndicatorName = aName;
            IndicatorValue = aValue;
        }

        /// <summary>
        /// Copy constructor. The scalar fields and PictureImage are assigned directly, while a
        /// non-null Area is rebuilt through AlfaItemActiveArea's own constructor, so the copy does
        /// not hold the same Area instance. A null anInfo throws NullReferenceException on the
        /// first read.
        /// </summary>
        public IndicatorInfo(IndicatorInfo anInfo)
        {
            IndicatorIndex = anInfo.IndicatorIndex;
            IndicatorName = anInfo.IndicatorName;
            IndicatorValue = anInfo.IndicatorValue;
            PictureImage = anInfo.PictureImage;
            Rectangle = anInfo.Rectangle;
            if (anInfo.Area != null)
            {
                Area = new AlfaItemActiveArea(anInfo.Area);
            }
        }

        /// <summary>
        /// Orders by IndicatorIndex alone: indices 1 and 3 give a negative result, and equal
        /// indices give 0 whatever the names or values. A null other returns -1, so this instance
        /// counts as smaller than null and sorts before it.
        /// </summary>
        public int CompareTo(IndicatorInfo other)
        {
            if (other == null)
            {
                return (-1);
            }

            return IndicatorIndex.CompareTo(other.IndicatorIndex);
        }

        public int CompareTo(object obj)
        {
            // Any argument that is not an IndicatorInfo becomes null through 'as', so it also
            // yields -1 instead of throwing.
            return CompareTo(obj as IndicatorInfo);
        }
    }
}

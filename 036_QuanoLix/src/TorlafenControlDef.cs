/*
 * Describes one designed control as a mutable definition: layout numbers, a string-typed kind and
 * subtype, behaviour flags, styles, condition usages, methods and a tree of child definitions held
 * in controls. ReadXml fills an instance from an element tagged XMLTAG, upgrades older files by
 * remapping legacy types and defaults, and passes nested elements to ReadChildElement. WriteXml
 * emits the same element, writing most attributes only when they differ from their defaults, then
 * style, picture, condition, method and child elements. Set copies every field of another
 * definition into this one. Recursive helpers walk the child tree to find, rename, list, sort or
 * check controls, and many static and computed predicates classify controls by their Type string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using QuanoLix.Utilities;
using Newtonsoft.Json;

namespace QuanoLix
{
    /// <summary>
    /// Definition of one designed control. It holds layout, styling, behaviour flags, conditions,
    /// methods and a tree of child control definitions, and it serialises them to and from the
    /// "TorlafenControl" XML element.
    /// </summary>
    public partial class AlfaControlDef : AlfaObjectDef, IComparable, IAlfaXmlSerializable, IAlfaControlItem, IAlfaStyle, ITypedControl
    {
        /// <summary>
        /// Element name written by WriteXml and matched by ReadChildElement to recognise nested
        /// child control definitions; XmlElementTag returns it to the base class.
        /// </summary>
        public const string XMLTAG = "AlfaControl";

        /// <summary>
        /// Tag value that makes ToString append the caption to the name.
        /// </summary>
        public static string ControlDefTagForViewControlSettingsDialog = "_ViewControlSettings_";
        /// <summary>
        /// Substituted by the ObjectSelector setter when a RoleEditSearch control is given an empty
        /// or null selector.
        /// </summary>
        public static string default_RoleEditorSearch_ObjectSelector = "StandardSelector:PERS_ORG_SelectorDef";

        /// <summary>
        /// Type names accepted by IsInputControlType. The match is exact and case-sensitive, so
        /// "edit" is not an input type.
        /// </summary>
        private static readonly string[] _inputControlTypes = new string[]
        {
            "Edit", "FileSelector", "EditSearch", "RoleEditSearch", "Memo", "ComboBox", "RadioButtonGroup",
            "ListBox", "CheckedListBox", "CheckedReorderControl", "ReorderControl", "CheckedComboBox",
            "CheckBox", "Slider", "LifecycleEditor"
        };

        /// <summary>
        /// Starting value for _isRichTextCapable. The IsRichTextCapable getter still returns false
        /// unless the control is eligible.
        /// </summary>
        private const bool _defaultIsRichTextCapable = true;

        private AlfaValueType valueType;
        private int left;
        private int top;
        private bool bReadOnly;
        private bool bSubmit;
        private bool bRefreshOnSubmit;
        private bool bAutoSize;
        private bool bSelfDuplicate;
        private bool bMultiSelect;
        private bool bDefaultButton;
        private bool bInlineEdit;
        private bool bHasCaptionFrame;
        /// <summary>
        /// Bit set of toolbar buttons behind Collapsable, HasSummaryButton and HasClearButton. It
        /// starts as None (0) and is written as the enum's text, such as "Collapse, ClearValues".
        /// </summary>
        [JsonProperty]
        private PanelToolbarButtons panelToolbar;
        private bool bAllowClearValue;
        private bool bEnableLookAheadTyping;
        private AlfaControlStyle linksMouseHoverStyle;
        private bool useStyle;
        private bool bInlineNavigation;
        private bool bInserBreakAfter;
        private bool bOldFilePicker;
        private bool bUseHeightAsMaxHeight;
        private bool bUseMultiEditSearch;
        private bool bAdvancedDetailsPanel;
        private GuideViewLinkDef linkDef;
        private bool bFloatingContent;
        private FloatClear clear;
        private Float floatStyle;
        private AlfaViewDef externalViewDef;
        private AlfaPadding padding;

        /// <summary>
        /// Version stamped on written elements. ReadXml reads the file's Version into a local only,
        /// so reading leaves this field unchanged, and the legacy upgrades compare against the
        /// file's value.
        /// </summary>
        private int version = 2;
        private string guid = "";
        /// <summary>
        /// The control kind as a plain string. Most predicates here compare it with exact,
        /// case-sensitive literals.
        /// </summary>
        private string type = "";
        private string subType = "";
        private AlfaControlDefArray controls = new AlfaControlDefArray();
        private PropPresence presence = PropPresence.None;
        private bool rangeValuesTranslatable = true;
        private AlfaStrArray masterNames = new AlfaStrArray();
        private string caption = "";
        private string hint = "";
        private string validatorMessage = "";
        private string validator = "";
        private string propName = "";
        private string rights = "";
        private string source = "";
        private string alignment = "";
        private string border = "";
        private string anchors = "";
        private string helpFile = "";
        private string helpIndex = "";
        private string automatedHelpIndex = "";
        private string imageProps = "";
        private string sortProps = "";
        private string range = "";
        private string parameters = "";
        private string sqlParamName = "";
        /// <summary>
        /// The default is non-empty, so GetDockControls includes a child whose dock was never set.
        /// WriteXml writes Dock unless it was set to an empty string.
        /// </summary>
        private string dock = "None";
        private int height = 200;
        private int width = 300;
        private float zoomFactor = 1f;
        /// <summary>
        /// -1 means unset. WriteXml omits TabIndex below zero, and CompareTo ranks an unset control
        /// before any with index 0 or more.
        /// </summary>
        private int tabIndex = -1;
        private bool bVisible = true;
        private bool bEditAfterCreate = true;
        private AlfaMethodArray methods = new AlfaMethodArray();
        private string objectSelector = "";
        private string roleType = "";
        [JsonProperty]
        private string xmlObject = "";
        private string visibilityRules = "";
        private string customAttribute = "";
        private ButtonOperation operation = ButtonOperation.Navigate;
        private string contextClass = "";
        private string picture = "";
        private string javaScript = "";
        private bool bSummaryRelevant = true;
        private AlfaControlStyle style = new AlfaControlStyle();
        private bool bSaveInBookmark = true;
        private bool bWildCard = true;
        private bool bShowEmptyValue = true;
        private bool bCanPrint = true;
        private string tableLayout = "";
        private bool bExpanded = true;
        /// <summary>
        /// Grid placement and sizing in a table layout. Spans default to 1, and indices and item
        /// widths default to -1. WriteXml writes each only when it differs from that default.
        /// </summary>
        private int colSpan = 1;
        private int rowSpan = 1;
        private int colIndex = -1;
        private int rowIndex = -1;
        private int minItemWidth = -1;
        private int maxItemWidth = -1;
        private AlfaValueControlDef valueControlDef = new AlfaValueControlDef();
        private string baseObjQuery = "";
        private string acceptFiles = "";
        private bool bDefaultSubmitButtonPosition = true;
        private string placeholder = "";
        private bool bIgnoreGUISchemeCommonContainerSkin = true;
        /// <summary>
        /// Visibility condition usages. The property setter stamps each one with the type
        /// VisibilityCondition, so ReadChildElement routes it back here when the written XML is
        /// read again.
        /// </summary>
        private ExecutionObjectUseArray visibilityConds = new ExecutionObjectUseArray();
        private AlfaExecObjectUsage _readOnlyCond = new AlfaExecObjectUsage();
        private AlfaExecObjectUsage _presenceCond = new AlfaExecObjectUsage();
        private PictureDef pictDef = new PictureDef();
        private BackgroundPictureDef backgroundPictDef = new BackgroundPictureDef();
        private bool _isRichTextCapable = _defaultIsRichTextCapable;

        /// <summary>
        /// Gives the link definition this control as its owner and makes new controls public. All
        /// other fields take their declared defaults.
        /// </summary>
        public AlfaControlDef()
        {
            linkDef = new GuideViewLinkDef(this);
            accessibility = AlfaAccessibility.Public;
        }

        [JsonIgnore]
        public override string XmlElementTag
        {
            get { return XMLTAG; }
        }

        /// <summary>
        /// Replacing the list retags every item as VisibilityCondition. A null list throws in the
        /// setter's ForEach call.
        /// </summary>
        public ExecutionObjectUseArray VisibilityConditions
        {
            get { return visibilityConds; }
            set
            {
                visibilityConds = value;
                visibilityConds.ForEach(item => item.Type = "VisibilityCondition");
            }
        }

        /// <summary>
        /// Setting a usage overwrites its Type with ReadOnlyCondition, which ReadChildElement uses
        /// to route it on the next read. PresenceCondition below does the same with its own type.
        /// </summary>
        public AlfaExecObjectUsage ReadOnlyCondition
        {
            get { return _readOnlyCond; }
            set
            {
                _readOnlyCond = value;
                _readOnlyCond.Type = "ReadOnlyCondition";
            }
        }

        public AlfaExecObjectUsage PresenceCondition
        {
            get { return _presenceCond; }
            set
            {
                _presenceCond = value;
                _presenceCond.Type = "PresenceCondition";
            }
        }

        public AlfaReference Wfs_ArtifactRef { get; set; }

        public bool FloatingContent
        {
            get { return bFloatingContent; }
            set { bFloatingContent = value; }
        }

        public FloatClear Clear
        {
            get { return clear; }
            set { clear = value; }
        }

        public Float FloatStyle
        {
            get { return floatStyle; }
            set { floatStyle = value; }
        }

        public CheckBoxStyle CheckBoxStyle { get; set; }

        public bool DisableSwitchOnOffTexts { get; set; }

        public bool HasFilter { get; set; }

        /// <summary>
        /// Decides whether WriteXml emits CheckBoxStyle. IsCheckBoxListType below narrows it to the
        /// two list kinds, which also get HasFilter written.
        /// </summary>
        [JsonIgnore]
        public bool IsCheckBoxType
        {
            get { return type == "CheckBox" || type == "CheckedListBox" || type == "CheckedReorderControl"; }
        }

        [JsonIgnore]
        public bool IsCheckBoxListType
        {
            get { return type == "CheckedListBox" || type == "CheckedReorderControl"; }
        }

        [JsonIgnore]
        public AlfaPadding Padding
        {
            get { return padding; }
            set { padding = value; }
        }

        /// <summary>
        /// True only for a Panel that either can collapse while docked at the top (dock compared
        /// without case) or shows a clear or summary button. For example, a Panel with Dock "Top"
        /// and the Collapse bit set qualifies even with no other buttons.
        /// </summary>
        [JsonIgnore]
        public bool MayBeParametersPanel
        {
            get
            {
                if (Type != "Panel")
                    return false;

                return (Collapsable && "top".Equals(Dock, StringComparison.OrdinalIgnoreCase))
                    || HasClearButton
                    || HasSummaryButton;
            }
        }

        /// <summary>
        /// WriteXml writes these list and switch options only for check box types styled as Switch.
        /// Otherwise a fresh instance read back from XML gets these defaults.
        /// </summary>
        public bool CanToggleAllSelection { get; set; } = true;

        public bool CanSearch { get; set; } = true;

        public bool HasBorder { get; set; } = true;

        public bool ShowColHeaders { get; set; } = true;

        public bool CanReorder { get; set; } = true;

        public string SelectedClass { get; set; } = "";

        [JsonIgnore]
        public IconControlBehaviour IconBehaviour { get; private set; } = new IconControlBehaviour();

        /// <summary>
        /// Minimum heights of the items around a splitter, and the splitter width. WriteXml always
        /// writes them, and a non-integer value makes ReadXml throw.
        /// </summary>
        public int PrecedingItemMinHeight { get; set; } = 10;

        public int SucceedingItemMinHeight { get; set; } = 10;

        public int SplitterWidth { get; set; } = 4;

        public WidgetPictureDef WidgetPictureDef { get; set; } = new WidgetPictureDef();

        /// <summary>
        /// Neither copied by Set nor written to XML or JSON, so it lives only on the instance.
        /// </summary>
        [JsonIgnore]
        public bool SubmitSection { get; set; }

        /// <summary>
        /// Orders by tab index only. The argument is cast directly, so another type throws
        /// InvalidCastException and null throws NullReferenceException instead of being ranked.
        /// </summary>
        public int CompareTo(object anObj)
        {
            AlfaControlDef other = (AlfaControlDef)anObj;
            return tabIndex.CompareTo(other.tabIndex);
        }

        /// <summary>
        /// Hashes the name alone. A control kept in a hashed collection can no longer be found once
        /// GenerateControlName changes its name, and a null name throws.
        /// </summary>
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        /// <summary>
        /// With the dialog tag set and a caption present, name "E1" and caption "Amount" give "E1 -
        /// Amount". Otherwise the result is just the name.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(caption) && Tag == ControlDefTagForViewControlSettingsDialog)
                return name + " - " + caption;
            return name;
        }

        public bool InlineEdit
        {
            get { return bInlineEdit; }
            set { bInlineEdit = value; }
        }

        [JsonIgnore]
        public bool ShowEmptyValue
        {
            get { return bShowEmptyValue; }
            set { bShowEmptyValue = value; }
        }

        [JsonIgnore]
        public AlfaViewDef ExternalViewDef
        {
            get { return externalViewDef; }
            set { externalViewDef = value; }
        }

        public bool InlineNavigation
        {
            get { return bInlineNavigation; }
            set { bInlineNavigation = value; }
        }

        public bool UseStyle
        {
            get { return useStyle; }
            set { useStyle = value; }
        }

        public bool OverrideStyle { get; set; }

        public bool SaveInBookmark
        {
            get { return bSaveInBookmark; }
            set { bSaveInBookmark = value; }
        }

        public string BaseObjectQuery
        {
            get { return baseObjQuery; }
            set { baseObjQuery = value; }
        }

        /// <summary>
        /// This property and BaseObjectNativeSql_Design are further views of baseObjQuery. All
        /// three read and write the same string, and only BaseObjectQuery takes part in JSON.
        /// </summary>
        [JsonIgnore]
        public string BaseObjectAlfaSql_Design
        {
            get { return baseObjQuery; }
            set { baseObjQuery = value; }
        }

        [JsonIgnore]
        public string BaseObjectNativeSql_Design
        {
            get { return baseObjQuery; }
            set { baseObjQuery = value; }
        }

        public string AcceptFiles
        {
            get { return acceptFiles; }
            set { acceptFiles = value; }
        }

        public bool OldFilePicker
        {
            get { return bOldFilePicker; }
            set { bOldFilePicker = value; }
        }

        public bool DefaultSubmitButtonPosition
        {
            get { return bDefaultSubmitButtonPosition; }
            set { bDefaultSubmitButtonPosition = value; }
        }

        public string Placeholder
        {
            get { return placeholder; }
            set { placeholder = value; }
        }

        /// <summary>
        /// Second name for placeholder. Edits through either property land in the same field.
        /// </summary>
        [JsonIgnore]
        public string PlaceholderMemo
        {
            get { return placeholder; }
            set { placeholder = value; }
        }

        public bool HasExportMenuBar { get; set; }

        /// <summary>
        /// Eligible are a ValueControl whose subtype is Property and a Memo bound to a property
        /// name. This gates both the IsRichTextCapable getter and setter, and whether WriteXml
        /// writes the flag.
        /// </summary>
        [JsonIgnore]
        public bool IsControlEligibleForRichTextCapability
        {
            get
            {
                return (type == "ValueControl" && subType == "Property")
                    || (type == "Memo" && PropertyName.HasContent());
            }
        }

        /// <summary>
        /// Reads as false for any ineligible control, whatever the stored flag. The setter ignores
        /// values while the control is ineligible, so Type, SubType and PropertyName must be set
        /// first; assigning this before them leaves the stored default in place.
        /// </summary>
        public bool IsRichTextCapable
        {
            get { return IsControlEligibleForRichTextCapability && _isRichTextCapable; }
            set
            {
                if (IsControlEligibleForRichTextCapability)
                    _isRichTextCapable = value;
            }
        }

        /// <summary>
        /// Copies another definition into this one field by field. Strings, numbers, flags and the
        /// external view reference are assigned directly. Styles, the value control, and the
        /// picture and link definitions are rebuilt through their copy constructors, and child
        /// controls and methods go through the arrays' Set.
        /// </summary>
        public void Set(AlfaControlDef aCtrlDef)
        {
            OriginalName = aCtrlDef.OriginalName;
            name = aCtrlDef.name;
            guid = aCtrlDef.guid;
            masterNames.Set(aCtrlDef.masterNames);
            caption = aCtrlDef.caption;
            type = aCtrlDef.type;
            subType = aCtrlDef.subType;
            rangeValuesTranslatable = aCtrlDef.rangeValuesTranslatable;
            propName = aCtrlDef.propName;
            parameters = aCtrlDef.parameters;
            sqlParamName = aCtrlDef.sqlParamName;
            rights = aCtrlDef.rights;
            presence = aCtrlDef.presence;
            hint = aCtrlDef.hint;
            source = aCtrlDef.source;
            dock = aCtrlDef.dock;
            alignment = aCtrlDef.alignment;
            border = aCtrlDef.border;
            anchors = aCtrlDef.anchors;
            helpFile = aCtrlDef.helpFile;
            helpIndex = aCtrlDef.helpIndex;
            automatedHelpIndex = aCtrlDef.automatedHelpIndex;
            validator = aCtrlDef.validator;
            validatorMessage = aCtrlDef.validatorMessage;
            valueType = aCtrlDef.valueType;
            left = aCtrlDef.left;
            top = aCtrlDef.top;
            height = aCtrlDef.height;
            width = aCtrlDef.width;
            bDefaultButton = aCtrlDef.bDefaultButton;
            tabIndex = aCtrlDef.tabIndex;
            bSubmit = aCtrlDef.bSubmit;
            bMultiSelect = aCtrlDef.bMultiSelect;
            bAutoSize = aCtrlDef.bAutoSize;
            bReadOnly = aCtrlDef.bReadOnly;
            imageProps = aCtrlDef.imageProps;
            sortProps = aCtrlDef.sortProps;
            range = aCtrlDef.range;
            bVisible = aCtrlDef.bVisible;
            bRefreshOnSubmit = aCtrlDef.bRefreshOnSubmit;
            objectSelector = aCtrlDef.objectSelector;
            roleType = aCtrlDef.roleType;
            // Reads the source's XmlDef property; the other scalar values here come from the
            // source's fields.
            xmlDef = aCtrlDef.XmlDef;
            xmlObject = aCtrlDef.xmlObject;
            customAttribute = aCtrlDef.customAttribute;
            operation = aCtrlDef.operation;
            contextClass = aCtrlDef.contextClass;
            zoomFactor = aCtrlDef.zoomFactor;
            picture = aCtrlDef.picture;
            bInlineEdit = aCtrlDef.bInlineEdit;
            useStyle = aCtrlDef.useStyle;
            OverrideStyle = aCtrlDef.OverrideStyle;
            externalViewDef = aCtrlDef.externalViewDef;
            javaScript = aCtrlDef.javaScript;
            bHasCaptionFrame = aCtrlDef.bHasCaptionFrame;
            panelToolbar = aCtrlDef.panelToolbar;
            bSummaryRelevant = aCtrlDef.bSummaryRelevant;
            bAllowClearValue = aCtrlDef.bAllowClearValue;
            bEnableLookAheadTyping = aCtrlDef.bEnableLookAheadTyping;
            bInlineNavigation = aCtrlDef.InlineNavigation;
            bSaveInBookmark = aCtrlDef.bSaveInBookmark;
            bInserBreakAfter = aCtrlDef.bInserBreakAfter;
            tableLayout = aCtrlDef.tableLayout;
            bExpanded = aCtrlDef.bExpanded;
            colSpan = aCtrlDef.colSpan;
            rowSpan = aCtrlDef.rowSpan;
            rowIndex = aCtrlDef.rowIndex;
            colIndex = aCtrlDef.colIndex;
            bWildCard = aCtrlDef.bWildCard;
            minItemWidth = aCtrlDef.minItemWidth;
            maxItemWidth = aCtrlDef.maxItemWidth;
            bCanPrint = aCtrlDef.bCanPrint;
            bUseHeightAsMaxHeight = aCtrlDef.bUseHeightAsMaxHeight;
            bIgnoreGUISchemeCommonContainerSkin = aCtrlDef.bIgnoreGUISchemeCommonContainerSkin;
            bUseMultiEditSearch = aCtrlDef.bUseMultiEditSearch;
            bAdvancedDetailsPanel = aCtrlDef.bAdvancedDetailsPanel;
            baseObjQuery = aCtrlDef.baseObjQuery;
            acceptFiles = aCtrlDef.acceptFiles;
            bOldFilePicker = aCtrlDef.bOldFilePicker;
            bDefaultSubmitButtonPosition = aCtrlDef.bDefaultSubmitButtonPosition;
            placeholder = aCtrlDef.placeholder;
            CheckBoxStyle = aCtrlDef.CheckBoxStyle;
            CanReorder = aCtrlDef.CanReorder;
            CanSearch = aCtrlDef.CanSearch;
            HasBorder = aCtrlDef.HasBorder;
            CanToggleAllSelection = aCtrlDef.CanToggleAllSelection;
            ShowColHeaders = aCtrlDef.ShowColHeaders;
            HasFilter = aCtrlDef.HasFilter;
            PrecedingItemMinHeight = aCtrlDef.PrecedingItemMinHeight;
            SucceedingItemMinHeight = aCtrlDef.SucceedingItemMinHeight;
            SplitterWidth = aCtrlDef.SplitterWidth;

            // The hover style is copied only when the source also has a main style. If the source
            // style is null, both of this control's styles keep their current objects.
            if (aCtrlDef.style != null)
            {
                style = new AlfaControlStyle(aCtrlDef.style);
                if (aCtrlDef.linksMouseHoverStyle != null)
                    linksMouseHoverStyle = new AlfaControlStyle(aCtrlDef.linksMouseHoverStyle);
            }

            // Cleared first, so a source without a value control leaves this one null instead of
            // keeping its old definition.
            valueControlDef = null;
            if (aCtrlDef.valueControlDef != null)
                valueControlDef = new AlfaValueControlDef(aCtrlDef.valueControlDef);

            // Children are always cleared and are refilled only when the source has any, so
            // copying a leaf empties this control's tree.
            controls.Clear();
            if (aCtrlDef.Controls.Count > 0)
                controls.Set(aCtrlDef.controls);

            // Methods become null, not an empty array, when the source has none. FindMethodByType,
            // FindMethodsByType, ReadChildElement and WriteXml all handle a null array.
            methods = null;
            if (aCtrlDef.Methods != null && aCtrlDef.Methods.Count > 0)
            {
                methods = new AlfaMethodArray();
                methods.Set(aCtrlDef.methods);
            }

            visibilityRules = aCtrlDef.visibilityRules;
            linkDef = new GuideViewLinkDef(aCtrlDef.linkDef);
            pictDef = new PictureDef(aCtrlDef.pictDef);
            backgroundPictDef = new BackgroundPictureDef(aCtrlDef.backgroundPictDef);
            WidgetPictureDef = new WidgetPictureDef(aCtrlDef.WidgetPictureDef);
            bFloatingContent = aCtrlDef.bFloatingContent;
            clear = aCtrlDef.clear;
            floatStyle = aCtrlDef.floatStyle;

            // Each visibility condition is copied into a new usage through
            // XmlSerializableUtils.CopyTo and added to this control's current list. The added
            // objects are new instances, not the source's.
            aCtrlDef.VisibilityConditions.ForEach(anItem =>
            {
                AlfaExecObjectUsage copy = new AlfaExecObjectUsage();
                XmlSerializableUtils.CopyTo(anItem, copy);
                VisibilityConditions.Add(copy);
            });
            // The read-only and presence conditions are copied into this control's existing usage
            // objects under the ExecutionObjectUse element name instead of being replaced.
            XmlSerializableUtils.Copy(aCtrlDef.ReadOnlyCondition, "ExecutionObjectUse", _readOnlyCond);
            XmlSerializableUtils.Copy(aCtrlDef.PresenceCondition, "ExecutionObjectUse", _presenceCond);

            SelectedClass = aCtrlDef.SelectedClass;
            // Placed after type, subType and propName are copied, because the setter stores the
            // value only when those make this control eligible.
            IsRichTextCapable = aCtrlDef.IsRichTextCapable;
            IconBehaviour = aCtrlDef.IconBehaviour.Clone();
        }

        /// <summary>
        /// Pushes this control's accessibility and visibility down the whole subtree, depth first.
        /// Every descendant ends up with this control's values regardless of its own.
        /// </summary>
        public void PropagateDesignLightInfo()
        {
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef child = controls[i];
                child.Accessibility = accessibility;
                child.Visibility = visibility;
                child.PropagateDesignLightInfo();
            }
        }

        public AlfaControlStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        public AlfaControlStyle LinksMouseHoverStyle
        {
            get { return linksMouseHoverStyle; }
            set { linksMouseHoverStyle = value; }
        }

        public AlfaValueControlDef ValueControlDef
        {
            get { return valueControlDef; }
            set { valueControlDef = value; }
        }

        public bool AllowWildCard
        {
            get { return bWildCard; }
            set { bWildCard = value; }
        }

        public bool CanPrint
        {
            get { return bCanPrint; }
            set { bCanPrint = value; }
        }

        [JsonIgnore]
        public bool InsertBreakAfter
        {
            get { return bInserBreakAfter; }
            set { bInserBreakAfter = value; }
        }

        /// <summary>
        /// The ValueControlDefFor setters all write the same valueControlDef, then blank the parts
        /// the named use doesn't need, mutating the object passed in. This one clears the query,
        /// indicator, picture and message and keeps the property settings.
        /// </summary>
        [JsonIgnore]
        public AlfaValueControlDef ValueControlDefForProperty
        {
            get { return valueControlDef; }
            set
            {
                valueControlDef = value;
                if (value != null)
                {
                    valueControlDef.Sql = "";
                    valueControlDef.IndicatorType = "";
                    valueControlDef.Picture = "";
                    valueControlDef.Message = "";
                }
            }
        }

        /// <summary>
        /// For a dynamic web link, the query, indicator, picture, message, property name and both
        /// property lists are emptied.
        /// </summary>
        [JsonIgnore]
        public AlfaValueControlDef ValueControlDefForDynamicWebLink
        {
            get { return valueControlDef; }
            set
            {
                valueControlDef = value;
                if (value != null)
                {
                    valueControlDef.Sql = "";
                    valueControlDef.IndicatorType = "";
                    valueControlDef.Picture = "";
                    valueControlDef.Message = "";
                    valueControlDef.PropName = "";
                    valueControlDef.ShowProps = "";
                    valueControlDef.SortProps = "";
                }
            }
        }

        /// <summary>
        /// Clears every query, property and display field listed and forces the display style to
        /// Url.
        /// </summary>
        [JsonIgnore]
        public AlfaValueControlDef ValueControlDefForPersonanInfo
        {
            get { return valueControlDef; }
            set
            {
                valueControlDef = value;
                if (value != null)
                {
                    valueControlDef.PropName = "";
                    valueControlDef.ShowProps = "";
                    valueControlDef.SortProps = "";
                    valueControlDef.IndicatorType = "";
                    valueControlDef.Picture = "";
                    valueControlDef.Message = "";
                    valueControlDef.Sql = "";
                    valueControlDef.DisplayStyle = ValueDisplayStyle.Url;
                }
            }
        }

        /// <summary>
        /// Keeps the query and clears the property, indicator, picture and message parts.
        /// </summary>
        [JsonIgnore]
        public AlfaValueControlDef ValueControlDefForQuery
        {
            get { return valueControlDef; }
            set
            {
                valueControlDef = value;
                if (value != null)
                {
                    valueControlDef.PropName = "";
                    valueControlDef.ShowProps = "";
                    valueControlDef.SortProps = "";
                    valueControlDef.IndicatorType = "";
                    valueControlDef.Picture = "";
                    valueControlDef.Message = "";
                }
            }
        }

        /// <summary>
        /// Keeps the indicator type and clears the property, query, picture and message parts.
        /// </summary>
        [JsonIgnore]
        public AlfaValueControlDef ValueControlDefForIndicator
        {
            get { return valueControlDef; }
            set
            {
                valueControlDef = value;
                if (value != null)
                {
                    valueControlDef.PropName = "";
                    valueControlDef.ShowProps = "";
                    valueControlDef.SortProps = "";
                    valueControlDef.Sql = "";
                    valueControlDef.Picture = "";
                    valueControlDef.Message = "";
                }
            }
        }

        /// <summary>
        /// Clears only the property and indicator parts; query, picture and message stay.
        /// </summary>
        [JsonIgnore]
        public AlfaValueControlDef ValueControlDefForCheckEntry
        {
            get { return valueControlDef; }
            set
            {
                valueControlDef = value;
                if (value != null)
                {
                    valueControlDef.PropName = "";
                    valueControlDef.ShowProps = "";
                    valueControlDef.SortProps = "";
                    valueControlDef.IndicatorType = "";
                }
            }
        }

        public PictureDef PictDef
        {
            get { return pictDef; }
            set { pictDef = value; }
        }

        public BackgroundPictureDef BackgroundPictDef
        {
            get { return backgroundPictDef; }
            set { backgroundPictDef = value; }
        }

        public GuideViewLinkDef LinkDef
        {
            get { return linkDef; }
            set { linkDef = value; }
        }

        /// <summary>
        /// Walks the subtree, records the Source of every View subtype control in aStack, and
        /// throws when a source is already recorded. Entries are never removed, so two sibling
        /// controls showing the same view source also throw, and a table reused across calls keeps
        /// its earlier entries.
        /// </summary>
        public void CheckRecursion(Hashtable aStack)
        {
            if (subType == "View" && !string.IsNullOrEmpty(source))
            {
                if (aStack.ContainsKey(source))
                    throw new Exception(string.Format("Recursion has been found in view definition: {0}", Source));
                aStack[source] = 1;
            }

            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].CheckRecursion(aStack);
            }
        }

        public float ZoomFactor
        {
            get { return zoomFactor; }
            set { zoomFactor = value; }
        }

        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public string VisibilityRules
        {
            get { return visibilityRules; }
            set { visibilityRules = value; }
        }

        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>
        /// Maps one bit of panelToolbar. Setting true ORs Collapse in and false masks it out,
        /// leaving the other buttons alone. Starting from None, setting Collapsable and
        /// HasClearButton gives 1 | 4 = 5 and makes HasPanelToolbar true.
        /// </summary>
        [JsonIgnore]
        public bool Collapsable
        {
            get { return panelToolbar.HasFlag(PanelToolbarButtons.Collapse); }
            set
            {
                if (value)
                    panelToolbar |= PanelToolbarButtons.Collapse;
                else
                    panelToolbar &= ~PanelToolbarButtons.Collapse;
            }
        }

        [JsonIgnore]
        public bool HasSummaryButton
        {
            get { return panelToolbar.HasFlag(PanelToolbarButtons.ShowSummary); }
            set
            {
                if (value)
                    panelToolbar |= PanelToolbarButtons.ShowSummary;
                else
                    panelToolbar &= ~PanelToolbarButtons.ShowSummary;
            }
        }

        [JsonIgnore]
        public bool HasClearButton
        {
            get { return panelToolbar.HasFlag(PanelToolbarButtons.ClearValues); }
            set
            {
                if (value)
                    panelToolbar |= PanelToolbarButtons.ClearValues;
                else
                    panelToolbar &= ~PanelToolbarButtons.ClearValues;
            }
        }

        [JsonIgnore]
        public bool HasPanelToolbar
        {
            get { return panelToolbar != PanelToolbarButtons.None; }
        }

        /// <summary>
        /// The getter reports false on read-only controls, but the stored flag is kept. WriteXml
        /// writes the stored value, so clearing ReadOnly brings the flag back.
        /// </summary>
        public bool EnableLookAheadTyping
        {
            get { return bEnableLookAheadTyping && !ReadOnly; }
            set { bEnableLookAheadTyping = value; }
        }

        public bool AllowClearValue
        {
            get { return bAllowClearValue; }
            set { bAllowClearValue = value; }
        }

        public bool SummaryRelevant
        {
            get { return bSummaryRelevant; }
            set { bSummaryRelevant = value; }
        }

        public string CustomAttribute
        {
            get { return customAttribute; }
            set { customAttribute = value; }
        }

        /// <summary>
        /// Trims the text and validates it through ParseTableLayout before storing it, so an
        /// invalid layout throws and leaves the old value. A null value throws on Trim. ReadXml
        /// assigns the field directly and skips this check.
        /// </summary>
        public string TableLayout
        {
            get { return tableLayout; }
            set
            {
                string trimmed = value.Trim();
                ParseTableLayout(trimmed);
                tableLayout = trimmed;
            }
        }

        public bool IsExpanded
        {
            get { return bExpanded; }
            set { bExpanded = value; }
        }

        /// <summary>
        /// True for every type except the listed trees, browsers, buttons, tabs, text, pages and
        /// containers. Presentation is excluded unless its subtype is DataSet.
        /// </summary>
        public static bool CanBeSummaryRelevant(AlfaControlDef aControlDef)
        {
            return (aControlDef.Type == "Presentation" && aControlDef.SubType == "DataSet")
                || (aControlDef.Type != "TreeDiagram"
                    && aControlDef.Type != "Browser"
                    && aControlDef.Type != "Button"
                    && aControlDef.Type != "Tab"
                    && aControlDef.Type != "StaticText"
                    && aControlDef.Type != "Page"
                    && aControlDef.Type != "Panel"
                    && aControlDef.Type != "GroupBox"
                    && aControlDef.Type != "Presentation");
        }

        /// <summary>
        /// Returns false for the listed input, picture, icon, group and button types, and true for
        /// any other type string, including unknown ones.
        /// </summary>
        public static bool CanUseOwnStyle(AlfaControlDef aControlDef)
        {
            return aControlDef.Type != "CheckedComboBox"
                && aControlDef.Type != "Button"
                && aControlDef.Type != "CheckBox"
                && aControlDef.Type != "EditableComboBox"
                && aControlDef.Type != "CheckedListBox"
                && aControlDef.Type != "CheckedReorderControl"
                && aControlDef.Type != "ComboBox"
                && aControlDef.Type != "Edit"
                && aControlDef.Type != "Icon"
                && aControlDef.Type != "Picture"
                && aControlDef.Type != "EditSearch"
                && aControlDef.Type != "RoleEditSearch"
                && aControlDef.Type != "TimePicker"
                && aControlDef.Type != "FileSelector"
                && aControlDef.Type != "GroupBox"
                && aControlDef.Type != "ListBox"
                && aControlDef.Type != "Memo"
                && aControlDef.Type != "RadioButtonGroup"
                && aControlDef.Type != "ReorderControl"
                && aControlDef.Type != "Slider";
        }

        /// <summary>
        /// Reads "rowsxcolumns" and returns a Size whose width is the column count and height the
        /// row count: "2x3" gives 2 rows and 3 columns, so Size(3, 2). Null or empty text means a
        /// single cell, Size(1, 1). A part count other than two, a non-integer part or a count
        /// below one throws.
        /// </summary>
        public static Size ParseTableLayout(string aStr)
        {
            if (string.IsNullOrEmpty(aStr))
                return new Size(1, 1);

            AlfaStrArray parts = new AlfaStrArray(aStr, 'x');
            if (parts.Count != 2)
                throw new Exception("Invalid table layout format. Must be for example 2x3 - 2 rows and 3 columns");

            int rows = int.Parse(parts[0]);
            int columns = int.Parse(parts[1]);
            if (rows < 1 || columns < 1)
                throw new Exception("Invalid table layout values. Rows/Columns number must be greater than 1.");

            return new Size(columns, rows);
        }

        /// <summary>
        /// Only GroupBox, Presentation and Panel qualify.
        /// </summary>
        public static bool CanUseGUISchemeCommonContainerSkin(string aType)
        {
            bool canUse = false;
            if (aType == "GroupBox" || aType == "Presentation" || aType == "Panel")
                canUse = true;
            return canUse;
        }

        /// <summary>
        /// Matches FlowPanel and TableLayoutPanel. WriteXml calls it with the control's Type to
        /// decide whether to write IgnoreGUISchemeCommonContainerSkin.
        /// </summary>
        public static bool IsEligableGUISchemeSkinnedContainer(string aCtrlStyle)
        {
            return aCtrlStyle == "FlowPanel" || aCtrlStyle == "TableLayoutPanel";
        }

        public int RowIndex
        {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        public int ColIndex
        {
            get { return colIndex; }
            set { colIndex = value; }
        }

        public int ColSpan
        {
            get { return colSpan; }
            set { colSpan = value; }
        }

        public int RowSpan
        {
            get { return rowSpan; }
            set { rowSpan = value; }
        }

        public int MinItemWidth
        {
            get { return minItemWidth; }
            set { minItemWidth = value; }
        }

        public int MaxItemWidth
        {
            get { return maxItemWidth; }
            set { maxItemWidth = value; }
        }

        public bool HasCaptionFrame
        {
            get { return bHasCaptionFrame; }
            set { bHasCaptionFrame = value; }
        }

        public ButtonOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// Parses case-insensitively, so "navigate" sets Navigate. Text that names no member throws
        /// ArgumentException instead of keeping the old operation.
        /// </summary>
        [JsonIgnore]
        public string OperationAsString
        {
            get { return Enum.GetName(typeof(ButtonOperation), operation); }
            set { operation = (ButtonOperation)Enum.Parse(typeof(ButtonOperation), value, true); }
        }

        public string ContextClass
        {
            get { return contextClass; }
            set { contextClass = value; }
        }

        public AlfaStrArray MasterNames
        {
            get { return masterNames; }
            set { masterNames = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        public string SqlParamName
        {
            get { return sqlParamName; }
            set { sqlParamName = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool DefaultButton
        {
            get { return bDefaultButton; }
            set { bDefaultButton = value; }
        }

        public string SubType
        {
            get { return subType; }
            set { subType = value; }
        }

        /// <summary>
        /// Interprets the subtype string as a button kind. Enum.TryParse is case-sensitive here and
        /// also accepts numeric text such as "4" for Next; anything else, including an empty
        /// subtype, yields None.
        /// </summary>
        [JsonIgnore]
        public ButtonSubTypes SubType_Button
        {
            get
            {
                if (Enum.TryParse<ButtonSubTypes>(subType, out var buttonSubType))
                    return buttonSubType;
                return ButtonSubTypes.None;
            }
        }

        public string PropertyName
        {
            get { return propName; }
            set { propName = value; }
        }

        /// <summary>
        /// Next, Previous and ADIF_Button count as special; every other kind, None included, does
        /// not.
        /// </summary>
        [JsonIgnore]
        public bool IsSpecialButton
        {
            get
            {
                ButtonSubTypes buttonSubType = SubType_Button;
                return buttonSubType == ButtonSubTypes.Next
                    || buttonSubType == ButtonSubTypes.Previous
                    || buttonSubType == ButtonSubTypes.ADIF_Button;
            }
        }

        /// <summary>
        /// Replaces propName on this control and on every descendant that uses oldPropName. The
        /// loop doesn't stop at the first hit, and the result is true when any control in the
        /// subtree changed.
        /// </summary>
        internal bool RenameProperty(string oldPropName, string newPropName)
        {
            bool renamed = false;
            if (propName == oldPropName)
            {
                propName = newPropName;
                renamed = true;
            }

            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].RenameProperty(oldPropName, newPropName))
                    renamed = true;
            }
            return renamed;
        }

        /// <summary>
        /// Removes aCtrl from this subtree by reference. Children are scanned from last to first,
        /// and each child that isn't aCtrl is searched recursively before the next one. The method
        /// returns as soon as aCtrl is found as a direct child of the control being scanned.
        /// </summary>
        public void RemoveControl(AlfaControlDef aCtrl)
        {
            for (int i = controls.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(controls[i], aCtrl))
                {
                    controls.RemoveAt(i);
                    return;
                }
                controls[i].RemoveControl(aCtrl);
            }
        }

        public string Rights
        {
            get { return rights; }
            set { rights = value; }
        }

        public PropPresence Presence
        {
            get { return presence; }
            set { presence = value; }
        }

        public bool RangeValuesTranslatable
        {
            get { return rangeValuesTranslatable; }
            set { rangeValuesTranslatable = value; }
        }

        /// <summary>
        /// Unlike the XML reader, this parse is case-sensitive. Unknown or null text is logged at
        /// debug level and falls back to None instead of throwing.
        /// </summary>
        [JsonIgnore]
        public string PresenceAsString
        {
            get { return presence.ToString(); }
            set
            {
                try
                {
                    presence = (PropPresence)Enum.Parse(typeof(PropPresence), value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                    presence = PropPresence.None;
                }
            }
        }

        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }

        public string ValidatorMessage
        {
            get { return validatorMessage; }
            set { validatorMessage = value; }
        }

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Another name for source, used where the source holds HTML. Assigning either changes
        /// both.
        /// </summary>
        [JsonIgnore]
        public string HtmlSource
        {
            get { return source; }
            set { source = value; }
        }

        public string Dock
        {
            get { return dock; }
            set { dock = value; }
        }

        public string Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        public string Border
        {
            get { return border; }
            set { border = value; }
        }

        /// <summary>
        /// BgColor, FgColor and Font read and write through style, so they follow whichever style
        /// object is current after Set or ReadXml replace it.
        /// </summary>
        [JsonIgnore]
        public Color BgColor
        {
            get { return style.BgColor; }
            set { style.BgColor = value; }
        }

        [JsonIgnore]
        public Color FgColor
        {
            get { return style.Font.Color; }
            set { style.Font.Color = value; }
        }

        public string Anchors
        {
            get { return anchors; }
            set { anchors = value; }
        }

        public string HelpIndex
        {
            get { return helpIndex; }
            set { helpIndex = value; }
        }

        public string AutomatedHelpIndex
        {
            get { return automatedHelpIndex; }
            set { automatedHelpIndex = value; }
        }

        public string Validator
        {
            get { return validator; }
            set { validator = value; }
        }

        /// <summary>
        /// Written by WriteXml as the enum name only when it differs from the enum's zero value.
        /// ChangeValueTypeToArray and ChangeValueTypeToScalar switch it between scalar and array
        /// forms.
        /// </summary>
        public AlfaValueType ValueType
        {
            get { return valueType; }
            set { valueType = value; }
        }

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int TabIndex
        {
            get { return tabIndex; }
            set { tabIndex = value; }
        }

        public bool Submit
        {
            get { return bSubmit; }
            set { bSubmit = value; }
        }

        public bool MultiSelect
        {
            get { return bMultiSelect; }
            set { bMultiSelect = value; }
        }

        public bool RefreshOnSubmit
        {
            get { return bRefreshOnSubmit; }
            set { bRefreshOnSubmit = value; }
        }

        public bool AutoSize
        {
            get { return bAutoSize; }
            set { bAutoSize = value; }
        }

        public bool ReadOnly
        {
            get { return bReadOnly; }
            set { bReadOnly = value; }
        }

        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }

        /// <summary>
        /// ReadXml reads EditAfterCreate and SelfDuplicate, but WriteXml doesn't write them and Set
        /// doesn't copy them.
        /// </summary>
        [JsonIgnore]
        public bool EditAfterCreate
        {
            get { return bEditAfterCreate; }
            set { bEditAfterCreate = value; }
        }

        [JsonIgnore]
        public bool SelfDuplicate
        {
            get { return bSelfDuplicate; }
            set { bSelfDuplicate = value; }
        }

        public string ImageProperties
        {
            get { return imageProps; }
            set { imageProps = value; }
        }

        public string SortProperties
        {
            get { return sortProps; }
            set { sortProps = value; }
        }

        public string Range
        {
            get { return range; }
            set { range = value; }
        }

        /// <summary>
        /// Aliases of range, like RangeAsAQLQuery below. The range is also the query GetQueryInfo
        /// reports for SqlEnum controls.
        /// </summary>
        [JsonIgnore]
        public string RangeAsNativeQuery
        {
            get { return range; }
            set { range = value; }
        }

        [JsonIgnore]
        public string RangeAsAQLQuery
        {
            get { return range; }
            set { range = value; }
        }

        /// <summary>
        /// An empty or null value on a RoleEditSearch control is replaced by
        /// default_RoleEditorSearch_ObjectSelector. The check uses the current type, so Type must
        /// be set first. ReadXml writes the field directly and keeps an empty selector.
        /// </summary>
        public string ObjectSelector
        {
            get { return objectSelector; }
            set
            {
                objectSelector = value;
                if (string.IsNullOrEmpty(objectSelector) && type == "RoleEditSearch")
                    objectSelector = default_RoleEditorSearch_ObjectSelector;
            }
        }

        public string RoleType
        {
            get { return roleType; }
            set { roleType = value; }
        }

        /// <summary>
        /// Only a getter is exposed, but the array itself is mutable. Set and ReadXml clear it in
        /// place rather than replacing it.
        /// </summary>
        public AlfaControlDefArray Controls
        {
            get { return controls; }
        }

        public AlfaMethodArray Methods
        {
            get { return methods; }
            set { methods = value; }
        }

        [JsonIgnore]
        public TextAttributes Font
        {
            get { return style.Font; }
            set { style.Font = value; }
        }

        public string JavaScript
        {
            get { return javaScript; }
            set { javaScript = value; }
        }

        public bool UseHeightAsMaxHeight
        {
            get { return bUseHeightAsMaxHeight; }
            set { bUseHeightAsMaxHeight = value; }
        }

        public bool IgnoreGUISchemeCommonContainerSkin
        {
            get { return bIgnoreGUISchemeCommonContainerSkin; }
            set { bIgnoreGUISchemeCommonContainerSkin = value; }
        }

        public bool UseMultiEditSearch
        {
            get { return bUseMultiEditSearch; }
            set { bUseMultiEditSearch = value; }
        }

        public bool AdvancedDetailsPanel
        {
            get { return bAdvancedDetailsPanel; }
            set { bAdvancedDetailsPanel = value; }
        }

        /// <summary>
        /// True for GVText and WidgetText, and for StaticText only when UseStyle is set.
        /// </summary>
        [JsonIgnore]
        public bool UseDesignFontSize
        {
            get { return type == "GVText" || type == "WidgetText" || (type == "StaticText" && UseStyle); }
        }

        /// <summary>
        /// Delegates to AlfaMethodArray.FindByType and returns null when this control has no method
        /// array. Only this control's own methods are searched.
        /// </summary>
        public AlfaMethod FindMethodByType(string aMethodType)
        {
            if (methods == null)
                return null;
            return methods.FindByType(aMethodType);
        }

        /// <summary>
        /// Appends every method whose Type equals aMethodType exactly to the caller's array without
        /// clearing it. Children's methods are not searched.
        /// </summary>
        public void FindMethodsByType(string aMethodType, AlfaMethodArray array)
        {
            if (methods == null)
                return;

            for (int i = 0; i < methods.Count; i++)
            {
                if (methods[i].Type == aMethodType)
                    array.Add(methods[i]);
            }
        }

        /// <summary>
        /// Depth-first pre-order search by exact name, starting with this control. The first match
        /// wins, so a duplicate name in an earlier branch hides later ones.
        /// </summary>
        public AlfaControlDef FindControl(string aName)
        {
            if (name == aName)
                return this;
            if (controls == null)
                return null;

            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef found = controls[i].FindControl(aName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The same pre-order search as FindControl, matching on type with ordinal string equality.
        /// </summary>
        public AlfaControlDef FindControlByType(string aType)
        {
            if (type.Equals(aType))
                return this;
            if (controls == null)
                return null;

            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef found = controls[i].FindControlByType(aType);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Prefixes every name in the subtree with aPrefix and an underscore, keeping the old name
        /// in OriginalName and, when sqlParamName is empty, in sqlParamName too. Prefix "P1" turns
        /// "Edit1" into "P1_Edit1" and sets aHash["Edit1"] = "P1_Edit1". A second call prefixes
        /// again and overwrites OriginalName with the already prefixed name.
        /// </summary>
        public void GenerateControlName(string aPrefix, Hashtable aHash)
        {
            OriginalName = name;
            if (string.IsNullOrEmpty(sqlParamName))
                sqlParamName = name;

            string newName = aPrefix + "_" + name;
            aHash[name] = newName;
            name = newName;

            if (controls == null)
                return;

            for (int i = 0; i < controls.Count; i++)
                controls[i].GenerateControlName(aPrefix, aHash);
        }

        /// <summary>
        /// Falls back to Name when OriginalName is null, empty or whitespace, as it is before
        /// GenerateControlName has run.
        /// </summary>
        public string GetControlOriginalName()
        {
            if (!string.IsNullOrWhiteSpace(OriginalName))
                return OriginalName;
            return Name;
        }

        /// <summary>
        /// Splits source at ':' and returns the number of parts: "Lib:Main" sets aStr1 to "Lib" and
        /// aStr2 to "Main" and returns 2. A ref argument without a matching part keeps its incoming
        /// value, and parts beyond the second are only counted.
        /// </summary>
        public int GetSource(ref string aStr1, ref string aStr2)
        {
            AlfaStrArray parts = new AlfaStrArray();
            parts.Set(source, ':');
            if (parts.Count > 0)
                aStr1 = parts[0];
            if (parts.Count > 1)
                aStr2 = parts[1];
            return parts.Count;
        }

        /// <summary>
        /// Checks direct children only. Because the default Dock is "None", every child whose Dock
        /// was not set to an empty string is returned.
        /// </summary>
        public AlfaControlDefArray GetDockControls()
        {
            AlfaControlDefArray result = new AlfaControlDefArray();
            if (controls == null)
                return result;

            for (int i = 0; i < controls.Count; i++)
            {
                if (controls[i].Dock != "")
                    result.Add(controls[i]);
            }
            return result;
        }

        /// <summary>
        /// Setting false resets operation to the enum's zero value, even if it held something other
        /// than Tree_Rescan.
        /// </summary>
        [JsonIgnore]
        public bool TreeRescan
        {
            get { return operation == ButtonOperation.Tree_Rescan; }
            set { operation = value ? ButtonOperation.Tree_Rescan : default(ButtonOperation); }
        }

        [JsonIgnore]
        public bool CanFocus
        {
            get
            {
                if (type == "Line" || type == "StaticText" || type == "UserItem")
                    return false;
                return true;
            }
        }

        /// <summary>
        /// A fixed list of selection, button, search, tab and presentation types. Every other type,
        /// including Edit and Memo, reports false.
        /// </summary>
        [JsonIgnore]
        public bool CanBeSubmited
        {
            get
            {
                if (type == "ComboBox" || type == "ListBox" || type == "CheckedListBox" || type == "CheckedComboBox"
                    || type == "CharacterControl" || type == "Button" || type == "TreeDiagram" || type == "Browser"
                    || type == "RoleEditSearch" || type == "EditSearch" || type == "FileSelector" || type == "SimpleTab"
                    || type == "Presentation" || type == "RadioButtonGroup" || type == "Slider")
                {
                    return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsTableLayoutPanel
        {
            get { return type.Equals("TableLayoutPanel"); }
        }

        /// <summary>
        /// Unlike CanUseGUISchemeCommonContainerSkin, this includes TableLayoutPanel, FlowPanel and
        /// Page and excludes Presentation.
        /// </summary>
        [JsonIgnore]
        public bool IsContainerControl
        {
            get
            {
                if (type.Equals("Panel") || type.Equals("TableLayoutPanel") || type.Equals("FlowPanel")
                    || type.Equals("Page") || type.Equals("GroupBox"))
                {
                    return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsExternalHtmlControl
        {
            get { return subType == "ExternalHtml"; }
        }

        /// <summary>
        /// True for both the single and the array reference value types.
        /// </summary>
        [JsonIgnore]
        public bool IsReferenceControl
        {
            get
            {
                if (valueType == AlfaValueType.Reference || valueType == AlfaValueType.ReferenceArray)
                    return true;
                return false;
            }
        }

        [JsonIgnore]
        public bool CanHaveProperty
        {
            get { return true; }
        }

        /// <summary>
        /// Excludes tabs, pages, buttons, HTML, diagrams, user items, lines, check boxes and group
        /// boxes; any other type string can have colour.
        /// </summary>
        [JsonIgnore]
        public bool CanHaveColor
        {
            get
            {
                if (type != "Tab" && type != "Page" && type != "Button" && type != "Html" && type != "Diagram"
                    && type != "UserItem" && type != "Line" && type != "CheckBox" && type != "GroupBox")
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds this control with the path of its ancestors, then recurses with this control
        /// appended as Type:Name, separated by dots. A root Panel "Main" gets "", its child Edit
        /// "E1" gets "Panel:Main", and a grandchild under E1 gets "Panel:Main.Edit:E1".
        /// </summary>
        public void GetAllControlsWithPath(List<Tuple<AlfaControlDef, string>> tmp, string path = "")
        {
            tmp.Add(new Tuple<AlfaControlDef, string>(this, path));
            if (controls != null)
            {
                if (!string.IsNullOrEmpty(path))
                    path += ".";
                path = path + Type + ":" + Name;

                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetAllControlsWithPath(tmp, path);
            }
        }

        /// <summary>
        /// Pre-order flattening into the caller's array, this control first. GetAllControlsAsList
        /// below does the same into a List.
        /// </summary>
        public void GetAllControls(AlfaControlDefArray tmp)
        {
            tmp.Add(this);
            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetAllControls(tmp);
            }
        }

        public void GetAllControlsAsList(List<AlfaControlDef> tmp)
        {
            tmp.Add(this);
            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetAllControlsAsList(tmp);
            }
        }

        /// <summary>
        /// True when this control or any descendant has Type FlowPanel. Direct children are checked
        /// first; if none matches, a breadth-first queue seeded with them, so they are checked
        /// again, walks the rest of the tree.
        /// </summary>
        public bool HasFlowPanel()
        {
            bool found = false;
            if (Type == "FlowPanel")
            {
                found = true;
            }
            else
            {
                List<AlfaControlDef> pending = new List<AlfaControlDef>();
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef child = controls[i];
                    if (child.Type == "FlowPanel")
                    {
                        found = true;
                        break;
                    }
                    pending.Add(child);
                }

                if (!found)
                {
                    while (pending.Count > 0)
                    {
                        AlfaControlDef current = pending[0];
                        pending.RemoveAt(0);
                        if (current.Type == "FlowPanel")
                        {
                            found = true;
                            break;
                        }
                        for (int i = 0; i < current.controls.Count; i++)
                            pending.Add(current.controls[i]);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Collects every control in the subtree whose Type equals aType, in pre-order, appending
        /// to the caller's array.
        /// </summary>
        public void GetControlsByType(AlfaControlDefArray tmp, string aType)
        {
            if (Type == aType)
                tmp.Add(this);

            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].GetControlsByType(tmp, aType);
            }
        }

        /// <summary>
        /// Fills this instance from the current element: attributes first, then legacy upgrades,
        /// then nested elements through ReadChildElement until this element's end tag. Only
        /// methods, children and the three condition slots are reset beforehand. Reading into a
        /// used instance keeps its old values for any attribute the element omits.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Colours and font are collected in locals and applied in the finally block, after any
            // ControlStyle child has replaced style. This way the attribute colours and the Font
            // element win over those inside ControlStyle.
            Color backColor = Color.Empty;
            Color foreColor = Color.Empty;
            TextAttributes font = null;
            // Assigning through the properties stamps the fresh usages with their condition types.
            VisibilityConditions = new ExecutionObjectUseArray();
            ReadOnlyCondition = new AlfaExecObjectUsage();
            PresenceCondition = new AlfaExecObjectUsage();
            // Starts at this instance's version (2 by default), which the upgrade checks below
            // then use when the element has no Version attribute.
            int fileVersion = version;
            // Nullable, so the rich-text flag is applied only when present, and only after all
            // attributes have set the type fields it depends on.
            bool? richTextCapable = null;

            try
            {
                methods?.Clear();
                controls.Clear();

                // Attributes are matched by exact name, and unknown ones are ignored. A value
                // parsed with XmlConvert or Enum.Parse outside a try block throws out of ReadXml
                // on bad text, while the guarded cases log and keep the previous value.
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    switch (reader.Name)
                    {
                        case "Name":
                            name = reader.Value;
                            break;
                        case "Type":
                            type = reader.Value;
                            break;
                        case "Version":
                            fileVersion = XmlConvert.ToInt32(reader.Value);
                            break;
                        // The subtype EmbededHtml is stored as EmbeddedHtml.
                        case "SubType":
                            subType = reader.Value;
                            if (subType.Equals("EmbededHtml"))
                                subType = "EmbeddedHtml";
                            break;
                        case "RangeValuesTranslatable":
                            rangeValuesTranslatable = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "Caption":
                            caption = reader.Value;
                            break;
                        case "Guid":
                            guid = reader.Value;
                            break;
                        case "Parameters":
                            parameters = reader.Value;
                            break;
                        case "SqlParamName":
                            sqlParamName = reader.Value;
                            break;
                        case "XmlDef":
                            xmlDef = reader.Value;
                            break;
                        case "Property":
                            propName = reader.Value;
                            break;
                        // Both attribute names fill the master list from a comma-separated value.
                        // WriteXml only ever writes Masters.
                        case "Masters":
                        case "Master":
                            masterNames = new AlfaStrArray(reader.Value, ',');
                            break;
                        case "Rights":
                            rights = reader.Value;
                            break;
                        case "Presence":
                            // Parsed case-insensitively. An unknown value throws, unlike
                            // PresenceAsString, which falls back to None.
                            presence = (PropPresence)Enum.Parse(typeof(PropPresence), reader.Value, true);
                            break;
                        case "ValueType":
                            valueType = (AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value, true);
                            break;
                        case "Hint":
                            hint = reader.Value;
                            break;
                        case "Source":
                            source = reader.Value;
                            break;
                        case "Dock":
                            dock = reader.Value;
                            break;
                        case "Alignment":
                            alignment = reader.Value;
                            break;
                        // Colours use HTML notation through ColorTranslator.FromHtml, for example
                        // "#FF0000". An unreadable colour is logged and left empty, and an empty
                        // colour means no override in the finally block.
                        case "BackColor":
                            try
                            {
                                backColor = ColorTranslator.FromHtml(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "ForeColor":
                            try
                            {
                                foreColor = ColorTranslator.FromHtml(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "Border":
                            border = reader.Value;
                            break;
                        case "Anchors":
                            anchors = reader.Value;
                            break;
                        case "Range":
                            range = reader.Value;
                            break;
                        case "ImageProperties":
                            imageProps = reader.Value;
                            break;
                        case "SortProperties":
                            sortProps = reader.Value;
                            break;
                        // AddSelector is accepted as another name for ObjectSelector. The field is
                        // set directly, so the RoleEditSearch default is not applied here.
                        case "ObjectSelector":
                        case "AddSelector":
                            objectSelector = reader.Value;
                            break;
                        case "RoleType":
                            roleType = reader.Value;
                            break;
                        case "HelpIndex":
                            helpIndex = reader.Value;
                            break;
                        case "AutomatedHelpIndex":
                            automatedHelpIndex = reader.Value;
                            break;
                        case "Submit":
                            bSubmit = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "MultiSelect":
                            bMultiSelect = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "AutoSize":
                            bAutoSize = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "ReadOnly":
                            bReadOnly = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "DefaultButton":
                            bDefaultButton = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "RefreshOnSubmit":
                            bRefreshOnSubmit = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "EditAfterCreate":
                            bEditAfterCreate = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "SelfDuplicate":
                            bSelfDuplicate = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "Visible":
                            bVisible = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "TabIndex":
                            TabIndex = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "X":
                            left = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "Y":
                            top = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "Width":
                            width = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "Height":
                            height = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "XmlObject":
                            xmlObject = reader.Value;
                            break;
                        // Sets only the Collapse bit of panelToolbar. A PanelToolbar attribute
                        // later in the same element replaces the whole set, Collapse included.
                        case "Collapsable":
                            Collapsable = XmlConvert.ToBoolean(reader.Value);
                            break;
                        // ExcludeRules and IncludeRules each merge their comma-separated names
                        // into visibilityRules through AlfaStrArray.Adjoin. A VisibilityRules
                        // attribute read after them replaces the merged text.
                        case "ExcludeRules":
                        {
                            AlfaStrArray existingRules = new AlfaStrArray(visibilityRules, ',');
                            AlfaStrArray newRules = new AlfaStrArray(reader.Value, ',');
                            existingRules.Adjoin(newRules);
                            visibilityRules = existingRules.ToCommaString();
                            break;
                        }
                        case "IncludeRules":
                        {
                            AlfaStrArray existingRules = new AlfaStrArray(visibilityRules, ',');
                            AlfaStrArray newRules = new AlfaStrArray(reader.Value, ',');
                            existingRules.Adjoin(newRules);
                            visibilityRules = existingRules.ToCommaString();
                            break;
                        }
                        case "VisibilityRules":
                            visibilityRules = reader.Value;
                            break;
                        case "Validator":
                            validator = reader.Value;
                            break;
                        case "ValidatorMessage":
                            validatorMessage = reader.Value;
                            break;
                        case "Accessibility":
                            accessibility = AccessibilityUtils.Parse(reader.Value);
                            break;
                        case "Visibility":
                            visibility = VisibilityUtils.Parse(reader.Value);
                            break;
                        case "CustomAttribute":
                            customAttribute = reader.Value;
                            break;
                        case "Operation":
                            try
                            {
                                operation = (ButtonOperation)Enum.Parse(typeof(ButtonOperation), reader.Value, true);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "ContextClass":
                            contextClass = reader.Value;
                            break;
                        case "ZoomFactor":
                            // Parsed here, and formatted in WriteXml, with the same fixed culture
                            // 1033, so the decimal separator doesn't follow the machine's culture.
                            // WriteXml omits the attribute when the factor is 1.
                            zoomFactor = float.Parse(reader.Value, new CultureInfo(1033));
                            break;
                        case "Picture":
                            picture = reader.Value;
                            break;
                        case "InlineEdit":
                            bInlineEdit = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "WildCard":
                            bWildCard = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "CanPrint":
                            bCanPrint = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "UseHeightAsMaxHeight":
                            bUseHeightAsMaxHeight = XmlConvert.ToBoolean(reader.Value);
                            break;
                        // Three attribute names feed the same flag, and WriteXml writes only the
                        // last of them.
                        case "IgnoreGUISchemeCockpitStyle":
                        case "IgnoreGUISchemeCommonFlowPanelStyle":
                        case "IgnoreGUISchemeCommonContainerSkin":
                            bIgnoreGUISchemeCommonContainerSkin = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "UseMultiEditSearch":
                            bUseMultiEditSearch = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "AdvancedDetailsPanel":
                            bAdvancedDetailsPanel = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "JavaScript":
                            javaScript = reader.Value;
                            break;
                        case "HasCaptionFrame":
                            try
                            {
                                bHasCaptionFrame = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "PanelToolbar":
                            try
                            {
                                panelToolbar = (PanelToolbarButtons)Enum.Parse(typeof(PanelToolbarButtons), reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "SummaryRelevant":
                            bSummaryRelevant = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "AllowClearValue":
                            bAllowClearValue = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "EnableLookAheadTyping":
                            bEnableLookAheadTyping = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "InlineNavigation":
                            bInlineNavigation = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "UseStyle":
                            useStyle = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "OverrideStyle":
                            OverrideStyle = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "SaveInBookmark":
                            bSaveInBookmark = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "TableLayout":
                            tableLayout = reader.Value;
                            break;
                        case "Expanded":
                            bExpanded = XmlConvert.ToBoolean(reader.Value);
                            break;
                        case "ColumnIndex":
                            try
                            {
                                colIndex = XmlConvert.ToInt32(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "RowIndex":
                            try
                            {
                                rowIndex = XmlConvert.ToInt32(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "ColumnSpan":
                            try
                            {
                                colSpan = XmlConvert.ToInt32(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "RowSpan":
                            try
                            {
                                rowSpan = XmlConvert.ToInt32(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "MinItemWidth":
                            try
                            {
                                minItemWidth = XmlConvert.ToInt32(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "MaxItemWidth":
                            try
                            {
                                maxItemWidth = XmlConvert.ToInt32(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "FloatingContent":
                            try
                            {
                                bFloatingContent = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "Clear":
                            try
                            {
                                clear = (FloatClear)Enum.Parse(typeof(FloatClear), reader.Value, true);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "FloatStyle":
                            try
                            {
                                floatStyle = (Float)Enum.Parse(typeof(Float), reader.Value, true);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "BaseObjectQuery":
                            baseObjQuery = reader.Value;
                            break;
                        case "AcceptFiles":
                            acceptFiles = reader.Value;
                            break;
                        case "OldFilePicker":
                            try
                            {
                                bOldFilePicker = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        // Unlike the other guarded flags, a bad value here resets the flag to true
                        // instead of keeping the previous value.
                        case "DefaultSubmitButtonPosition":
                            try
                            {
                                bDefaultSubmitButtonPosition = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                bDefaultSubmitButtonPosition = true;
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        case "Placeholder":
                            placeholder = reader.Value;
                            break;
                        case "PrecedingItemMinHeight":
                            PrecedingItemMinHeight = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "SucceedingItemMinHeight":
                            SucceedingItemMinHeight = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "SplitterWidth":
                            SplitterWidth = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "SelectedClass":
                            SelectedClass = reader.Value;
                            break;
                        case "HasExportMenuBar":
                            try
                            {
                                HasExportMenuBar = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        // Only held in richTextCapable here; it is applied after the attribute
                        // loop, once the type fields are known.
                        case "IsRichTextCapable":
                            try
                            {
                                richTextCapable = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
                            }
                            break;
                        // These go through XmlSerializableUtils helpers with explicit fallbacks:
                        // CheckBox for the style, and true for every flag except HasFilter, which
                        // falls back to false.
                        case "CheckBoxStyle":
                            CheckBoxStyle = XmlSerializableUtils.GetEnum<CheckBoxStyle>(reader, "CheckBoxStyle", QuanoLix.CheckBoxStyle.CheckBox);
                            break;
                        case "CanReorder":
                            CanReorder = XmlSerializableUtils.GetBoolean(reader, "CanReorder", true);
                            break;
                        case "CanSearch":
                            CanSearch = XmlSerializableUtils.GetBoolean(reader, "CanSearch", true);
                            break;
                        case "HasBorder":
                            HasBorder = XmlSerializableUtils.GetBoolean(reader, "HasBorder", true);
                            break;
                        case "CanToggleAllSelection":
                            CanToggleAllSelection = XmlSerializableUtils.GetBoolean(reader, "CanToggleAllSelection", true);
                            break;
                        case "ShowColHeaders":
                            ShowColHeaders = XmlSerializableUtils.GetBoolean(reader, "ShowColHeaders", true);
                            break;
                        case "HasFilter":
                            HasFilter = XmlSerializableUtils.GetBoolean(reader, "HasFilter", false);
                            break;
                    }
                }

                // Must run before the type remapping below, because once these types become
                // Presentation the legacy list no longer matches. Only files with Version 0 get
                // RefreshOnSubmit forced on.
                if (fileVersion == 0)
                {
                    if (type == "AffinityMatrix" || type == "DataSet" || type == "Diagram" || type == "UserItem"
                        || type == "GanttDiagram" || type == "BookmarkDesktop" || type == "GalleryDiagram" || type == "Calendar")
                    {
                        RefreshOnSubmit = true;
                    }
                }

                // Legacy presentation kinds stored as Type move into SubType, and Type becomes
                // Presentation: Type "DataSet" reads back as Type "Presentation" with SubType
                // "DataSet", which GetPresentationType then maps.
                if (type == "AffinityMatrix" || type == "DataSet" || type == "Diagram" || type == "UserItem"
                    || type == "GanttDiagram" || type == "GalleryDiagram" || type == "BookmarkDesktop" || type == "Calendar")
                {
                    subType = type;
                    type = "Presentation";
                }

                // Version 1 TableLayoutPanel controls and all Tab controls are forced to fill
                // their parent, overriding any Dock attribute.
                if (fileVersion == 1 && type.Equals("TableLayoutPanel"))
                    dock = "Fill";

                if (type.Equals("Tab"))
                    dock = "Fill";

                // Applied through the setter, so the stored flag changes only if the control read
                // above is eligible.
                if (richTextCapable.HasValue)
                    IsRichTextCapable = richTextCapable.Value;

                // Returns to the element node to test for a self-closing tag, which has no
                // children or end tag to read.
                reader.MoveToElement();
                if (reader.IsEmptyElement)
                    return;

                // Every nested element goes to ReadChildElement, and the first EndElement reached
                // at this level ends the read. This relies on nested readers consuming up to their
                // own end tags.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            ReadChildElement(reader, ref font);
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Runs even when an attribute throws, so the colours and font read so far are
                // still applied.
                if (backColor != Color.Empty)
                    style.BgColor = backColor;
                if (foreColor != Color.Empty)
                    style.Font.Color = foreColor;
                if (font != null)
                    style.Font.Set(font);
                // Presentation controls from files older than version 70 that have no borders get
                // the same one-pixel frame and padding that SetDefaultFrame applies, coloured from
                // the current GUI scheme.
                if (fileVersion < 70 && style.HasEmptyBorders && type.Equals("Presentation"))
                {
                    style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
                    style.Padding = new AlfaPadding(1);
                }
            }
        }

        /// <summary>
        /// Handles one nested element by name; elements with other names are not read here. font is
        /// passed by ref so ReadXml's finally block can reapply it after a later ControlStyle.
        /// </summary>
        private void ReadChildElement(XmlReader reader, ref TextAttributes font)
        {
            switch (reader.Name)
            {
                // The method array is created on demand, because Set can leave it null.
                case "AlfaMethod":
                {
                    if (methods == null)
                        methods = new AlfaMethodArray();
                    AlfaMethod method = new AlfaMethod();
                    method.ReadXml(reader);
                    methods.Add(method);
                    break;
                }
                // A nested control element is read into a new child definition through a recursive
                // ReadXml and appended in document order.
                case XMLTAG:
                {
                    AlfaControlDef child = new AlfaControlDef();
                    child.ReadXml(reader);
                    controls.Add(child);
                    break;
                }
                case "Font":
                    font = new TextAttributes();
                    font.ReadXml(reader);
                    style.Font.Set(font);
                    break;
                case "ControlStyle":
                {
                    AlfaControlStyle controlStyle = new AlfaControlStyle();
                    controlStyle.ReadXml(reader);
                    // A font size of 8.25 in a stored style is raised to 9 on read.
                    if (controlStyle.Font.Size == 8.25f)
                        controlStyle.Font.Size = 9f;
                    // A style named lmh becomes the links mouse-hover style after
                    // SetLinkMouseHoverStyle processes it. A style with any other name replaces
                    // the main style object.
                    if (controlStyle.Name == "lmh")
                    {
                        AlfaControlStyle.SetLinkMouseHoverStyle(controlStyle);
                        linksMouseHoverStyle = controlStyle;
                    }
                    else
                    {
                        style = controlStyle;
                    }
                    break;
                }
                // When a ValueControl has no subtype yet and a non-empty value definition, the
                // subtype is inferred: a non-empty Sql gives "Query", otherwise a non-empty
                // indicator type gives "Indictor", otherwise "Property".
                case "ValueControl":
                    valueControlDef.ReadXml(reader);
                    if (type.Equals("ValueControl") && string.IsNullOrEmpty(subType) && !valueControlDef.IsEmpty)
                    {
                        subType = "Property";
                        if (!string.IsNullOrEmpty(valueControlDef.Sql))
                            subType = "Query";
                        else if (!string.IsNullOrEmpty(valueControlDef.IndicatorType))
                            subType = "Indictor";
                    }
                    break;
                case "GuideViewLinkDef":
                    linkDef.ReadXml(reader);
                    break;
                case "PictureDef":
                    pictDef.ReadXml(reader);
                    break;
                case "BackgroundPictureDef":
                    backgroundPictDef.ReadXml(reader);
                    break;
                case "WidgetPictureDef":
                    WidgetPictureDef.ReadXml(reader);
                    break;
                // Empty usages are dropped, and the rest are routed by their Type. Visibility
                // conditions are appended, read-only and presence conditions replace their slot,
                // and other types are ignored.
                case "ExecutionObjectUse":
                {
                    AlfaExecObjectUsage usage = new AlfaExecObjectUsage();
                    usage.ReadXml(reader);
                    if (!usage.IsEmpty)
                    {
                        if (usage.Type == "VisibilityCondition")
                            VisibilityConditions.Add(usage);
                        else if (usage.Type == "ReadOnlyCondition")
                            _readOnlyCond = usage;
                        else if (usage.Type == "PresenceCondition")
                            _presenceCond = usage;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the XMLTAG element. Name, Type, Version, RefreshOnSubmit, position, size,
        /// Accessibility, Visibility and a block of newer options are always written; most other
        /// attributes are written only when they differ from their defaults, and the reader then
        /// keeps the field defaults for the absent ones.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Type", type);
            // Writes this instance's version, not the version the element was read from.
            xmlWriter.WriteAttributeString("Version", XmlConvert.ToString(version));
            if (subType != "")
                xmlWriter.WriteAttributeString("SubType", subType);
            if (caption != "")
                xmlWriter.WriteAttributeString("Caption", caption);
            if (guid != "")
                xmlWriter.WriteAttributeString("Guid", guid);
            if (propName != "")
                xmlWriter.WriteAttributeString("Property", propName);
            if (masterNames.Count != 0)
                xmlWriter.WriteAttributeString("Masters", masterNames.ToCommaString());
            if (rights != "")
                xmlWriter.WriteAttributeString("Rights", rights);
            // Presence and ValueType are written as enum names, and only when they are not None or
            // the zero value respectively.
            if (presence != PropPresence.None)
                xmlWriter.WriteAttributeString("Presence", Enum.GetName(typeof(PropPresence), presence));
            if (valueType != default(AlfaValueType))
                xmlWriter.WriteAttributeString("ValueType", Enum.GetName(typeof(AlfaValueType), valueType));
            if (parameters != "")
                xmlWriter.WriteAttributeString("Parameters", parameters);
            if (!string.IsNullOrEmpty(sqlParamName))
                xmlWriter.WriteAttributeString("SqlParamName", sqlParamName);
            if (xmlDef != "")
                xmlWriter.WriteAttributeString("XmlDef", xmlDef);
            if (hint != "")
                xmlWriter.WriteAttributeString("Hint", hint);
            if (source != "")
                xmlWriter.WriteAttributeString("Source", source);
            if (dock != "")
                xmlWriter.WriteAttributeString("Dock", dock);
            if (alignment != "")
                xmlWriter.WriteAttributeString("Alignment", alignment);
            if (validator != "")
                xmlWriter.WriteAttributeString("Validator", validator);
            if (validatorMessage != "")
                xmlWriter.WriteAttributeString("ValidatorMessage", validatorMessage);
            if (border != "")
                xmlWriter.WriteAttributeString("Border", border);
            if (anchors != "")
                xmlWriter.WriteAttributeString("Anchors", anchors);
            if (range != "")
                xmlWriter.WriteAttributeString("Range", range);
            if (imageProps != "")
                xmlWriter.WriteAttributeString("ImageProperties", imageProps);
            if (sortProps != "")
                xmlWriter.WriteAttributeString("SortProperties", sortProps);
            if (objectSelector != "")
                xmlWriter.WriteAttributeString("ObjectSelector", objectSelector);
            if (roleType != "")
                xmlWriter.WriteAttributeString("RoleType", roleType);
            if (xmlObject != "")
                xmlWriter.WriteAttributeString("XmlObject", xmlObject);
            // Visible, CanPrint and SaveInBookmark default to true, so only false is written. The
            // other single flags in this list are written only when true.
            if (!bVisible)
                xmlWriter.WriteAttributeString("Visible", XmlConvert.ToString(bVisible));
            if (bSubmit)
                xmlWriter.WriteAttributeString("Submit", XmlConvert.ToString(bSubmit));
            if (bMultiSelect)
                xmlWriter.WriteAttributeString("MultiSelect", XmlConvert.ToString(bMultiSelect));
            if (AutoSize)
                xmlWriter.WriteAttributeString("AutoSize", XmlConvert.ToString(bAutoSize));
            if (bReadOnly)
                xmlWriter.WriteAttributeString("ReadOnly", XmlConvert.ToString(bReadOnly));
            if (bDefaultButton)
                xmlWriter.WriteAttributeString("DefaultButton", XmlConvert.ToString(bDefaultButton));
            // RefreshOnSubmit is always written, so an element written here carries its own value
            // instead of relying on the reader's defaults.
            xmlWriter.WriteAttributeString("RefreshOnSubmit", XmlConvert.ToString(bRefreshOnSubmit));
            if (tabIndex >= 0)
                xmlWriter.WriteAttributeString("TabIndex", XmlConvert.ToString(tabIndex));
            if (helpIndex != "")
                xmlWriter.WriteAttributeString("HelpIndex", helpIndex);
            if (automatedHelpIndex != "")
                xmlWriter.WriteAttributeString("AutomatedHelpIndex", automatedHelpIndex);
            xmlWriter.WriteAttributeString("X", XmlConvert.ToString(left));
            xmlWriter.WriteAttributeString("Y", XmlConvert.ToString(top));
            xmlWriter.WriteAttributeString("Width", XmlConvert.ToString(width));
            xmlWriter.WriteAttributeString("Height", XmlConvert.ToString(height));
            if (visibilityRules != "")
                xmlWriter.WriteAttributeString("VisibilityRules", visibilityRules);
            xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
            xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
            if (customAttribute != "")
                xmlWriter.WriteAttributeString("CustomAttribute", customAttribute);
            // Operation is written only for Anchor subtypes and buttons. Other controls read back
            // whatever operation the instance already holds, Navigate for a fresh one.
            if (subType.Equals("Anchor") || type.Equals("Button"))
                xmlWriter.WriteAttributeString("Operation", Enum.GetName(typeof(ButtonOperation), operation));
            if (contextClass != "")
                xmlWriter.WriteAttributeString("ContextClass", contextClass);
            if (zoomFactor != 1f)
                xmlWriter.WriteAttributeString("ZoomFactor", zoomFactor.ToString(new CultureInfo(1033)));
            if (picture != "")
                xmlWriter.WriteAttributeString("Picture", picture);
            if (bInlineEdit)
                xmlWriter.WriteAttributeString("InlineEdit", XmlConvert.ToString(bInlineEdit));
            if (javaScript != "")
                xmlWriter.WriteAttributeString("JavaScript", javaScript);
            if (bHasCaptionFrame)
                xmlWriter.WriteAttributeString("HasCaptionFrame", XmlConvert.ToString(bHasCaptionFrame));
            if (!bCanPrint)
                xmlWriter.WriteAttributeString("CanPrint", XmlConvert.ToString(bCanPrint));
            if (bUseHeightAsMaxHeight)
                xmlWriter.WriteAttributeString("UseHeightAsMaxHeight", XmlConvert.ToString(bUseHeightAsMaxHeight));
            // Written only for FlowPanel and TableLayoutPanel types, and only when false, since
            // true is the default.
            if (IsEligableGUISchemeSkinnedContainer(Type) && !bIgnoreGUISchemeCommonContainerSkin)
                xmlWriter.WriteAttributeString("IgnoreGUISchemeCommonContainerSkin", XmlConvert.ToString(bIgnoreGUISchemeCommonContainerSkin));
            if (bUseMultiEditSearch)
                xmlWriter.WriteAttributeString("UseMultiEditSearch", XmlConvert.ToString(bUseMultiEditSearch));
            // Written only when set and the control is a Panel docked fill; otherwise the flag is
            // left out of the saved element.
            if (bAdvancedDetailsPanel && CanBeAdvancedDetailsPanel(this))
                xmlWriter.WriteAttributeString("AdvancedDetailsPanel", XmlConvert.ToString(bAdvancedDetailsPanel));
            // Always written as flag names, such as "None" or "Collapse, ShowSummary", which
            // ReadXml parses back with Enum.Parse.
            xmlWriter.WriteAttributeString("PanelToolbar", panelToolbar.ToString());
            xmlWriter.WriteAttributeString("SummaryRelevant", XmlConvert.ToString(bSummaryRelevant));
            xmlWriter.WriteAttributeString("AllowClearValue", XmlConvert.ToString(bAllowClearValue));
            xmlWriter.WriteAttributeString("EnableLookAheadTyping", XmlConvert.ToString(bEnableLookAheadTyping));
            xmlWriter.WriteAttributeString("WildCard", XmlConvert.ToString(bWildCard));
            xmlWriter.WriteAttributeString("RangeValuesTranslatable", XmlConvert.ToString(rangeValuesTranslatable));
            if (tableLayout != "")
            {
                xmlWriter.WriteAttributeString("TableLayout", tableLayout);
                xmlWriter.WriteAttributeString("Expanded", XmlConvert.ToString(bExpanded));
            }
            if (colIndex != -1)
                xmlWriter.WriteAttributeString("ColumnIndex", XmlConvert.ToString(colIndex));
            if (rowIndex != -1)
                xmlWriter.WriteAttributeString("RowIndex", XmlConvert.ToString(rowIndex));
            if (colSpan != 1)
                xmlWriter.WriteAttributeString("ColumnSpan", XmlConvert.ToString(colSpan));
            if (rowSpan != 1)
                xmlWriter.WriteAttributeString("RowSpan", XmlConvert.ToString(rowSpan));
            if (minItemWidth != -1)
                xmlWriter.WriteAttributeString("MinItemWidth", XmlConvert.ToString(minItemWidth));
            if (maxItemWidth != -1)
                xmlWriter.WriteAttributeString("MaxItemWidth", XmlConvert.ToString(maxItemWidth));
            if (bFloatingContent)
                xmlWriter.WriteAttributeString("FloatingContent", XmlConvert.ToString(bFloatingContent));
            if (clear != FloatClear.None)
                xmlWriter.WriteAttributeString("Clear", clear.ToString());
            xmlWriter.WriteAttributeString("FloatStyle", floatStyle.ToString());
            xmlWriter.WriteAttributeString("InlineNavigation", XmlConvert.ToString(bInlineNavigation));
            if (useStyle)
                xmlWriter.WriteAttributeString("UseStyle", XmlConvert.ToString(useStyle));
            if (OverrideStyle)
                xmlWriter.WriteAttributeString("OverrideStyle", XmlConvert.ToString(OverrideStyle));
            if (!bSaveInBookmark)
                xmlWriter.WriteAttributeString("SaveInBookmark", XmlConvert.ToString(bSaveInBookmark));
            // These newer options are written even when empty or at their defaults.
            xmlWriter.WriteAttributeString("BaseObjectQuery", baseObjQuery);
            xmlWriter.WriteAttributeString("AcceptFiles", acceptFiles);
            xmlWriter.WriteAttributeString("OldFilePicker", XmlConvert.ToString(bOldFilePicker));
            xmlWriter.WriteAttributeString("DefaultSubmitButtonPosition", XmlConvert.ToString(bDefaultSubmitButtonPosition));
            xmlWriter.WriteAttributeString("Placeholder", placeholder);
            xmlWriter.WriteAttributeString("PrecedingItemMinHeight", XmlConvert.ToString(PrecedingItemMinHeight));
            xmlWriter.WriteAttributeString("SucceedingItemMinHeight", XmlConvert.ToString(SucceedingItemMinHeight));
            xmlWriter.WriteAttributeString("SplitterWidth", XmlConvert.ToString(SplitterWidth));
            xmlWriter.WriteAttributeString("SelectedClass", SelectedClass);

            // The switch options are written only for check box types with Switch style, and
            // HasFilter only for the two checked list types.
            if (IsCheckBoxType)
            {
                XmlSerializableUtils.WriteEnum(xmlWriter, "CheckBoxStyle", CheckBoxStyle);
                if (CheckBoxStyle == QuanoLix.CheckBoxStyle.Switch)
                {
                    XmlSerializableUtils.WriteBoolean(xmlWriter, "CanReorder", CanReorder);
                    XmlSerializableUtils.WriteBoolean(xmlWriter, "CanSearch", CanSearch);
                    XmlSerializableUtils.WriteBoolean(xmlWriter, "HasBorder", HasBorder);
                    XmlSerializableUtils.WriteBoolean(xmlWriter, "CanToggleAllSelection", CanToggleAllSelection);
                    XmlSerializableUtils.WriteBoolean(xmlWriter, "ShowColHeaders", ShowColHeaders);
                }
            }
            if (IsCheckBoxListType)
                XmlSerializableUtils.WriteBoolean(xmlWriter, "HasFilter", HasFilter);
            if (HasExportMenuBar)
                xmlWriter.WriteAttributeString("HasExportMenuBar", XmlConvert.ToString(HasExportMenuBar));
            // Writes the effective value, which for an eligible control is the stored flag.
            if (IsControlEligibleForRichTextCapability)
                xmlWriter.WriteAttributeString("IsRichTextCapable", XmlConvert.ToString(IsRichTextCapable));

            // Nested elements follow in a fixed order: main and hover styles, link and picture
            // definitions, the value control, conditions, methods, then child controls.
            // ReadChildElement accepts them in any order.
            if (style != null)
                style.WriteXml(xmlWriter);
            if (linksMouseHoverStyle != null)
                linksMouseHoverStyle.WriteXml(xmlWriter);
            if (!linkDef.IsEmpty)
                linkDef.WriteXml(xmlWriter);
            if (!pictDef.IsEmpty)
                pictDef.WriteXml(xmlWriter);
            if (!backgroundPictDef.IsEmpty)
                backgroundPictDef.WriteXml(xmlWriter);
            if (!WidgetPictureDef.IsEmpty)
                WidgetPictureDef.WriteXml(xmlWriter);
            if (valueControlDef != null && !valueControlDef.IsEmpty)
                valueControlDef.WriteXml(xmlWriter);

            // Every visibility usage is written, while empty read-only and presence usages are
            // skipped. ReadChildElement drops empty usages in any case.
            VisibilityConditions.ForEach(item => item.WriteXml(xmlWriter));
            if (ReadOnlyCondition != null && !ReadOnlyCondition.IsEmpty)
                ReadOnlyCondition.WriteXml(xmlWriter);
            if (PresenceCondition != null && !PresenceCondition.IsEmpty)
                PresenceCondition.WriteXml(xmlWriter);

            if (methods != null)
            {
                for (int i = 0; i < methods.Count; i++)
                    methods[i].WriteXml(xmlWriter);
            }
            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one table row of three cells, the first with class table_content_left and the
        /// others table_content_right. The arguments are written as given.
        /// </summary>
        public override void WriteHtmlDocRow(StreamWriter wr, string arg1, string arg2, string arg3)
        {
            wr.WriteLine("<tr>");
            wr.WriteLine("<td class='table_content_left'>" + arg1 + "</td>");
            wr.WriteLine("<td class='table_content_right'>" + arg2 + "</td>");
            wr.WriteLine("<td class='table_content_right'>" + arg3 + "</td>");
            wr.WriteLine("</tr>");
        }

        /// <summary>
        /// Writes a header row with the index, name and type, six labelled rows (the Menu row shows
        /// rights, and the GetData and Operations rows always show "---"), and a blank spacer row.
        /// It then documents each child with a dotted index, so the third child of "1" gets "1.2".
        /// </summary>
        public virtual void WriteHtmlDoc(StreamWriter wr, string index)
        {
            WriteHtmlDocRow(wr, index, name, type);
            WriteHtmlDocRow(wr, "", "Caption", caption);
            WriteHtmlDocRow(wr, "", "Property", propName);
            WriteHtmlDocRow(wr, "", "Menu", rights);
            WriteHtmlDocRow(wr, "", "Source", Source);
            WriteHtmlDocRow(wr, "", "GetData", "---");
            WriteHtmlDocRow(wr, "", "Operations", "---");
            WriteHtmlDocRow(wr, " ", " ", " ");
            if (controls != null)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].WriteHtmlDoc(wr, index + "." + i.ToString());
            }
        }

        /// <summary>
        /// These overrides report true for name, accessibility, visibility and XmlDef in both
        /// directions, so control definitions always serialise and deserialise them.
        /// </summary>
        public override bool ShouldSerializeName()
        {
            return true;
        }

        public override bool ShouldSerializeAccessibility()
        {
            return true;
        }

        public override bool ShouldSerializeVisibility()
        {
            return true;
        }

        public override bool ShouldSerializeXmlDef()
        {
            return true;
        }

        public override bool ShouldDeserializeName()
        {
            return true;
        }

        public override bool ShouldDeserializeAccessibility()
        {
            return true;
        }

        public override bool ShouldDeserializeVisibility()
        {
            return true;
        }

        public override bool ShouldDeserializeXmlDef()
        {
            return true;
        }

        /// <summary>
        /// Adds first what GetQueryInfoForXmlDef contributes, then the range of an SqlEnum control
        /// under the path name, "Range", and the value definition's Sql under name, "Value
        /// Definition". Each is added only when its text is not the empty string.
        /// </summary>
        public void GetQueryInfo(QueryInfoObject aParent)
        {
            GetQueryInfoForXmlDef(aParent);
            if (subType == "SqlEnum" && range != "")
            {
                QueryInfo rangeInfo = new QueryInfo();
                rangeInfo.Name = name;
                rangeInfo.Caption = caption;
                rangeInfo.OwnerType = QueryInfo.OwnerTypes.Unknown;
                rangeInfo.Query = range;
                rangeInfo.Path.Add(name);
                rangeInfo.Path.Add("Range");
                aParent.AddChildInfo(rangeInfo);
            }
            if (valueControlDef != null && valueControlDef.Sql != "")
            {
                QueryInfo valueInfo = new QueryInfo();
                valueInfo.Name = name;
                valueInfo.Caption = caption;
                valueInfo.OwnerType = QueryInfo.OwnerTypes.Unknown;
                valueInfo.Query = valueControlDef.Sql;
                valueInfo.Path.Add(name);
                valueInfo.Path.Add("Value Definition");
                aParent.AddChildInfo(valueInfo);
            }
        }

        /// <summary>
        /// Switches a scalar value type to its array form. Array types and other types stay
        /// unchanged, and ChangeValueTypeToScalar below reverses the same five pairs.
        /// </summary>
        public void ChangeValueTypeToArray()
        {
            switch (valueType)
            {
                case AlfaValueType.Integer:
                    valueType = AlfaValueType.IntegerArray;
                    break;
                case AlfaValueType.Real:
                    valueType = AlfaValueType.RealArray;
                    break;
                case AlfaValueType.String:
                    valueType = AlfaValueType.StringArray;
                    break;
                case AlfaValueType.Date:
                    valueType = AlfaValueType.DateArray;
                    break;
                case AlfaValueType.Reference:
                    valueType = AlfaValueType.ReferenceArray;
                    break;
            }
        }

        public void ChangeValueTypeToScalar()
        {
            switch (valueType)
            {
                case AlfaValueType.IntegerArray:
                    valueType = AlfaValueType.Integer;
                    break;
                case AlfaValueType.RealArray:
                    valueType = AlfaValueType.Real;
                    break;
                case AlfaValueType.StringArray:
                    valueType = AlfaValueType.String;
                    break;
                case AlfaValueType.DateArray:
                    valueType = AlfaValueType.Date;
                    break;
                case AlfaValueType.ReferenceArray:
                    valueType = AlfaValueType.Reference;
                    break;
            }
        }

        /// <summary>
        /// Gives all four sides a one-pixel border in the current scheme's data set border colour
        /// and sets padding to 1. ReadXml adds the same frame to old Presentation controls.
        /// </summary>
        public void SetDefaultFrame()
        {
            style.SetAllBorders(1, AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
            style.Padding = new AlfaPadding(1);
        }

        /// <summary>
        /// Returns the control whose direct child is aControl, compared by reference. Returns null
        /// when aControl is this control itself or is not in the subtree.
        /// </summary>
        public AlfaControlDef FindParentControl(AlfaControlDef aControl)
        {
            if (controls == null)
                return null;

            for (int i = 0; i < controls.Count; i++)
            {
                if (ReferenceEquals(controls[i], aControl))
                    return this;
                AlfaControlDef parent = controls[i].FindParentControl(aControl);
                if (parent != null)
                    return parent;
            }
            return null;
        }

        /// <summary>
        /// Pre-order search that returns this control or the first descendant whose type is
        /// Presentation.
        /// </summary>
        public AlfaControlDef GetFirstPOControl()
        {
            if (type.Equals("Presentation"))
                return this;

            if (controls != null && controls.Count > 0)
            {
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef found = controls[i].GetFirstPOControl();
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a Presentation subtype to its enum value. Several names differ: BusinessGraphics
        /// maps to BarChart, HtmlView to HtmlPage and TreeWithGrid to DesignTree, and unknown
        /// subtypes give Undefined.
        /// </summary>
        public AlfaPresentationType GetPresentationType()
        {
            switch (subType)
            {
                case "AffinityMatrix":
                    return AlfaPresentationType.Matrix;
                case "DataSet":
                    return AlfaPresentationType.DataSet;
                case "GanttDiagram":
                    return AlfaPresentationType.Gantt;
                case "BusinessGraphics":
                    return AlfaPresentationType.BarChart;
                case "Diagram":
                    return AlfaPresentationType.Diagram;
                case "HtmlView":
                    return AlfaPresentationType.HtmlPage;
                case "TreeDiagram":
                    return AlfaPresentationType.TreeDiagram;
                case "GalleryDiagram":
                    return AlfaPresentationType.GalleryDiagram;
                case "TreeWithGrid":
                    return AlfaPresentationType.DesignTree;
                case "Calendar":
                    return AlfaPresentationType.Calendar;
                case "DataTable":
                    return AlfaPresentationType.DataTable;
                default:
                    return AlfaPresentationType.Undefined;
            }
        }

        /// <summary>
        /// Sorts bottom-up: each child's subtree is sorted before this control's own child list.
        /// </summary>
        public void SortChildControls()
        {
            if (controls != null && controls.Count > 0)
            {
                for (int i = 0; i < controls.Count; i++)
                    controls[i].SortChildControls();
                controls.Sort();
            }
        }

        /// <summary>
        /// Visits the subtree in pre-order. op runs on each control for which predicate holds, and
        /// children are visited whether or not their parent matched.
        /// </summary>
        public static void ApplyRecursive(AlfaControlDef ctrlDef, Func<AlfaControlDef, bool> predicate, Action<AlfaControlDef> op)
        {
            if (predicate(ctrlDef))
                op(ctrlDef);

            foreach (AlfaControlDef child in ctrlDef.Controls.OfType<AlfaControlDef>())
                ApplyRecursive(child, predicate, op);
        }

        /// <summary>
        /// WidgetText controls always override the style; other controls only when OverrideStyle is
        /// set.
        /// </summary>
        public static bool ShallOverrideStyle(AlfaControlDef aDef)
        {
            return aDef.type == "WidgetText" || aDef.OverrideStyle;
        }

        /// <summary>
        /// Dock is compared case-insensitively, so "Fill" and "fill" both qualify. WriteXml uses
        /// this to decide whether to keep AdvancedDetailsPanel.
        /// </summary>
        public static bool CanBeAdvancedDetailsPanel(AlfaControlDef aDef)
        {
            string lowerDock = aDef.dock.ToLowerInvariant();
            return aDef.type == "Panel" && lowerDock == "fill";
        }

        /// <summary>
        /// Requires aControlType to have content, per HasContent, and to appear exactly in
        /// _inputControlTypes.
        /// </summary>
        public static bool IsInputControlType(string aControlType)
        {
            return aControlType.HasContent() && _inputControlTypes.Contains(aControlType);
        }

        [JsonIgnore]
        public bool IsInputControl
        {
            get { return IsInputControlType(Type); }
        }

        /// <summary>
        /// Lazy pre-order enumeration of this control and all its descendants. Children are reached
        /// through nested iterators, one per tree level.
        /// </summary>
        public IEnumerable<AlfaControlDef> TraverseControlDefs()
        {
            yield return this;
            if (controls != null)
            {
                foreach (AlfaControlDef descendant in controls.SelectMany(cDef => cDef.TraverseControlDefs()))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Differs from MayBeParametersPanel: it needs the SummaryRelevant flag (true by default)
        /// and a top dock, and ignores the toolbar buttons.
        /// </summary>
        [JsonIgnore]
        public bool IsParameterPanelType
        {
            get { return Type == "Panel" && SummaryRelevant && "top".Equals(Dock, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Button kinds read from the subtype string by SubType_Button.
        /// </summary>
        public enum ButtonSubTypes
        {
            None = 0,
            Help = 1,
            Ok = 2,
            Cancel = 3,
            Next = 4,
            Previous = 5,
            ADIF_Button = 6,
            /// New members: kinds of their own that the callers name and no existing member holds.
            DrilldownFilterButton = 10,
        }

        /// <summary>
        /// Written by WriteXml as FloatStyle in every element; Left is the zero default.
        /// </summary>
        public enum Float
        {
            Left = 0,
            Right = 1,
        }

        /// <summary>
        /// Written as Clear only when not None, and parsed case-insensitively.
        /// </summary>
        public enum FloatClear
        {
            None = 0,
            Left = 1,
            Right = 2,
            Both = 3,
        }

        /// <summary>
        /// The values are separate bits, so they combine: Collapse plus ClearValues is 5. Backed by
        /// a byte, and written and parsed as comma-separated member names.
        /// </summary>
        [Flags]
        public enum PanelToolbarButtons : byte
        {
            None = 0,
            Collapse = 1,
            ShowSummary = 2,
            ClearValues = 4,
        }
    }
}

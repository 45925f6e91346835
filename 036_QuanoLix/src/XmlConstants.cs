/*
 * Collects the names of XML elements and attributes, plus a few environment values, that
 * repository objects use when they read and write their documents, so that readers and writers
 * share one spelling. Stored documents contain these values, so changing one breaks reading
 * anything written with the old value. As const fields they are copied into every compiled caller,
 * which must be rebuilt to see a change. Several values differ from their constant names, and it
 * is the value, not the name, that appears in the XML.
 */
using System;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for Constants.
    /// </summary>
    public class XmlConstants
    {
        /// <summary>
        /// The stored element name carries an Alfa prefix that the constant name lacks, as several
        /// tags below do, so code should use the constant rather than spell the tag from its name.
        /// </summary>
        public const string DiagramDescription = "AlfaDiagramDescription";
        /// <summary>
        /// AlfaBFunction.ReadXml finds the name attribute through this constant while its WriteXml
        /// writes the literal "Name", so the two stay in step only while this value is "Name".
        /// </summary>
        public const string Name = "Name";
        /// <summary>
        /// Guid and the Id attribute further down are separate names; a reader matching one does
        /// not pick up the other.
        /// </summary>
        public const string Guid = "Guid";
        public const string AssemblyName = "AssemblyName";
        public const string AssemblyClass = "AssemblyClass";

        /// <summary>
        /// These engine names are distinct from AssemblyName and AssemblyClass above, so the two
        /// pairs never collide as attribute names.
        /// </summary>
        public const string EngineAssemblyName = "EngineAssemblyName";
        public const string EngineAssemblyClass = "EngineAssemblyClass";
        
        public const string NodeDescription = "NodeDescription";
        public const string ConnectionDescription = "ConnectionDescription";
        /// <summary>
        /// Unlike NodeDescription and ToolboxItemDescription, these values drop the Description
        /// suffix: ButtonDescription is stored as "Button", and Query, Action and Parameter follow
        /// the same pattern.
        /// </summary>
        public const string ButtonDescription = "Button";
        public const string ToolboxItemDescription = "ToolboxItemDescription";
        public const string QueryDescription = "Query";
        public const string ActionDescription = "Action";
        public const string ParameterDescription = "Parameter";
        public const string NodePresentation = "NodePresentation";
        
        public const string Decoration = "Decoration";
        public const string NodeGroup = "NodeGroup";
        public const string Image = "Image";
        public const string ClassName = "ClassName";
        public const string FromClass = "FromClass";
        public const string ToClass = "ToClass";
        public const string LinkClass = "LinkClass";
        /// <summary>
        /// The value is "AlfaMethod", not "Method", so a reader comparing element names must use
        /// this constant.
        /// </summary>
        public const string Method = "AlfaMethod";
        public const string Item = "Item";
        public const string DiagramClass = "DiagramClass";
        public const string Property = "Property";
        public const string Position = "Position";
        public const string Operations = "Operations";
        public const string UseSubclasses = "UseSubclasses";

        public const string View = "View";
        public const string Rescan = "Rescan";
        public const string FromProperty = "FromProperty";
        public const string ToProperty = "ToProperty";
        public const string InputProperty =  "InputProperty";
        public const string OutputProperty = "OutputProperty";

        public const string SingleToolboxGroup = "SingleToolboxGroup";
        public const string ShowProperties = "ShowProperties";
        public const string SortProperties = "SortProperties";
        public const string CreateSelector = "CreateSelector";
        public const string AddSelector = "AddSelector";

        /// <summary>
        /// AlfaBFunction.ReadXml hands a child element to its tech-info reader only when the
        /// element's name equals this value, so the tag actually stored is "IxviDexInfo", not
        /// "TechInfo".
        /// </summary>
        public const string TechInfo = "IxviDexInfo";
        public const string Value = "Value";
        public const string MenuName = "MenuName";
        public const string ActionType = "ActionType";
        /// <summary>
        /// The array tags shorten their constant names: NodeDescriptionArray is stored as
        /// "NodeArray", and the connection, button, toolbox item, query and action arrays follow
        /// the same pattern.
        /// </summary>
        public const string NodeDescriptionArray = "NodeArray";
        public const string ConnectionDescriptionArray = "ConnectionArray";
        public const string ButtonDescriptionArray = "ButtonArray";
        public const string ToolboxItemDescriptionArray = "ToolboxItemArray";
        public const string QueryDescriptionArray = "QueryArray";
        public const string ActionDescriptionArray = "ActionArray";
        public const string AutoRescanGroup = "AutoRescanGroup";
        public const string ArrangeItemName = "ArrangeItemName";
        public const string ArrangeType = "ArrangeType";
        public const string Implicit = "Implicit";
        public const string Parameters = "Parameters";
        public const string ButtonOperations = "ButtonOperations";
        public const string ItemOperations = "ItemOperations";
        public const string OperationButtons = "OperationButtons";
        public const string ApplyTo = "ApplyTo";
        public const string Anonymization = "Anonymization";
        public const string MMTagEditor = "MMTagEditor";
        public const string DisableAutoDataTranslation = "DisableAutoDataTranslation";
        public const string DisplayName = "DisplayName";

        
        // Common xml attribute names for presentation objects stored in repository
        public const string Size = "Size";
        /// <summary>
        /// Several of these presentation names, such as Style, Color and Width, are plain words
        /// that also form parts of longer names below, such as PenColor and PenStyle; a comparison
        /// with == matches the whole name, so "Color" never matches "PenColor".
        /// </summary>
        public const string Style = "Style";
        public const string Color = "Color";
        public const string HorAlign = "HorAlign";
        public const string VerAlign = "VerAlign";
        public const string Orientation = "Orientation";
        public const string WordWrap = "WordWrap";
        public const string ConstantFont = "ConstantFont";
        public const string Width = "Width";
        public const string TextAttributes = "TextAttributes";
        public const string PenAttributes = "PenAttributes";
        public const string ObjRef = "ObjRef";
        public const string ClipNumber = "ClipNumber";
        public const string Shape = "Shape";
        public const string CrossRefInfo = "CrossRefInfo";
        public const string GroupOwner = "GroupOwner";
        public const string AttachedBoxTo = "AttachedBoxTo"; 
        public const string Inputs = "Inputs";
        public const string Outputs = "Outputs";
        public const string From = "From";
        public const string To = "To";
        public const string BackColor = "BackColor";
        public const string Content = "Content";
        public const string  BoxForm = "BoxForm";
        public const string  RoundSize = "RoundSize";
        public const string  DoubleBorderSize = "DoubleBorderSize";
        public const string  Shadow = "Shadow";
        public const string  Left = "Left";
        public const string  Top = "Top";
        public const string Height = "Height";
        public const string Points = "Points";
        public const string  StartArrow = "StartArrow";
        public const string  EndArrow = "EndArrow";
        public const string LinkKind = "LinkKind";
        public const string ContentType = "ContentType";
        public const string ContentControlInfo = "ContentControlInfo";
        public const string OriginalContent = "OriginalContent";
        public const string GroupName = "GroupName";
        public const string ItemName = "ItemName";
        public const string PersistentFlags = "PersistentFlags";
        public const string DesignName = "DesignName";
        public const string ChartType = "ChartType";
        public const string WorkingColor = "WorkingColor";
        public const string LegendColor = "LegendColor";
        public const string MarginsColor = "MarginsColor";
        public const string LeftMargin = "LeftMargin";
        public const string RightMargin = "RightMargin";
        public const string TopMargin = "TopMargin";
        public const string BottomMargin = "BottomMargin";
        public const string LegendHeight = "LegendHeight";
        public const string Ilm = "Ilm";
        public const string Irm = "Irm";
        public const string Overlap = "Overlap";
        public const string ShowPercent = "ShowPercent";
        public const string AxisMinVal = "AxisMinVal";
        public const string AxisMaxVal = "AxisMaxVal";
        public const string AxisStep = "AxisStep";
        public const string PrecisionY = "PrecisionY";
        public const string VertGrid = "VertGrid";
        public const string HorzGrid = "HorzGrid";
        public const string Markers = "Markers";
        public const string FixedFont = "FixedFont";
        public const string CategoryAttr = "CategoryAttr";
        public const string LegendAttr = "LegendAttr";
        public const string AxisAttr = "AxisAttr";
        public const string EdgeDirection = "EdgeDirection";
        public const string ArrowLength = "ArrowLength";
        public const string Text = "Text";
        public const string TableColumn = "TableColumn";
        public const string HeaderColor = "HeaderColor";
        public const string HeaderAttr = "HeaderAttr";
        public const string HeaderHeight = "HeaderHeight";
        public const string GridPenWidth = "GridPenWidth";
        public const string GridPenStyle = "GridPenStyle";
        public const string AttachedImage = "AttachedImage";
        public const string UseBackgroundItem = "UseBackgroundItem";
        public const string ImagePath = "ImagePath";
        public const string Id = "Id";
        public const string ViewSettings = "ViewSettings";
        public const string SettingString = "SettingString";
        public const string MinValue = "MinValue";
        public const string MaxValue = "MaxValue";
        public const string StartValue = "StartValue";
        public const string EndValue = "EndValue";
        public const string InnerMargin = "InnerMargin";
        public const string InnerPen = "InnerPen";
        public const string MarkerPen = "MarkerPen";
        public const string ValueColor = "ValueColor";
        public const string Data = "Data";
        public const string Anchor = "Anchor";
        public const string Large = "Large";
        public const string ActiveItem = "ActiveItem";
        public const string HeightRatio = "HeightRatio";
        public const string WidthRatio = "WidthRatio";
        public const string VertRatio = "VertRatio";
        public const string HorzRatio = "HorzRatio";
        public const string ShadowRatio = "ShadowRatio";
        public const string HorzMargins = "HorzMargins";
        public const string VertMargins = "VertMargins";
        public const string Levels = "Levels";
        public const string ItemShadowColor = "ItemShadowColor";
        public const string ItemBoxColor = "ItemBoxColor";
        public const string ItemBoxBackColor = "ItemBoxBackColor";
        public const string ItemLinkColor = "ItemLinkColor";
        public const string ItemShadow = "ItemShadow";
        public const string RelationName = "RelationName";
        public const string ShowMode = "ShowMode";
        public const string ShapeName = "ShapeName";
        public const string AutoMaximize = "AutoMaximize";
        public const string ProportionDef = "ProportionDef";
        public const string AutoSize = "AutoSize";
        public const string VerAxisWidth = "VerAxisWidth";
        public const string VerAxisBackColor = "VerAxisBackColor";
        public const string RowLine = "RowLine";
        public const string ColumnLine = "ColumnLine";
        public const string PenStyle = "PenStyle";
        public const string PenColor = "PenColor";
        public const string ItemsMargin = "ItemsMargin";
        public const string MaxItemHeight = "MaxItemHeight";
        public const string SeparateBand = "SeparateBand";
        public const string StepUnit = "StepUnit";
        public const string StepFactor = "StepFactor";
        public const string StepOffset = "StepOffset";
        public const string StartType = "StartType";
        /// <summary>
        /// Start and End are bare attribute names, separate from StartType, EndType, StartPropName
        /// and EndPropName, which each need their own constant when read.
        /// </summary>
        public const string Start = "Start";
        public const string EndType = "EndType";
        public const string End = "End";
        public const string StartPropName = "StartPropName";
        public const string EndPropName = "EndPropName";
        public const string TimeChartProperty = "TimeChartProperty";

        // Tags for diagram presentation items
        public const string Diagram = "AlfaDiagram";
        /// <summary>
        /// CustomFormatWidth and CustomFormatHeight are attribute names distinct from FormatWidth
        /// and FormatHeight.
        /// </summary>
        public const string DiagramDefName = "DiagramDefName";
        public const string Format = "Format";
        public const string FormatWidth = "FormatWidth";
        public const string FormatHeight = "FormatHeight";
        public const string CustomFormatWidth = "CustomFormatWidth";
        public const string CustomFormatHeight = "CustomFormatHeight";
        public const string UserLink = "UserLink";
        public const string ResizableItem = "ResizableItem";
        public const string ToolboxDiagram = "ToolboxDiagram";
        public const string TemplateDiagram = "TemplateDiagram";
        /// <summary>
        /// AlfaBFunction.ReadXml matches its icon attribute through this constant but writes the
        /// literal "Icon", so this value must stay "Icon" for a written function to read back its
        /// icon.
        /// </summary>
        public const string Icon = "Icon";
        public const string Portrait = "Portrait";
        /// <summary>
        /// Header and Footer are diagram tags, while HeaderMargin, FooterMargin, RepeatHeader and
        /// RepeatFooter further down are separate design attributes with their own names.
        /// </summary>
        public const string Header = "Header";
        public const string Footer = "Footer";
        public const string BorderItem = "BorderItem";

        // Tags stored in the AlfaDocument
        public const string DiagramGroup = "AlfaDiagramGroup";
        /// <summary>
        /// Most document-level tags store an Alfa prefix the constant name lacks, so none of them
        /// can be derived from the constant name.
        /// </summary>
        public const string ClassModel = "AlfaClassModel";
        public const string DiagramModel = "AlfaDiagramModel";
        
        /// <summary>
        /// ViewModel is stored without the Alfa prefix that the neighbouring model tags use.
        /// </summary>
        public const string ViewModel = "BriritorViewModel";

        public const string IconManager = "AlfaIconManager";
        public const string ReportManager = "AlfaReportManager";
        public const string PublicationManager = "AlfaPublicationManager";
        public const string WorkflowManager = "AlfaWorkflowManager";
        public const string EventManager = "AlfaEventManager";
        public const string DataWorkbenchManager = "AlfaDataWorkbenchManager";
        public const string ResourceBundleManager = "AlfaResourceBundleManager";
        public const string GlobalFilterParamDefManager = "AlfaGlobalFilterParamDefManager";
        public const string UIThemeManager = "UIThemeManager";
        /// <summary>
        /// The stored value shortens License to Lic, while DbExtManager below expands to
        /// "AlfaDbExtensionManager"; UIThemeManager above carries no prefix at all.
        /// </summary>
        public const string LicenseTemplateManager = "AlfaLicTemplateManager";
        public const string DbExtManager = "AlfaDbExtensionManager";
        public const string TranslationManager = "AlfaTranslationManager";
        public const string AdifManager = "AlfaAdifManager";

        // Diagram runtime
        public const string PropertyValue = "AlfaPropertyValue";
        public const string RelationValue = "AlfaRelationValue";

        // Environment Functor
        public const string CurrentUser = "ALFA_CURRENT_USER";
        /// <summary>
        /// The environment names are upper case except CurrentTag, whose value ends in mixed-case
        /// "Tag"; a case-sensitive comparison must use that exact casing.
        /// </summary>
        public const string CurrentExtension = "ALFA_CURRENT_EXTENSION";
        public const string CurrentWorkspace = "ALFA_CURRENT_WORKSPACE";
        public const string CurrentTag = "ALFA_CURRENT_Tag";

        // Design tags
        public const string DesignInfo = "AlfaDesignInfo";
        /// <summary>
        /// AlfaBFunction reads Accessibility and Visibility through these constants but writes
        /// literal attribute names, so each value has to stay identical to its literal for a
        /// function to read back what it wrote.
        /// </summary>
        public const string Accessibility = "Accessibility";
        public const string Visibility = "Visibility";
        /// <summary>
        /// MMVersion is stored fully in upper case, unlike the design tags around it.
        /// </summary>
        public const string MMVersion = "MMVERSION";
        public const string Activated = "Activated";
        public const string Customizable = "Customizabe"; // Typo for backward compatibility
        public const string DiagramAttributes = "DiagramAttributes";
        public const string CenterConnection = "CenterConnection";
        public const string DrawGrid = "DrawGrid";
        public const string GridMode = "GridMode";
        public const string HorGridSize = "HorGridSize";
        public const string Rulers = "Rulers";
        /// <summary>
        /// The stored value keeps the spelling "StraitConnection", so a reader must compare against
        /// this exact string.
        /// </summary>
        public const string StraitConnection = "StraitConnection";
        public const string VerGridSize = "VerGridSize";
        public const string ViewPrintLayout = "ViewPrintLayout";
        public const string PhysicalMode = "PhysicalMode";
        public const string HeaderMargin = "HeaderMargin";
        public const string FooterMargin = "FooterMargin";
        public const string RepeatHeader = "RepeatHeader";
        public const string RepeatFooter = "RepeatFooter";
        public const string PrintScale = "PrintScale";
        public const string Landscape = "Landscape";
        public const string AdjustableSize = "AdjustableSize";
        public const string  LayoutType = "LayoutType";

        // Reference tags (for text and relations)
        public const string Reference = "Reference";
        /// <summary>
        /// DiagramReferences and DiagramObjReference are separate tags alongside Reference, and
        /// each must be matched by its full value.
        /// </summary>
        public const string DiagramReferences = "DiagramReferences";
        public const string DiagramObjReference = "DiagramObjReference";

        // Inspector view tags
        public const string DiagramRefView = "AlfaDiagramRefView";

        public const string Class = "Class";
        public const string EditView = "EditView";
        public const string ShowView = "ShowView";
        public const string CreateView = "CreateView";
        public const string ApplicationView = "ApplicationView";
        public const string NavigatorView = "NavigatorView";
        public const string Source = "Source";
        /// <summary>
        /// AlfaBFunction.ReadXml accepts an attribute named "Type" as the usage type alongside
        /// "UsageType", matching the literal rather than this constant, so a change here would not
        /// reach that reader.
        /// </summary>
        public const string Type = "Type";
        public const string Picture = "Picture";
        public const string Hint = "Hint";
        public const string MultiSelect = "MultiSelect";
        public const string Operation = "Operation";
        public const string EditAfterCreate = "EditAfterCreate";
        public const string MinZoom = "MinZoom";
        public const string MaxZoom = "MaxZoom";
        public const string ZoomStep = "ZoomStep";
        public const string ZoomButton = "ZoomButton";
        public const string FillColor = "FillColor";
        public const string GridColor = "GridColor";
        public const string AxisColor = "AxisColor";
        public const string AxisSegAttr = "AxisSegAttr";
        public const string AxisNameAttr = "AxisNameAttr";
        public const string DrawArrows = "DrawArrows";
        public const string UseAxisBandColor = "UseAxisBandColor";
        public const string ToolTip = "ToolTip";
        public const string Submit = "Submit";
        /// <summary>
        /// The constant is named ClassNavigator, but the stored value is the longer
        /// "ClassNameForClassNavigator", and that value is what must appear in the XML.
        /// </summary>
        public const string ClassNavigator ="ClassNameForClassNavigator";
    }
}

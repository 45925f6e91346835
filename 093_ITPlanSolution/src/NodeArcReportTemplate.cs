/*
 * Declares the design-time properties of a node-arc diagram report, sorted in the designer by
 * their Group argument into Common, Node Data, Arc Data, In-Box Rendering, Appearance and Bus
 * Routing. Most node and arc members name data set columns that supply values per row. The Default
 * members give the value used when no column value is present, per their descriptions. Nested
 * definitions are linked by type-and-assembly strings: ArrowDefDesignTemplate serves both arrow
 * ends, and NodeArcReportNodeGroupingTemplate serves in-box rendering. The Appearance and Bus
 * Routing members hold layout choice, sizing, page format and spacing.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    public class NodeArcReportTemplate
    {
        /// <summary>
        /// Section names are constants so that every member of a section passes the same Group
        /// string; "Common", "In-Box Rendering" and "Bus Routing" are written as literals instead.
        /// </summary>
        private const string ArcDataSectionName = "Arc Data";
        private const string NodeDataSectionName = "Node Data";
        private const string AppearanceSectionName = "Appearance";
        /// <summary>
        /// A type name and its assembly separated by a comma, used by both StartArrowDef and
        /// EndArrowDef; renaming the arrow template class or its assembly means changing this
        /// string too.
        /// </summary>
        public const string ArrowDefDesignTemplate = "ITPlanSolution.NodeArcReportArcArrowDefTemplate,ITPlan";

        [AlfaDMember("Show Arc Labels", "ShowArcLabel", Group = "Common", Description = "Show labels for the report arcs")]
        public bool ShowArcLabel;

        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common", Description = "Show legend")]
        public bool ShowLegend;

        /// <summary>
        /// This and the switches that follow (EnableConnectionsHighlighting, EnableInNodeRendering,
        /// IsSavedDiagramShared) are int-typed, while ShowArcLabel and ShowLegend above are bool.
        /// </summary>
        [AlfaDMember("Indicator Fill Policy", "ItemIndicatorsFillPolicy", Group = "Common", Description = "Indicator Fill Policy")]
        public int ItemIndicatorsFillPolicy;

        [AlfaDMember("Enable Connections Highlighting", "EnableConnectionsHighlighting", Group = "Common", Description = "Enable Connections Highlighting")]
        public int EnableConnectionsHighlighting;

        /// <summary>
        /// The Common colors and the Default color fields are stored as int, while the Node Data
        /// color columns name data set columns holding HTML color text, per their descriptions.
        /// </summary>
        [AlfaDMember("Connections Highlighting Color", "HighlightingColorOpaque", Group = "Common", Description = "Connections Highlighting Color")]
        public int HighlightingColorOpaque;

        [AlfaDMember("Highlighting Color Opacity", "HighlightingOpacity", Group = "Common", Description = "Highlighting Color Opacity (0 - transparent, 1 - opaque)")]
        public int HighlightingOpacity;

        [AlfaDMember("Selection Color", "SelectionColor", Group = "Common", Description = "Selection Color")]
        public int SelectionColor;

        /// <summary>
        /// The related box-in-box settings sit in the nested GroupingDef definition further down.
        /// </summary>
        [AlfaDMember("Enable Box-in-Box", "EnableInNodeRendering", Group = "Common", Description = "Enable Rendering Nodes Inside Other Nodes")]
        public int EnableInNodeRendering;

        /// <summary>
        /// Per the description, this affects only diagrams saved for editable base objects.
        /// </summary>
        [AlfaDMember("Allow Others to View Saved Diagram", "IsSavedDiagramShared", Group = "Common", Description = "Allow Other Users to View Saved Diagram, created for Editable Base Objects")]
        public int IsSavedDiagramShared;
        
        /// <summary>
        /// The attribute's second argument ("NodeRefColumn") differs from the field name, as it
        /// also does for NodeColorColumn, NodeLegendIconColumn, DefaultNodeShapeSource and
        /// ArcNavigationViewColumn, so search for both spellings when renaming.
        /// </summary>
        [AlfaDMember("Node Reference Column", "NodeRefColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains node references.")]
        public string NodeIdColumn;

        /// <summary>
        /// Despite the field name, the description makes this the column whose values are diagram
        /// item templates such as ApplicationItem:Application, not colors.
        /// </summary>
        [AlfaDMember("Node Shape Column", "NodeShapeColumn", Group = NodeDataSectionName, Description = "Column name in the data set that contains the diagram item template assigned to the node (for example, ApplicationItem:Application).")]
        public string NodeColorColumn;

        /// <summary>
        /// Background and text color columns override DefaultNodeBackgroundColor row by row; there
        /// is no default field for node text color.
        /// </summary>
        [AlfaDMember("Node Background Color Column", "NodeBackgroundColorColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the HTML color values for the node background.")]
        public string NodeBackgroundColorColumn;

        [AlfaDMember("Node TextColor Column", "NodeTextColorColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the HTML color value for node text.")]
        public string NodeTextColorColumn;

        [AlfaDMember("Node Navigation View Column", "NodeViewColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the node navigation views.")]
        public string NodeViewColumn;

        [AlfaDMember("Node Icon Name Column", "NodeIconNameColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the node icon names.")]
        public string NodeLegendIconColumn;
        
        [AlfaDMember("Node Tooltip Column", "NodeToolTipColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the node tooltip texts.")]
        public string NodeToolTipColumn;

        /// <summary>
        /// The legend group and legend text columns for nodes are mirrored by ArcLegendGroupColumn
        /// and ArcLegendTextColumn for arcs.
        /// </summary>
        [AlfaDMember("Node Legend Group Column", "NodeLegendGroupColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the node legend group names.")]
        public string NodeLegendGroupColumn;

        [AlfaDMember("Node Legend Text Column", "NodeLegendTextColumn", Group = NodeDataSectionName, Description = "Name of the column in the dataset that contains the node legend texts.")]
        public string NodeLegendTextColumn;

        /// <summary>
        /// Int-typed but edited as text through the labels-and-areas editors named in EditorWin and
        /// EditorWeb; per the description, each entry pairs a text column with the node area that
        /// shows it.
        /// </summary>
        [AlfaDMember("Node Label and Areas", "NodeLabelsCollection", Group = NodeDataSectionName, Description = "List of column names containing the text and areas on the nodes where the text must be placed", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditorWin = "ITPlanDesign.NodeLabelsAndAreasEditor,ITPlanDesign", EditorWeb = "NodeLabelsAndAreasEditor")]
        public int NodeLabelsCollection;

        /// <summary>
        /// Not editable inline; set through the shape selector editors, and used when the data set
        /// gives no shape for a node.
        /// </summary>
        [AlfaDMember("Default Node Shape Name", "DefaultNodeShapeSourceDesign", Group = NodeDataSectionName, Description = "Default name of the node shape, used when no node shape information provided in the data set", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditorWin = "ITPlanDesign.DiagramTemplateShapeSelector,ITPlanDesign", EditorWeb = "DiagramTemplateShapeSelector")]
        public string DefaultNodeShapeSource;

        [AlfaDMember("Default Node Label Area Name", "DefaultNodeLabelAreaName", Group = NodeDataSectionName, Description = "Default name of the node area for the label")]
        public string DefaultNodeLabelAreaName;
        
        [AlfaDMember("Default Node Background Color", "DefaultNodeBackgroundColor", Group = NodeDataSectionName, Description = "Default Node background color")]
        public int DefaultNodeBackgroundColor;

        /// <summary>
        /// An arc row is linked to its two ends only through the start and end reference columns.
        /// </summary>
        [AlfaDMember("Arc Start Node Reference Column", "StartNodeRefColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains references to the arc start node.")]
        public string StartNodeRefColumn;

        /// <summary>
        /// Per the description, this column's values name the node at the arc's far end.
        /// </summary>
        [AlfaDMember("Arc End Node Reference Column", "EndNodeRefColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains references to the arc end nodes.")]
        public string EndNodeRefColumn;

        [AlfaDMember("Arc Navigation View Column", "ArcViewColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc navigation views.")]
        public string ArcNavigationViewColumn;

        [AlfaDMember("Arc Tooltip Column", "ArcToolTipColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc tooltip texts values.")]
        public string ArcToolTipColumn;

        [AlfaDMember("Arc Label Column", "ArcLabelColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc label values.")]
        public string ArcLabelColumn;

        /// <summary>
        /// The column holds positions such as Center; DefaultArcLabelPosition below is the typed
        /// AlfaDecorationPosition used as the default.
        /// </summary>
        [AlfaDMember("Arc Label Position Column", "ArcLabelPositionColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc label position values (for example, Center).")]
        public string ArcLabelPositionColumn;

        /// <summary>
        /// Per the description, holds a reference value for the arc itself, in the same way
        /// NodeIdColumn does for nodes.
        /// </summary>
        [AlfaDMember("Arc Reference Column", "ArcReferenceColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc reference values.")]
        public string ArcReferenceColumn;

        [AlfaDMember("Arc Color Column", "ArcColorColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc color values.")]
        public string ArcColorColumn;

        [AlfaDMember("Arc Label Background Color Column", "ArcLabelBackColorColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc label background color values.")]
        public string ArcLabelBackColorColumn;

        [AlfaDMember("Arc Label Text Color Column", "ArcLabelTextColorColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc label text color values.")]
        public string ArcLabelTextColorColumn;

        /// <summary>
        /// Unlike the other label columns, text size has no matching Default field.
        /// </summary>
        [AlfaDMember("Arc Label Text Size Column", "ArcLabelTextSizeColumn", Group = ArcDataSectionName, Description = "Column name in the data set that contains Arc Label Text Size value")]
        public string ArcLabelTextSizeColumn;

        [AlfaDMember("Arc Label Border Color Column", "ArcLabelBorderColorColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc label border values.")]
        public string ArcLabelBorderColorColumn;

        /// <summary>
        /// Style and width columns pair with DefaultArcLineStyle and DefaultArcLineWidth below.
        /// </summary>
        [AlfaDMember("Arc Line Style Column", "ArcLineStyleColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc line style values.")]
        public string ArcLineStyleColumn;

        [AlfaDMember("Arc Line Width Column", "ArcLineWidthColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains arc line width values.")]
        public string ArcLineWidthColumn;
        
        [AlfaDMember("Arc Legend Text Column", "ArcLegendTextColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains the arc legend text values.")]
        public string ArcLegendTextColumn;

        [AlfaDMember("Arc Legend Group Column", "ArcLegendGroupColumn", Group = ArcDataSectionName, Description = "Name of the column in the dataset that contains the name of the arc legend groups.")]
        public string ArcLegendGroupColumn;
        
        /// <summary>
        /// The Default fields from here to DefaultArcLineWidth pair with the column fields above
        /// and, per their descriptions, give the value used when a column gives none.
        /// </summary>
        [AlfaDMember("Default Arc Label Position", "DefaultArcLabelPosition", Group = ArcDataSectionName, Description = "Default arc label position")]
        public AlfaDecorationPosition DefaultArcLabelPosition;

        [AlfaDMember("Default Arc Color", "DefaultArcColor", Group = ArcDataSectionName, Description = "Default value for Arc Color")]
        public int DefaultArcColor;

        [AlfaDMember("Default Arc Label Background Color", "DefaultArcLabelBackColor", Group = ArcDataSectionName, Description = "Default value for Arc Label Back Color")]
        public int DefaultArcLabelBackColor;

        [AlfaDMember("Default Arc Label Text Color", "DefaultArcLabelTextColor", Group = ArcDataSectionName, Description = "Default value for Arc Label Text Color")]
        public int DefaultArcLabelTextColor;

        [AlfaDMember("Default Arc Label Border Color", "DefaultArcLabelBorderColor", Group = ArcDataSectionName, Description = "Default value for Arc Label Border Color")]
        public int DefaultArcLabelBorderColor;

        /// <summary>
        /// Marked HasConverter and not editable, like the Appearance name fields, so it is set
        /// through its converter rather than typed in.
        /// </summary>
        [AlfaDMember("Default Arc Line Style", "DefaultArcLineStyle", HasConverter = true, IsEditable = false, Group = ArcDataSectionName, Description = "Default value for Arc Line Style")]
        public int DefaultArcLineStyle;

        [AlfaDMember("Default Arc Line Width", "DefaultArcLineWidth", Group = ArcDataSectionName, Description = "Default value for Arc Line Width")]
        public int DefaultArcLineWidth;

        /// <summary>
        /// Both arrow ends use the same nested template through ArrowDefDesignTemplate, so start
        /// and end arrows have the same set of properties.
        /// </summary>
        [AlfaDMember("Start Arc Arrow", "StartArrowDef", DesignTemplate = NodeArcReportTemplate.ArrowDefDesignTemplate, Group = ArcDataSectionName, Description = "Start arrow definition")]
        public int StartArrowDef;

        [AlfaDMember("End Arc Arrow", "EndArrowDef", DesignTemplate = NodeArcReportTemplate.ArrowDefDesignTemplate, Group = ArcDataSectionName, Description = "End arrow definition")]
        public int EndArrowDef;

        /// <summary>
        /// A nested definition whose properties are declared in NodeArcReportNodeGroupingTemplate,
        /// named here by type and assembly string, and shown in its own In-Box Rendering group.
        /// </summary>
        [AlfaDMember("In-Box Rendering", "GroupingDef", DesignTemplate = "ITPlanSolution.NodeArcReportNodeGroupingTemplate,ITPlan", Group = "In-Box Rendering", Description = "In-Box Rendering Definition")]
        public int GroupingDef;

        /// <summary>
        /// Layout, Item Size and Format are string names marked HasConverter and not editable.
        /// </summary>
        [AlfaDMember("Layout", "LayoutName", Group = AppearanceSectionName, HasConverter = true, IsEditable = false)]
        public string LayoutName;

        [AlfaDMember("Item Size", "ItemSizeName", Group = AppearanceSectionName, HasConverter = true, IsEditable = false)]
        public string ItemSizeName;

        [AlfaDMember("Format", "FormatName", Group = AppearanceSectionName, HasConverter = true, IsEditable = false)]
        public string FormatName;

        /// <summary>
        /// The only bool among the Appearance settings.
        /// </summary>
        [AlfaDMember("Landscape", "IsLandscape", Group = AppearanceSectionName)]
        public bool IsLandscape;

        /// <summary>
        /// Measured in pixels, per the description; the trailing remark ties it to circular
        /// layouts.
        /// </summary>
        [AlfaDMember("Minimal Node to Node Distance", "MinNodeDistance", Group = AppearanceSectionName, Description = "Preferable minimum distance between nodes measured in pixel. The value influences the density and appearance of node clusters in the resulting diagram.")]
        public int MinNodeDistance; // for circular layouts

        /// <summary>
        /// String-typed, like the two settings below, which the designer shows in a separate "Bus
        /// Routing" group.
        /// </summary>
        [AlfaDMember("Connections Bus Routing", "ConnectorsBusRouting", Group = AppearanceSectionName, Description = "Layout Node Connectors in Buses")]
        public string ConnectorsBusRouting;

        [AlfaDMember("Bus Orientation", "ConnectorsBusOrientation", Group = "Bus Routing")]
        public string ConnectorsBusOrientation;

        /// <summary>
        /// Kept as a string, not as an int.
        /// </summary>
        [AlfaDMember("Preferred Number of Buses", "PreferredConnectorsBusesNumber", Group = "Bus Routing")]
        public string PreferredConnectorsBusesNumber;
    }
}

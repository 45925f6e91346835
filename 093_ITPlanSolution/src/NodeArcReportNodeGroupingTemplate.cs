/*
 * Declares the design-time properties for drawing child nodes inside container nodes of a node-arc
 * diagram; NodeArcReportTemplate.GroupingDef refers to it by type and assembly name. The members
 * come in two kinds. Fixed values cover the resizing model, initial child size, minimal size,
 * child count, padding and container limits. Column names point at data set columns that supply
 * the same settings per group row, and the descriptions say the fixed values apply when the data
 * set does not define them. The area members decide which area of an outer node receives the inner
 * nodes, with DefaultItemsAreaName as the fallback.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    public class NodeArcReportNodeGroupingTemplate
    {
        [AlfaDMember("Node Resizing Model", "NodeResizing", Description = "Resizing Model (if not defined in the data set)")]
        public string NodeResizing_DesingTime; // it cannot be of a ResizePolicy enum type, since it will then be extracted in the value in the designer, hiding other properties

        /// <summary>
        /// Marked HasConverter and not editable, the same pairing used for LayoutName, ItemSizeName
        /// and FormatName in NodeArcReportTemplate; per the description, the layout algorithm still
        /// changes the final size.
        /// </summary>
        [AlfaDMember("Initial Child Item Size", "ChildNodeInitialSizeName", HasConverter = true, IsEditable = false, Description = "Initial size of child items. Final size is calclulated by the layouting algorithm, based on the resizing model")]
        public string ChildNodeInitialSizeName;

        /// <summary>
        /// Each int setting here has a matching column-name field further down; the descriptions
        /// give the column on a group row priority over these fixed values.
        /// </summary>
        [AlfaDMember("Minimal Child Node Size", "MinimalChildNodeSize", Description = "Minimal Child Node Size in pixels (if not defined in the data set)")]
        public int MinimalChildNodeSize;

        [AlfaDMember("Maximal Number Of Child Nodes", "MaximalNumberOfChildNodes", Description = "Maximal Number Of Child Nodes in pixels (if not defined in the data set)")]
        public int MaximalNumberOfChildNodes;

        [AlfaDMember("Child Node Padding", "ChildNodePadding", Description = "Child Node Padding in pixels (if not defined in the data set)")]
        public int ChildNodePadding;

        [AlfaDMember("Maximal Container Node Width", "MaximalContainerNodeWidth", Description = "Maximal Container Node Width in pixels (if not defined in the data set)")]
        public int MaximalContainerNodeWidth;

        [AlfaDMember("Maximal Container Node Height", "MaximalContainerNodeHeight", Description = "Maximal Container Node Height in pixels (if not defined in the data set)")]
        public int MaximalContainerNodeHeight;

        /// <summary>
        /// The attribute's second argument is "NodeResizingModelColumnName", not this field's name,
        /// so search for both when renaming.
        /// </summary>
        [AlfaDMember("Node Resizing Model Column Name", "NodeResizingModelColumnName", Description = "Node Resizing Model Column Name in the data set (group rows only)")]
        public string NodeResizingPolicyColumnName;

        /// <summary>
        /// The column-name fields from here on mirror the int settings above in the same order, and
        /// their descriptions limit them to group rows.
        /// </summary>
        [AlfaDMember("Minimal ChildNode Size Column Name", "MinimalChildNodeSizeColumnName", Description = "Minimal ChildNode Size Column Name in the data set (group rows only)")]
        public string MinimalChildNodeSizeColumnName;            
        
        [AlfaDMember("Maximal Number Of Child Nodes Column Name", "MaximalNumberOfChildNodesColumnName", Description = "Maximal Number Of Child Nodes Column Name in the data set (group rows only)")]
        public string MaximalNumberOfChildNodesColumnName;            

        [AlfaDMember("Child Node Padding Column Name", "ChildNodePaddingColumnName", Description = "Child Node Padding Column Name in the data set (group rows only)")]
        public string ChildNodePaddingColumnName;            

        [AlfaDMember("Maximal Container Node Width Column Name", "MaximalContainerNodeWidthColumnName", Description = "Maximal Container Node Width Column Name in the data set (group rows only)")]
        public string MaximalContainerNodeWidthColumnName;            

        [AlfaDMember("Maximal Container Node Height Column Name", "MaximalContainerNodeHeightColumnName", Description = "Maximal Container Node Height Column Name in the data set (group rows only)")]
        public string MaximalContainerNodeHeightColumnName;            

        /// <summary>
        /// Unlike the column fields above, this one is not described as limited to group rows; it
        /// names where each child is placed rather than how it is sized.
        /// </summary>
        [AlfaDMember("Container Area Name Column Name", "ContainerAreaNameColumnName", Description = "Column Name in the data set for the node area name where the child nodes should be placed.")]
        public string ContainerAreaNameColumnName;

        /// <summary>
        /// Per the description, used both when the area column is absent and when a row's value is
        /// empty.
        /// </summary>
        [AlfaDMember("Default Items Area Name", "DefaultItemsAreaName", Description = "Default Items Area Name for Inner Nodes, if the area name column is not present in the data set, or if its value is empty.")]
        public string DefaultItemsAreaName;

        /// <summary>
        /// Typed object and edited only through the area selector editors named in EditorWin and
        /// EditorWeb; it relates outer diagram items to the areas that hold inner nodes.
        /// </summary>
        [AlfaDMember("Diagram Item To Container Area Map", "DiagramItemToContainerAreaMap_DesingTime", Description = "Define Areas of Outer Diagram Nodes That Would Contain Inner Nodes", DesignEditorType = AlfaPropGridEditorTypes.TextEditor, EditorWin = "ITPlanDesign.DiagramItemAreaSelector,ITPlanDesign", EditorWeb = "DiagramItemAreaSelector")]
        public object DiagramItemToContainerAreaMap_DesingTime;
    }
}

/*
 * Describes a set of nodes fed from DataSource. It also holds the field-name expressions that say
 * how to read each node's key, parent, children, text and state. Nested static classes hold the
 * string constants meant for the string-typed mode properties, while SelectionMode uses the
 * library's enum instead. DataStructure is the only property with a default, and the rest stay
 * null until set. SearchEditorOptions reuses the text box model to configure the search field.
 */
using DevExtreme.AspNet.Mvc;

using System.Collections.Generic;


namespace TalleRia.Models.ClientContentModels
{
    public class DxTreeViewClientModel
    {
        public string AccessKey { get; set; }
        public bool? ActiveStateEnabled { get; set; }
        public bool? AnimationEnabled { get; set; }
        public IList<DxTreeViewItemClientModel> DataSource { get; set; }
        /// <summary>
        /// Constants for DataStructure. The property accepts any string, so values outside these
        /// two are not rejected here.
        /// </summary>
        public static class DataStructureType
		{
            public const string Plain = "plain";
            public const string Tree = "tree";
        }
        /// <summary>
        /// Defaults to tree, so callers that supply nested data need not set it.
        /// </summary>
        public string DataStructure { get; set; } = DataStructureType.Tree;
        public bool? Disabled { get; set; }
        public string DisabledExpr { get; set; }
        public string DisplayExpr { get; set; }
        /// <summary>
        /// Declared as a concrete Dictionary, while the other models use IDictionary for
        /// ElementAttr.
        /// </summary>
        public Dictionary<string, string> ElementAttr { get; set; }
        public bool? ExpandAllEnabled { get; set; }
        public string ExpandedExpr { get; set; }
        /// <summary>
        /// Constants for ExpandEvent. The property starts null, so no expand event is chosen unless
        /// one is assigned.
        /// </summary>
        public static class ExpandEventType
        {
            public const string Click = "click";
            public const string DblClick = "dblclick";
        }
        public string ExpandEvent { get; set; }
        public bool? ExpandNodesRecursive { get; set; }
        public bool? FocusStateEnabled { get; set; }
        public string HasItemsExpr { get; set; }
        public string Height { get; set; }
        public string Hint { get; set; }
        public bool? HoverStateEnabled { get; set; }
        public string ItemsExpr { get; set; }
        public string ItemTemplate { get; set; }
        public string KeyExpr { get; set; }
        public string NoDataText { get; set; }
        public string ParentIdExpr { get; set; }
        public string RootValue { get; set; }
        public bool? RtlEnabled { get; set; }
        /// <summary>
        /// Constants for ScrollDirection. All three are lower case, and the property takes any
        /// string.
        /// </summary>
        public static class ScrollDirectionType
		{
            public const string Both = "both";
            public const string Vertical = "vertical";
            public const string Horizontal = "horizontal";
        }
        public string ScrollDirection { get; set; }
        public DxTextBoxClientModel SearchEditorOptions { get; set; }
        /// <summary>
        /// Constants for SearchMode. Unlike the select box and tag box models, this one adds an
        /// equals option.
        /// </summary>
        public static class SearchModeType
        {
            public const string Contains = "contains";
            public const string Startswith = "startswith";
            public const string Search_Equals = "equals";
        }
        public bool? SearchEnabled { get; set; }
        /// <summary>
        /// An array of field names, where the select box and tag box models take a single string.
        /// </summary>
        public string[] SearchExpr { get; set; }
        public string SearchMode { get; set; }
        public int? SearchTimeout { get; set; }
        public string SearchValue { get; set; }
        public string SelectAllText { get; set; }
        public bool? SelectByClick { get; set; }
        public string SelectedExpr { get; set; }
        /// <summary>
        /// Uses the library enum rather than a string, so there is no constants class for it.
        /// </summary>
        public SelectionMode? SelectionMode { get; set; }
        public bool? SelectNodesRecursive { get; set; }
        /// <summary>
        /// Constants for ShowCheckBoxesMode. selectAll is camel-cased while the others are lower
        /// case, so values must match these exactly.
        /// </summary>
        public static class ShowCheckBoxesModeType
        {
            public const string None = "none";
            public const string Normal = "normal";
            public const string SelectAll = "selectAll";
        }
        public string ShowCheckBoxesMode { get; set; }
        public int? TabIndex { get; set; }
        public bool? UseNativeScrolling { get; set; }
        public bool? VirtualModeEnabled { get; set; }
        public bool? Visible { get; set; }
        public string Width { get; set; }

    }
}

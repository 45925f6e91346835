/*
 * String constants naming presentation sub-types, each value spelled exactly as its own field
 * name. Because they are const, the compiler copies each value into every assembly that references
 * it, so changing a value takes effect there only after those assemblies are rebuilt. Ordinary
 * string equality is case-sensitive, so a value read elsewhere must match the spelling here
 * exactly; "ganttdiagram" would not equal GanttDiagram.
 */
using System;

namespace QuanoLix
{
    public static class PresentationSubTypes
    {
        public const String AffinityMatrix = "AffinityMatrix";
        public const String MultilevelDataSet = "MultilevelDataSet";
        public const String GanttDiagram = "GanttDiagram";
        public const String Diagram = "Diagram";
        public const String ActionBar = "ActionBar";
        public const String Explorer = "Explorer";
        public const String ExplorerObject = "ExplorerObject";
        public const String Application = "Application";
        public const String ApplicationObject = "ApplicationObject";
        public const String SelectorBasedObjectView = "SelectorBasedObjectView";
        public const String HtmlView = "HtmlView";
        public const String VisioDiagram = "VisioDiagram";
        public const String BookmarkDesktop = "BookmarkDesktop";
        public const String WPFComponent = "WPFComponent";
        public const String AttributeDataSet = "AttributeDataSet";
        public const String PictureMap = "PictureMap";
        public const String View = "View";
        public const String Selector = "Selector";
        public const String Publication = "Publication";
        public const String DocumentDesktop = "DocumentDesktop";
        public const String CollaborationDesktop = "CollaborationDesktop";
        public const String TreeDiagram = "TreeDiagram";
        public const String GalleryDiagram = "GalleryDiagram";
        public const String DesignTree = "DesignTree";
        public const String PropertyGrid = "PropertyGrid";
        public const String Calendar = "Calendar";
        public const String CardsView = "CardsView";
        public const String DataWorkbench = "DataWorkbench";
        public const String Widget = "Widget";

        /// <summary>
        /// The two Dummy entries follow the same rule, with the value equal to the field name.
        /// </summary>
        public const String DummyForCAItem = "DummyForCAItem";
        public const String DummyForBFItem = "DummyForBFItem";
    }

}

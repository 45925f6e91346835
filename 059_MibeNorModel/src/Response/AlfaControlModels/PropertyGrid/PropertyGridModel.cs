/*
 * Property grid presentation model. It holds a tree of property items, icon paths and captions for
 * the grid's switch, expand, collapse and collapse-all controls, and flags for content-only
 * display and toolbar rendering.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.AlfaControlModels.PropertyGrid
{
    public class PropertyGridModel : PresentationObjectModel
    {
        /// <summary>
        /// Compile-time constant of 1, so its value is copied into callers when they are built.
        /// </summary>
        public const int DefaultDropDownSelectedValueOffset = 1;

        public bool IsContentOnly { get; set; }

        public bool AllowToolbarRendering { get; set; }

        public IList<PropertyGridPropertyItemBase> Items { get; set; }

        public string SwitchViewIconRelPath { get; set; }

        public string SwitchViewText { get; set; }

        public string ExpandEmbedPropIconRelPath { get; set; }

        public string CollapseEmbedPropIconRelPath { get; set; }

        public string ExpandCategoryIconRelPath { get; set; }

        public string CollapseCategoryIconRelPath { get; set; }

        public string CollapseAllIconRelPath { get; set; }

        public string CollapseAllText { get; set; }

        public string SwitchContentIconRelPath { get; set; }

        public string SwitchContentText { get; set; }
    }
}

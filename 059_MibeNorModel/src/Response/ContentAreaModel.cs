/*
 * Describes a tabbed content area: its captions, toolbar element IDs, the event and command names
 * the client raises, configuration propagation texts, and its pages, each holding content items.
 * Most string members start empty rather than null, while Pages starts null. The area's element ID
 * is built from the inherited Id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// ContentArea model
    /// </summary>
    public class ContentAreaModel : ResponseModelPart
    {
        public string Caption { get; set; } = string.Empty;
        public string Subcaption { get; set; } = string.Empty;
        /// <summary>
        /// Fixed default element IDs, so every area gets the same value unless one is set.
        /// </summary>
        public string ContentAreaToolbarId { get; set; } = "content-area-toolbar";
        public string ContentAreaPageToolbarId { get; set; } = "content-area-page-toolbar";
        public string FetchItemEvent { get; set; } = string.Empty;
        public string ChangePageCaptionEvent { get; set; } = string.Empty;
        public string OpenItemEvent { get; set; } = string.Empty;
        public string SaveCustomSettingsEvent { get; set; } = string.Empty;
        public string KeepConfigEvent { get; set; } = string.Empty;
        public string UpdateConfigEvent { get; set; } = string.Empty;
        public string DWBSwitchPerspectiveCommand { get; set; } = string.Empty;
        public string LayoutCsmDataTag { get; set; } = string.Empty;
        public string LayoutCsmData { get; set; } = string.Empty;
        public string MoreTextCaption { get; set; } = string.Empty;
        /// <summary>
        /// Nullable but starts false, so it reads as off until set otherwise.
        /// </summary>
        public bool? TableOfContentMode { get; set; } = false;
        public string ConfigPropagationPrompt { get; set; } = string.Empty;
        public string ConfigPropagationKeepText { get; set; } = string.Empty;
        public string ConfigPropagationUpdateText { get; set; } = string.Empty;

        public IconModel Icon { get; set; } = null;/*default value*/ 
        public bool IsReadOnly { get; set; } = false/*default value*/; 

        /// <summary>
        /// JsonProperty marks the list for Newtonsoft.Json serialization; it has no initial value
        /// and stays null until assigned.
        /// </summary>
        [JsonProperty]
        public IList<ContentPageModel> Pages { get; set; }

        public string ContentAreaID
        {
            get
            {
                // A null Id falls back to empty, giving "-content-area"; Id "view1" gives
                // "view1-content-area".
                return ContentAreaModel.GetContentAreaID(Id ?? string.Empty);
            }
        }

        /// <summary>
        /// Static, so the same ID can be built from a view ID without an instance; a null argument
        /// concatenates as empty and yields just the suffix.
        /// </summary>
        public static string GetContentAreaID(string objectViewID)
        {
            return objectViewID + "-content-area";
        }

        public int? SelectedTabIndex { get; set; }

        /// <summary>
        /// Stores the current view ID before loading items upon refresh
        /// </summary>
        public string ViewID { get; set; }

        /// <summary>
        /// This flag determines if the ContentPage tabs should be hidden on single page view.
        /// </summary>
        public bool? AutoHideContentPageTabs { get; set; }

        /// <summary>
        /// Nullable flags here leave the value unset rather than false until assigned.
        /// </summary>
        public bool? ItemsAdded { get; set; }

        public IconModel InfoIcon { get; set; }
    }
}

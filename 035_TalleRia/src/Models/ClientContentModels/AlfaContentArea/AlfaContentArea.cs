/*
 * Defines the client models for a content area, its pages and the items on each page. The area
 * model carries element ids, toolbar and multi-view options, names of server events and commands
 * kept as strings that default to empty, and layout data keyed by string. Its constructor sets the
 * inherited Type to a fixed marker. A page holds captions, a toolbar and a list of items, and each
 * item holds captions, element ids, a toolbar, a data quality hint and an optional preview
 * response.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;
using System;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels.AlfaContentArea {
	public class AlfaContentAreaClientModel : AlfaControlClientModelBase {
		public string ViewID { get; set; }
		public string ToolbarContainerId { get; set; }
		public string PageToolbarContainerId { get; set; }
		public string HostLocation { get; set; }
		/// <summary>
		/// Starts as an empty toolbar model rather than null, while MultiViewOptions starts null.
		/// </summary>
		public ToolbarClientModel ToolbarOptions { get; set; } = new ToolbarClientModel();
		public DxMultiViewClientModel MultiViewOptions { get; set; }
		/// <summary>
		/// Event and command names default to empty strings, so an unset one reads as empty rather
		/// than null.
		/// </summary>
		public string FetchItemEvent { get; set; } = string.Empty;
		public string ChangePageCaptionEvent { get; set; } = string.Empty;
		public string OpenItemEvent { get; set; } = string.Empty;
		public string SaveCustomSettingsEvent { get; set; } = string.Empty;
		public string KeepConfigEvent { get; set; } = string.Empty;
		public string UpdateConfigEvent { get; set; } = string.Empty;
		public string DWBSwitchPerspectiveCommand { get; set; } = string.Empty;
		public string LayoutCsmDataTag { get; set; } = string.Empty;
		public Dictionary<string, object> LayoutCsmData { get; set; }
		public bool? ItemsAdded { get; set; }
		public bool IsReadOnly { get; set; } = false;
		public List<string> TabSelectList { get; set; } = new List<string>();
		public bool? TableOfContentMode { get; set; }
		public string AdjustItemHeightToContMarkerClass { get; set; } = string.Empty;

		/// <summary>
		/// Type is inherited from the base class; setting it here gives every new instance the
		/// content-area marker.
		/// </summary>
		public AlfaContentAreaClientModel() {
			// Matches BriritorHtmlPageConstants.ContentArea; change both together.
			Type = "content-area";
		}
	}
	public class AlfaContentItemClientModel {
		public string ButtonID { get; set; } = string.Empty;
		public string Caption { get; set; } = string.Empty;
		public string CaptionId { get; set; } = string.Empty;
		public string CaptionLink { get; set; } = string.Empty;
		public bool AdjustToContent { get; set; }
		public string ItemHtmlElementID { get; set; } = string.Empty;
		public AlfaPresentationToolbarContentClientModel Toolbar { get; set; }
		public string DataQualityHintButtonId { get; set; }
		public DataQualityHintClientModel DataQualityHint { get; set; }
		public AlfaResponseClientModel PreviewViewModel { get; set; }
		/// <summary>
		/// Nullable, so null stays distinct from false.
		/// </summary>
		public Nullable<bool> IsCategorizedVisualItem { get; set; }
	}
	public class AlfaContentPageClientModel {
		/// <summary>
		/// ID, ButtonID and Caption start as empty strings, but Items starts null, so check it
		/// before iterating.
		/// </summary>
		public string ID { get; set; } = "";
		public string ButtonID { get; set; } = "";
		public string Caption { get; set; } = "";
		public string Subcaption { get; set; } = string.Empty;
		public AlfaPresentationToolbarContentClientModel ToolbarOptions { get; set; } = new AlfaPresentationToolbarContentClientModel();
		public IList<AlfaContentItemClientModel> Items { get; set; }
	}
}

using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// <see href='https://js.devexpress.com/Documentation/ApiReference/UI_Components/dxTabPanel/'/>
    /// </summary>
    public class DxTabPanelClientModel
    {
        public string? AccessKey { get; set; }  // readonly

        /// <summary>
        /// Animation is off unless a caller turns it on.
        /// </summary>
        public bool? AnimationEnabled { get; set; } = false;

        /// <summary>
        /// Typed as object so any shape of data can be handed to the widget unchanged.
        /// </summary>
        public object? DataSource { get; set; }

        /// <summary>
        /// Additional attributes for the root DOM element.
        /// </summary>
        public IDictionary<string, string>? ElementAttr { get; set; }

        public bool? FocusStateEnabled { get; set; }

        /// <summary>
        /// Per the inline notes, size is left to the widget because the surrounding container does
        /// not own it.
        /// </summary>
        public string? Height { get; set; } // container isn't owner.

        public string? Hint { get; set; }

        public bool? HoverStateEnabled { get; set; }

        public int? ItemHoldTimeout { get; set; }

        /// <summary>
        /// Never null: starts as an empty object, so Items always serializes with a value even when
        /// no tab items are set.
        /// </summary>
        public object Items { get; set; } = new object();

        public string? ItemTemplate { get; set; }

        public string? NoDataText { get; set; }  // readonly

        public bool? RtlEnabled { get; set; } // readonly

        /// <summary>
        /// Index into Items of the tab selected first.
        /// </summary>
        public int? SelectedIndex { get; set; }

        public bool? ShowNavButtons { get; set; }

        /// <summary>
        /// Stays false unless the tabs sit on top; per the inline note, swiping with tabs elsewhere
        /// causes script event errors.
        /// </summary>
        public bool? SwipeEnabled { get; set; } = false; // wird auf true gesetzt, wenn die Tabs oben liegen. Sonst gibt es im JS Event-Fehlermeldungen.

        public int? TabIndex { get; set; }

        public bool? Visible { get; set; } // readonly

        public string? Width { get; set; } // container isn't owner.
    }
}

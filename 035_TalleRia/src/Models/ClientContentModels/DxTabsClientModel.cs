/*
 * Holds every option of a tab strip as an optional value. No property has a default, so a new
 * instance sets nothing. Items are plain strings, and SelectionMode is meant to take one of the
 * two constants declared alongside it.
 */
using DevExtreme.AspNet.Mvc;

using System.Collections.Generic;


namespace TalleRia.Models.ClientContentModels
{
    public class DxTabsClientModel
    {
        public string AccessKey { get; set; }
        /// <summary>
        /// Disabled and RepaintChangesOnly are strings here, not bools, so callers must pass their
        /// text form.
        /// </summary>
        public string Disabled { get; set; } 
        public IDictionary<string, string> ElementAttr { get; set; } 
        public bool? FocusStateEnabled { get; set; } 
        public string Height { get; set; } 
        public string Hint { get; set; } 
        public bool? HoverStateEnabled { get; set; } 
        public int? ItemHoldTimeout { get; set; } 
        public string[] Items { get; set; } 
        public string ItemTemplate { get; set; }
        public string KeyExpr { get; set; } 
        public string NoDataText { get; set; } 
        public string RepaintChangesOnly { get; set; }
        public bool? RtlEnabled { get; set; } 
        public bool? ScrollByContent { get; set; } 
        public bool? ScrollingEnabled { get; set; } 
        public int? SelectedIndex { get; set; } 
        public const string SelectionMode_Single = "single";
        public const string SelectionMode_Multiple = "multiple";
        /// <summary>
        /// A free string. Only the single and multiple constants above are declared for it.
        /// </summary>
        public string SelectionMode { get; set; } 
        public bool? ShowNavButtons { get; set; } 
        public int? TabIndex { get; set; } 
        public bool? Visible { get; set; } 
        public string Width { get; set; } 
    }
}

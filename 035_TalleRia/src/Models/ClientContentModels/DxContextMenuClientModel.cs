/*
 * Settings bag for a context menu. It covers where items come from (DataSource, the field names in
 * the *Expr properties and ItemsSourceType), how submenus open and in which direction, and the
 * general look and state flags. All properties except ItemsSourceType start null. The nested
 * static classes hold the string values that the string-typed mode properties are meant to take.
 */
using TalleRia.Models.ClientContentModels.DxCommon;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels {
    public class DxContextMenuClientModel {
        /// <summary>
        /// These constants are capitalized, unlike the lowercase mode strings elsewhere in these
        /// models, and C# string equality is case-sensitive, so "fixed" would not match Fixed.
        /// </summary>
        public static class ContextMenuSourceTypes {
            public const string Fixed = "Fixed";
            public const string Dynamic = "Dynamic";
        }

        public static class SubmenuDirectionType {
            public const string Auto = "auto";
            public const string Left = "left";
            public const string Right = "right";
        }

        public DxContextMenuClientModel() {
        }

        public string AccessKey {
            get;
            set;
        }
        public bool? ActiveStateEnabled {
            get;
            set;
        }
        public DxAnimationClientModel Animation {
            get;
            set;
        }
        public string CssClass {
            get;
            set;
        }
        /// <summary>
        /// DataSource is typed as object, so any collection or data-source description can be
        /// assigned, and its shape is not checked here.
        /// </summary>
        public object DataSource {
            get;
            set;
        }
        public bool? Disabled {
            get;
            set;
        }
        public string DisabledExpr {
            get;
            set;
        }
        public string DisplayExpr {
            get;
            set;
        }
        public Dictionary<string, string> ElementAttr {
            get;
            set;
        }
        public bool? FocusStateEnabled {
            get;
            set;
        }
        /// <summary>
        /// Height and Width are strings rather than numbers, so whatever text is set passes through
        /// unchanged.
        /// </summary>
        public string Height {
            get;
            set;
        }
        public bool? HideOnOutsideClick {
            get;
            set;
        }
        public string Hint {
            get;
            set;
        }
        public bool? HoverStateEnabled {
            get;
            set;
        }
        public string ItemsExpr {
            get;
            set;
        }
        public string ItemsSourceType {
            get;
            set;
        } = DxContextMenuClientModel.ContextMenuSourceTypes.Fixed;
        public string ItemTemplate {
            get;
            set;
        }
        public DxPositionConfigClientModel Position {
            get;
            set;
        }
        public bool? RtlEnabled {
            get;
            set;
        }
        public bool? SelectByClick {
            get;
            set;
        }
        public string SelectedExpr {
            get;
            set;
        }
        public string SelectedItem {
            get;
            set;
        }
        public string SelectionMode {
            get;
            set;
        }
        /// <summary>
        /// ShowEvent and ShowSubmenuMode share one model type, so the same object shape configures
        /// both.
        /// </summary>
        public DxCommon.DxShowSubmenuModeClientModel ShowEvent {
            get;
            set;
        }
        public DxCommon.DxShowSubmenuModeClientModel ShowSubmenuMode {
            get;
            set;
        }
        /// <summary>
        /// SubmenuDirection is meant to hold a SubmenuDirectionType value, but any string is
        /// accepted.
        /// </summary>
        public string SubmenuDirection {
            get;
            set;
        }
        public int? TabIndex {
            get;
            set;
        }
        public string Target {
            get;
            set;
        }
        public bool? Visible {
            get;
            set;
        }
        public string Width {
            get;
            set;
        }
    }
}

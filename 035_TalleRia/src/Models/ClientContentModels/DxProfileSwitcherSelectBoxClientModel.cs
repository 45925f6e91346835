/*
 * Settings for a profile-switching select box. DataSource is typed to a list of
 * DxProfileSwitcherItemClientModel, and the defaults read display text through caption and values
 * through id, with a filled style, a top label and auto width.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels {
    public class DxProfileSwitcherSelectBoxClientModel {
        public const string StandardButton_DropDown = "dropDown";
        public const string StandardButton_Clear = "clear";
        /// <summary>
        /// The lowercase startswith and contains are the values SearchMode is meant to take.
        /// </summary>
        public const string SearchMode_StartsWith = "startswith";
        public const string SearchMode_Contains = "contains";

        public string Height {
            get;
            set;
        }
        public int? TabIndex {
            get;
            set;
        }
        public string Label {
            get;
            set;
        }
        public string LabelLocation { get; set; } = "top";
        public string Value {
            get;
            set;
        }
        public int? MinSearchLength {
            get;
            set;
        }
        public string NoDataText {
            get;
            set;
        }
        public string Placeholder{ get; set; }
        public string DisplayExpr { get; set; } = "caption";
        public string ValueExpr { get; set; } = "id";
        public string SearchExpr {
            get;
            set;
        }
        public string SearchMode {
            get;
            set;
        }
        public List<DxProfileSwitcherItemClientModel> DataSource {
            get;
            set;
        }
        /// <summary>
        /// Items is untyped and separate from the typed DataSource list.
        /// </summary>
        public object Items {
            get;
            set;
        }
        public string StylingMode { get; set; } = "filled";
        /// <summary>
        /// ElementAttr starts as an empty dictionary, unlike the other models, so entries can be
        /// added without a null check.
        /// </summary>
        public IDictionary<string, string> ElementAttr { get; set; } = new Dictionary<string, string>();
        public string Width {
            get;
            set;
        } = "auto";
        /// <summary>
        /// SearchEnabled is expression-bodied with no setter, so it always reads false and cannot
        /// be assigned.
        /// </summary>
        public bool SearchEnabled => false;

        /// <summary>
        /// Buttons is an untyped array, so any mix of entries can be stored in it.
        /// </summary>
        public object [] Buttons {
            get;
            set;
        }
        public DxPopupClientModel DropDownOptions {
            get;
            set;
        }




    }
}

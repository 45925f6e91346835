/*
 * Settings for a list control, layered on DxBaseControlClientModel. Data comes from DataSource or
 * DataSourceOptions, items are read through the KeyExpr, DisplayExpr and SearchExpr field names,
 * and selection is held in Value and SelectedItemKeys. Several properties carry defaults, so a
 * freshly built instance already has a top label, key and value field names, selection controls
 * shown, select-by-click on, and scrollBottom paging.
 */
using TalleRia.Models.ClientContentModels.DxCommon;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels {
    public class DxListClientModel : DxBaseControlClientModel {

        public static class SelectionModeType {
            public const string All = "all";
            public const string Multiple = "multiple";
            public const string None = "none";
            public const string Single = "single";
        }

        public string Label {
            get;
            set;
        }
        public string LabelLocation {
            get;
            set;
        } = "top";
        public object DataSource {
            get;
            set;
        }
        public DxDataSourceClientModel DataSourceOptions {
            get;
            set;
        }
        /// <summary>
        /// The defaults are KeyExpr key, DisplayExpr value and SearchExpr value. Left alone, the
        /// display field and the search field therefore name the same item field.
        /// </summary>
        public string KeyExpr {
            get;
            set;
        } = "key";
        public string DisplayExpr {
            get;
            set;
        } = "value";
        public bool ShowSelectionControls {
            get;
            set;
        } = true;
        public bool? Grouped {
            get;
            set;
        }
        public string GroupTemplate {
            get;
            set;
        }
        public bool? CollapsibleGroups {
            get;
            set;
        }
        public string SearchExpr {
            get;
            set;
        } = "value";
        public string ItemTemplate {
            get;
            set;
        }
        /// <summary>
        /// SelectionMode is a free string with no default. SelectionModeType lists the intended
        /// values.
        /// </summary>
        public string SelectionMode {
            get;
            set;
        }
        public bool? SearchEnabled {
            get;
            set;
        }
        /// <summary>
        /// Value and SelectedItemKeys are both string lists, and nothing here keeps them in step.
        /// </summary>
        public IList<string> Value {
            get;
            set;
        }
        public IList<string> SelectedItemKeys {
            get;
            set;
        }
        public string Height {
            get;
            set;
        }
        public string Width {
            get;
            set;
        }
        public int? TabIndex {
            get;
            set;
        }
        public IDictionary<string, string> ElementAttr {
            get;
            set;
        }
        public bool SelectByClick {
            get;
            set;
        } = true;
        public DxSortable ItemDragging {
            get;
            set;
        }
        public DxTextBoxClientModel SearchEditorOptions {
            get;
            set;
        }
        public string PageLoadMode {
            get;
            set;
        } = "scrollBottom";
        /// <summary>
        /// UseNativeScrolling is nullable but initialized to false, so it is null only when a
        /// caller clears it.
        /// </summary>
        public bool? UseNativeScrolling {
            get;
            set;
        } = false;
        public string NoDataText {
            get;
            set;
        } 
        public string NoDataTextTemplate {
            get;
            set;
        }
        }
}

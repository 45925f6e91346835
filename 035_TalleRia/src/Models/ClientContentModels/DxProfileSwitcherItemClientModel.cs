namespace TalleRia.Models.ClientContentModels {
    /// <summary>
    /// One entry of the profile switcher's data source; the select box shows Caption and takes Id
    /// as its value (see DisplayExpr and ValueExpr of DxProfileSwitcherSelectBoxClientModel).
    /// </summary>
    public class DxProfileSwitcherItemClientModel {
        public DxProfileSwitcherItemClientModel(string id, string caption, string description, bool selected) {
            Id = id;
            Caption = caption;
            Description = description;
            Selected = selected;
        }
        public string Id {
            get;
            set;
        }
        public string Caption {
            get;
            set;
        }
        public string Description {
            get;
            set;
        }
        public bool Selected {
            get;
            set;
        }
        public string Icon {
            get;
            set;
        }
        public string KbShortcutKey {
            get;
            set;
        }
        /// <summary>
        /// Markup of the entry rendered on the server.
        /// </summary>
        public string Template {
            get;
            set;
        }
    }
}

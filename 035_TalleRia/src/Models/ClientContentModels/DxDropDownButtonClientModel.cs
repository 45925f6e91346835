using System.Collections.Generic;
using DevExtreme.AspNet.Mvc;

namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Options of the client drop-down button: a button that opens a list of items in a popup.
    /// </summary>
    public class DxDropDownButtonClientModel
    {
        public string Text { get; set; }

        public ButtonStylingMode? StylingMode { get; set; }

        public string Icon { get; set; }

        public bool? ShowArrowIcon { get; set; }

        public IDictionary<string, string> ElementAttr { get; set; }

        public bool? Visible { get; set; }

        public DxPopupClientModel DropDownOptions { get; set; }

        public IList<DxDropDownButtonItemClientModel> Items { get; set; }

        public IList<DxDropDownButtonItemClientModel> DataSource { get; set; }
    }
}

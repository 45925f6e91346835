namespace MibeNor.Model.Response
{
    /// <summary>
    /// State shared by menu items. A nullable flag left null means that state was not set.
    /// </summary>
    public class MenuItemStateModel
    {
        public string[] Path { get; set; } // the path of the menu item

        public string Id { get; set; } // Id for handling server events.
        public string CustomId { get; set; } // Id shown to the user customer.
        public string ImageRelPath { get; set; } // image-rel-path
        public string Icon { get; set; }
        public bool? Selected { get; set; }
        public bool? Checked { get; set; }
        public bool? IsDisabled { get; set; }
        public bool? Visible { get; set; }
    }
}

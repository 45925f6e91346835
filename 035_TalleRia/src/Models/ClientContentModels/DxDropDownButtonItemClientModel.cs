namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// One item of a drop-down button: Key is sent back when chosen, Value is shown.
    /// </summary>
    public class DxDropDownButtonItemClientModel
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Icon { get; set; }

        public string KbShortcutKey { get; set; }

        public string Template { get; set; }
    }
}

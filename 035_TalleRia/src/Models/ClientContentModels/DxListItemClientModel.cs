namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// One item of a client list: Key identifies it, Value is the shown text.
    /// </summary>
    public class DxListItemClientModel
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Hint { get; set; }

        public string Icon { get; set; }

        public bool? Selected { get; set; }

        /// <summary>
        /// The item's rendered HTML, shown in place of Value.
        /// </summary>
        public string Template { get; set; }
    }
}

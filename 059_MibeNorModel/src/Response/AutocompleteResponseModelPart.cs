/*
 * Holds the autocomplete entries returned as one response part; each entry carries display text,
 * key and value, and optional flags.
 */
namespace MibeNor.Model.Response
{
    public class AutocompleteItem
    {
        public string Id { get; set; }
        public string State { get; set; }
        public string Class { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Nullable, so an unset flag stays distinct from an explicit false.
        /// </summary>
        public bool? Selected { get; set; }
        public bool? ShowOnClick { get; set; }
        public string Category { get; set; }
        public string Icon { get; set; }
        public string IconClass { get; set; }
        public string Hint { get; set; }
    }

    public class AutocompleteResponseModelPart : ResponseModelPart
    {
        /// <summary>
        /// Starts as an empty array, so readers see zero items instead of null when nothing is
        /// assigned.
        /// </summary>
        public AutocompleteItem[] Items { get; set; } = new AutocompleteItem[] { };
    }
}

/*
 * One row of a property grid sent to the client: a named and described value, with nullable flags
 * for how it is shown and edited, an icon URL, display text and an optional drop-down box.
 */
namespace TalleRia.Models.ClientContentModels.AlfaPropertyGrid
{
    public class AlfaPropertyGridDataItemClientModel
    {

        public string? Id { get; set; }

        public int? CategoryIndex { get; set; }
        public string? PropertyName { get; set; }
        public string? PropertyDescription { get; set; }
        /// <summary>
        /// Each flag is a nullable bool, so an unset flag is null rather than false.
        /// </summary>
        public bool? IsIcon { get; set; }

        public bool? IsColor { get; set; }
        public bool? IsBoolean { get; set; }
        public bool? IsDate { get; set; }
        public bool? IsExternalEditor { get; set; }
        /// <summary>
        /// The value is typed as object, so it is sent in whatever runtime form it holds, while
        /// DisplayValue is kept as a separate string.
        /// </summary>
        public object? PropertyValue { get; set; }
        public string? IconUrl { get; set; }
        public bool? IsEditable { get; set; }
        public bool? IsReadOnly { get; set; }
        public string? DisplayValue { get; set; }
        public DxDropDownBoxClientModel? DropDownBox { get; set; }
    }
}

/*
 * Addresses a menu item by path and id and sets its state. Each flag and the icon default to null,
 * so an unset value can be told apart from false.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class MenuItemStateClientModel
    {
        public string[] Path { get; set; }

        public string? Id { get; set; }

        public bool? BriritorSelected { get; set; } = null;
        public bool? Selected { get; set; } = null;
        public bool? Disabled { get; set; } = null;
        public bool? Visible { get; set; } = null;

        public string? Icon { get; set; } = null;
    }
}

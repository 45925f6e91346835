namespace TalleRia.Models.ClientContentModels
{
    // Kann ein Image-Objekt sein

    public class MastheadImageClientModel : MastheadElementBaseClientModel
    {
        // string-Property icon für den Pfad des Bilds
        public string? icon { get; set; }
        // Objekt elementAttr für die Parameter (Bsp: width, height, stretchImage, etc.)
        public object? elementAttr { get; set; }

        // Alternativer Bildtext wenn es nicht angezeigt werden kann
        public string? altText { get; set; }

        // Tooltip wenn man mit der Maus drüber fährt
        public string? tooltip { get; set; }

        // Link wenn man auf das Image clickt
        public string? linkHref {  get; set; }

        /// <summary>
        /// Off by default, so a click navigates home only when this is set.
        /// </summary>
        public bool navigateHomeOnClick { get; set; } = false;
    }
}

using MibeNor.Model.Response;

namespace TalleRia.Models
{
    /// <summary>
    /// Model of the page layout: the page's title, the wallpaper the server sends for it and the
    /// kind of content the page starts with (the application link event, or "logout").
    /// </summary>
    public class LayoutDataModel
    {
        public string PageTitle { get; set; }

        public WallpaperResponseModel Wallpaper { get; set; }

        public string ContentType { get; set; }
    }
}

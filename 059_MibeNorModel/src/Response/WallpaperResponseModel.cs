/*
 * Response part carrying a default page title that starts empty.
 */
namespace MibeNor.Model.Response
{
    public class WallpaperResponseModel : ResponseModelPart
    {
        public string DefaultPageTitle { set; get; } = string.Empty;
    }
}

/*
 * Response part carrying an image string with integer position, size, horizontal scroll position
 * and a right-to-left culture flag.
 */
namespace MibeNor.Model.Response
{
    public class PresentationPageImageModel : ResponseModelPart
    {
        public string Image { get; set; } = string.Empty;

        public bool IsRightToLeftCulture { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int XScrollPos { get; set; }
    }
}

using MibeNor.Model.Response;

namespace TalleRia.Models
{
    /// <summary>
    /// An icon of the model together with the CSS classes the client puts on its element.
    /// </summary>
    public class ExtendedIconModel
    {
        public IconModel Icon { get; set; }

        public string Classes { get; set; }
    }
}

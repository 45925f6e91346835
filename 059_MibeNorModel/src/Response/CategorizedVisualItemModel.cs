/*
 * Holds the caption, description, category, colors, placeholder and image text for one categorized
 * visual item sent as a response part.
 */
namespace MibeNor.Model.Response
{
    public class CategorizedVisualItemModel : ResponseModelPart
    {
        public CategorizedVisualItemModel()
        {
        }
        public string Caption { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public string SecondaryPlaceholder { get; set; }

        public string CategoryChartColor { get; set; }

        public string CategoryFgColor { get; set; }

        public string Image { get; set; }

        

    }
}

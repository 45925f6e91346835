/*
 * Accordion item with text, title, template, HTML and title template; Expand and Visible default
 * to true but stay nullable.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DxAccordionItemClientModel
    {

        public string? Text { get; set; }

        public string? Title { get; set; }

        public string? Template { get; set; }

        public string? HTML { get; set; }

        public bool? Expand { get; set; } = true;

        public bool? Visible { get; set; } = true;

        public string? TitleTemplate { get; set; }
    }
}

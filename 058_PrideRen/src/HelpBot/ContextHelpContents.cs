namespace PrideRen.HelpBot
{
    /// <summary>
    /// Help page of one button of a presentation object, as HelpBotClient builds it: where it
    /// belongs (view, presentation object, class), the button, and the help HTML and its URL.
    /// </summary>
    public class ContextHelpContents
    {
        public string ViewName { get; set; }
        public string PresentationObjectName { get; set; }
        public string ClassName { get; set; }
        public string ClassCaption { get; set; }
        public string ButtonName { get; set; }
        public string ButtonCaption { get; set; }
        public string HelpContent { get; set; }
        public string HelpUrl { get; set; }
    }
}

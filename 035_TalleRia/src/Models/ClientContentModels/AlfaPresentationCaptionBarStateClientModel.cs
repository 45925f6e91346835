/*
 * Carries the state of a presentation caption bar to the client. This covers the bar and the
 * parent view it belongs to, the presentation object, a message with a hint, and the bar's kind.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class AlfaPresentationCaptionBarStateClientModel : AlfaControlClientModelBase
    {
        public AlfaPresentationCaptionBarStateClientModel()
        {
            Type = "presentation-captionbar-state";
        }

        public string PresentationCaptionBarId { get; set; }

        public string ParentViewId { get; set; }

        public string PresentationObjectId { get; set; }

        public string CaptionBarMessage { get; set; }

        public string Hint { get; set; }

        /// <summary>
        /// Meant to take one of the CaptionBarTypes strings. Because the property is a plain
        /// string, any value is accepted.
        /// </summary>
        public string CaptionBarType { get; set; }

        public static class CaptionBarTypes
        {
            public const string Info = "Info";
            public const string Warning = "Warning";
            public const string Error = "Error";
            public const string Exception = "Exception";
        }
    }
}

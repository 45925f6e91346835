/*
 * Hint text with background, text and border colors, plus a base object reference, a view name and
 * a server event name.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class DataQualityHintClientModel
    {
        public string Hint { get; set; }

        public string BgColor { get; set; }

        public string Color { get; set; }

        public string BorderColor { get; set; }

        public string BaseObjRef { get; set; }

        public string ViewName { get; set; }

        public string ServerEventName { get; set; }
    }
}

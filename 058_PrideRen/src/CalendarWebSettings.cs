/*
 * Serializable calendar settings that hold a selection string, which starts empty rather than
 * null. CreateHashKey builds the storage key from a presentation object with the "CLNDR" tag.
 */
using System.Runtime.Serialization;

namespace PrideRen
{
    [DataContract]
    public class CalendarWebSettings
    {
        private string selection = "";
        public CalendarWebSettings()
        {
        }
        [DataMember]
        public string Selection
        {
            get { return selection; }
            set { selection = value; }
        }

        public static string CreateHashKey(AlfaPresentationObject aPO)
        {
            return AlfaPresentationObject.CreateHashKey(aPO, "CLNDR");
        }
    }
}

using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Calendar settings of a Teams app registration, read from the attributes of its
    /// CalendarSettings element.
    /// </summary>
    public class TeamsCalendarSettings
    {
        /// <summary>How many months of calendar events are synchronised.</summary>
        public int NumMonthsSync = 1;

        /// <summary>
        /// Reads the attributes of the element the reader stands on; a missing attribute keeps its
        /// default.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int iValue;
            if (XmlSerializableUtils.GetIntValue(reader, "NumMonthsSync", out iValue))
            {
                NumMonthsSync = iValue;
            }
        }
    }
}

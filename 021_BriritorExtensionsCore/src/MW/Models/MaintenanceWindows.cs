using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Briritor.Extensions.Core.MW.Models
{
    /// <summary>
    /// Key of the stored XML object that holds the maintenance window configuration.
    /// </summary>
    public class MWConstants
    {

        /// <summary>
        /// The maintenance windows configuration
        /// </summary>
        public const string MaintenanceWindowConfig = "MaintenanceWindows";

    }

    /// <summary>
    /// The maintenance windows configuration model
    /// </summary>
    [XmlRoot(ElementName = "MaintenanceWindows")]
    public class MaintenanceWindows
    {

        /// <summary>
        /// Repeated MaintenanceWindow elements appear directly under the root, with no wrapper
        /// element.
        /// </summary>
        [XmlElement(ElementName = "MaintenanceWindow")]
        public List<MaintenanceWindow> MaintenanceWindow { get; set; }

    }

    /// <summary>
    /// Maintenance window information
    /// </summary>
    [XmlRoot(ElementName = "MaintenanceWindow")]
    public class MaintenanceWindow
    {

        /// <summary>
        /// Weekly windows use the DayOfWeek attribute. The manager parses it into the DayOfWeek
        /// enum, so the value must be an enum member name.
        /// </summary>
        [XmlAttribute(AttributeName = "DayOfWeek")]
        public string DayOfWeek { get; set; }
        /// <summary>
        /// Day of the month for the monthly maintenance window
        /// </summary>
        [XmlAttribute(AttributeName = "DayOfMonth")]
        public int DayOfMonth { get; set; }
        /// <summary>
        /// Do not serialize this element
        /// </summary>
        [XmlIgnore]
        public bool DayOfMonthSpecified;
        /// <summary>
        /// The start time of the maintenance window in the format "hh:mm:ss"
        /// </summary>
        [XmlAttribute(AttributeName = "StartTime")]
        public string StartTime { get; set; }
        /// <summary>
        /// The end time of the maintenance window in the format "hh:mm:ss"
        /// </summary>
        [XmlAttribute(AttributeName = "EndTime")]
        public string EndTime { get; set; }
        /// <summary>
        /// The date of the maintenance window in the format specified in Format or the app's default format
        /// </summary>
        [XmlAttribute(AttributeName = "Date")]
        public string Date { get; set; }
        /// <summary>
        /// The format of the date attribute
        /// </summary>
        [XmlAttribute(AttributeName = "Format")]
        public string Format { get; set; }
        /// <summary>
        /// The maintenance action to perform
        /// </summary>
        [XmlAttribute(AttributeName = "Action")]
        public MWAction Action { get; set; }

        /// <summary>
        /// The start date time of the maintenance window
        /// </summary>
        [XmlIgnore]
        public DateTime Start { get; set; }
        /// <summary>
        /// The end date time of the maintenance window
        /// </summary>
        [XmlIgnore]
        public DateTime End { get; set; }

    }
}

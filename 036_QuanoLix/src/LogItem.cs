using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Serializable configuration for logging.
	/// Contains logging behavior and log level associated log subject.
	/// </summary>
	public class LogItem: IAlfaXmlSerializable
	{
        /// <summary>
        /// log subject
        /// </summary>
		public LogSubjects Subject;
        /// <summary>
        /// log level based on NLog log config level
        /// </summary>
		public LogLevelDepth Level = LogLevelDepth.None;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aSubject">log subject</param>
        /// <param name="aLevel">NLog log level</param>
		public LogItem(LogSubjects aSubject = LogSubjects.None, LogLevelDepth aLevel = LogLevelDepth.None)
		{
			Subject = aSubject;
			Level = aLevel;
		}

        /// <summary>
        /// Initilize log item from a <see cref="XmlReader"/> object
        /// </summary>
        /// <param name="xmlReader">xml reader</param>
		public void ReadXml(XmlReader xmlReader)
		{
			// Missing or unparseable attributes fall back to the given defaults, so an empty
			// LogItem element yields subject None, level None and all three targets off.
			Subject = XmlSerializableUtils.GetEnum<LogSubjects>(xmlReader, "Subject", LogSubjects.None);
			Level = XmlSerializableUtils.GetEnum<LogLevelDepth>(xmlReader, "Level", LogLevelDepth.None);
			File = XmlSerializableUtils.GetBoolean(xmlReader, "File", false);
			External = XmlSerializableUtils.GetBoolean(xmlReader, "External", false);
			Event = XmlSerializableUtils.GetBoolean(xmlReader, "Event", false);
		}

		/// <summary>
        /// Writes the config object into a xml
        /// </summary>
        /// <param name="xmlWriter">xml writer</param>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			// Attribute names here must stay the same as those read in ReadXml, because LogConfig
			// reads these elements back through that method.
			xmlWriter.WriteStartElement(XMLTAG);

			XmlSerializableUtils.WriteEnum(xmlWriter, "Subject", Subject);
			XmlSerializableUtils.WriteEnum(xmlWriter, "Level", Level);

			// The three target flags are stored alongside the level, so an item can be at a
			// non-None level while sending to no target at all.
			XmlSerializableUtils.WriteBoolean(xmlWriter, "File", File);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "External", External);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "Event", Event);

			xmlWriter.WriteEndElement();
		}
		/// <summary>
		/// tag for serialization
		/// </summary>
		public const string XMLTAG = "LogItem";

		/// <summary>
		/// XML element tag, used for serialization.
		/// </summary>
		public string XmlElementTag => XMLTAG;

		/// <summary>
        /// logging in file
        /// </summary>
		public bool File { get; set; }
        /// <summary>
        /// external logging,sending to sequ
        /// </summary>
		public bool External { get; set; }
        /// <summary>
        /// logging in event viewer
        /// </summary>
		public bool Event { get; set; }
	}
}

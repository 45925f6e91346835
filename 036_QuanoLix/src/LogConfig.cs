using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// Serializable logging configuration for an Torlafen application.
	/// The configuration consists of optional attributes of an instance and a list of LOGTYPE or LogItem subelements.
	/// The most important attributes are:
	/// TraceDirectory - Directory of the logging directory (This is optional. If it is set, all log files will be created in that directory.)
	/// </summary>
	public class LogConfig : IAlfaXmlSerializable
	{
		/// <summary>
		/// Constructor of log config.
		/// </summary>
		/// <param name="appName">Torlafen application name.</param>
		public LogConfig(string appName)
		{
			ApplicationName = appName;
		}

		/// <summary>
		/// Find the corresponding log type to the LogSubject type
		/// </summary>
		/// <param name="aSubject">The log subject.</param>
		/// <returns>The log type corresponding to the LogSubject parameter. If none was found, one will be created as LogLevel.None.</returns>
		public LogItem GetItemOrDefault(LogSubjects aSubject)
		{
			// The list is searched in order, so when a subject appears more than once only its
			// first item is returned and the later ones are never read or changed here.
			foreach(LogItem aType in Items)
			{
				if(aType.Subject==aSubject)
				{
					return aType;
				}
			}
			// A missing subject is added to Items as a side effect, so even a query such as
			// IsEnabled or GetLevel grows the list by one item per unknown subject.
			var temp = new LogItem(aSubject, LogLevelDepth.None);
			Items.Add(temp);				
			return temp;
		}

				
		/// <summary>
		/// Checks if the logging of a specific log type is enabled.
		/// </summary>
		/// <param name="aSubject">The log subject.</param>
		/// <returns>Boolean indicating whether logging of the log subject is enabled.</returns>
		public bool IsEnabled(LogSubjects aSubject)
		{
			// Only LogLevelDepth.None counts as disabled; every other depth, including Error,
			// makes the subject enabled.
			return (GetItemOrDefault(aSubject).Level!=LogLevelDepth.None);
		}

		/// <summary>
		/// Get current log level for a specific subject
		/// </summary>
		/// <param name="aSubject">log subject</param>
		/// <returns>log level of the subject</returns>
		public LogLevelDepth GetLevel(LogSubjects aSubject)
		{
			return(GetItemOrDefault(aSubject).Level);
		}

		/// <summary>
		/// tag for xml serialization
		/// </summary>
		public const string XMLTAG = "LOGCONFIG";
		/// <summary>
		/// tag for xml serialization
		/// </summary>
		public string XmlElementTag { get { return XMLTAG; } } 
				
		/// <summary>
		/// Reads log config xml sub tree from a reader.
		/// </summary>
		/// <param name="reader">The reader to read XML from (aReader.ReadSubTree() is applied before reading the data).</param>
		public void ReadXml(XmlReader reader)
		{
			if (reader != null)
			{
				// ReadSubtree confines reading to the current element and its descendants, so the
				// loop below cannot run past this config's end tag into sibling content.
				XmlReader subTreeReader = reader.ReadSubtree();
				ReadSubTreeXml(subTreeReader);
			}
		}

		private void ReadSubTreeXml(XmlReader reader)
		{
			while (reader != null && reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == XMLTAG)
					{
						// Attributes are read when the LOGCONFIG start tag is met; the per-subject
						// disable flags there create or change items, so they only affect LOGTYPE
						// or LogItem children that follow in the list.
						ReadAttrXml(reader);
					}
					else if (reader.Name == "LOGTYPE")
					{
						// The LOGTYPE element stores its level as a TraceLevel name; an absent or
						// unknown Level becomes Off and so maps to LogLevelDepth.None.
						LogItem item = new LogItem();
						item.Subject = XmlSerializableUtils.GetEnum<LogSubjects>(reader, "Name", LogSubjects.None);
						item.Level = LogHelper.ToLevel(XmlSerializableUtils.GetEnum<TraceLevel>(reader, "Level", TraceLevel.Off));
						// Items are appended without checking for duplicates, so reading twice
						// into the same instance, or listing a subject twice, leaves several items
						// for one subject.
						Items.Add(item);
					}
					else if (reader.Name == LogItem.XMLTAG)
					{
						LogItem item = new LogItem();
						item.ReadXml(reader);
						Items.Add(item);
					}
				}
			}			
		}

		/// <summary>
		/// Reads the log config attributes
		/// </summary>
		/// <param name="xmlReader">log config reader</param>
		private void ReadAttrXml(XmlReader xmlReader)
		{
			string s;

			s = xmlReader.GetAttribute("LogSourceName");
			if (!string.IsNullOrWhiteSpace(s))
			{
				LogSourceName = s;
			}

			s = xmlReader.GetAttribute("LogEventId");
			// A missing or non-numeric value falls back to 50000, the same value as the property
			// initializer.
			LogEventId = int.TryParse(s, out var _LogEventId) ? _LogEventId : 50000;

			s = xmlReader.GetAttribute("TraceDirectory");
			// Unlike LogSourceName, which keeps its default on a blank value, these string
			// attributes are always overwritten, so an absent attribute replaces the field default
			// with an empty string.
			TraceDirectory = s ?? "";

			s = xmlReader.GetAttribute("LogMaxSize");
			// Missing or invalid values fall back to 50 (MB) and 24 (hours), matching the field
			// defaults.
			LogMaxSize = int.TryParse(s, out var logMaxSzize) ? logMaxSzize : 50;

			s = xmlReader.GetAttribute("LogMaxTime");
			LogMaxTime = int.TryParse(s, out var logMxatime) ? logMxatime : 24;

			s = xmlReader.GetAttribute("LogSuffix");
			LogSuffix = s ?? "";

			s = xmlReader.GetAttribute("AnalyzeDllDependenciesOnLoad");
			// Only a value that parses to true enables this; absent or malformed text gives false.
			AnalyzeDllDependenciesOnLoad = bool.TryParse(s, out var analyzeDllDependenciesOnLoad) && analyzeDllDependenciesOnLoad;

			s = xmlReader.GetAttribute("SeqServerUrl");
			SeqServerUrl = s ?? "";

			s = xmlReader.GetAttribute("SeqApiKey");
			SeqApiKey = s ?? "";

			s = xmlReader.GetAttribute("RunningEnvironment");
			RunningEnvironment = s ?? "";

			s = xmlReader.GetAttribute("Active");

			// When Active is present, EnableEventLogging acts only as a switch to turn off the
			// Event subject; when Active is absent, EnableEventLogging is taken as the Active
			// value instead.
			if (!string.IsNullOrWhiteSpace(s))
			{
				try
				{
					// XmlConvert.ToBoolean accepts "true", "false", "1" and "0" with surrounding
					// whitespace and throws on anything else, which the catch maps to false.
					Active = XmlConvert.ToBoolean(s);
				}
				catch
				{
					Active = false;
				}

				s = xmlReader.GetAttribute("EnableEventLogging");
				if (bool.TryParse(s, out var result) && result == false)
				{
					// Setting the level through GetItemOrDefault creates the item with
					// LogLevelDepth.None if it is absent, so the flag is recorded even before any
					// item for the subject is read.
					GetItemOrDefault(LogSubjects.Event).Level = LogLevelDepth.None;
				}
			}
			else
			{
				s = xmlReader.GetAttribute("EnableEventLogging");

				if (!string.IsNullOrWhiteSpace(s))
				{
					try
					{
						Active = XmlConvert.ToBoolean(s);
					}
					catch
					{
						Active = false;
					}
				}
				else
				{
					// With neither Active nor EnableEventLogging present, logging is switched off
					// regardless of the items that follow.
					Active = false;
				}
			}

			// Each Enable flag can only disable its subject: an explicit false forces the level to
			// None, while true, absent or malformed text leaves the existing level untouched.
			s = xmlReader.GetAttribute("EnableSystemLogging");
			if (bool.TryParse(s, out var result1) && result1 == false)
			{
				GetItemOrDefault(LogSubjects.System).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableDatabaseLogging");
			if (bool.TryParse(s, out var result2) && result2 == false)
			{
				GetItemOrDefault(LogSubjects.Database).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableWorkflowLogging");
			if (bool.TryParse(s, out var result3) && result3 == false)
			{
				GetItemOrDefault(LogSubjects.Workflow).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableAdifLogging");
			if (bool.TryParse(s, out var result4) && result4 == false)
			{
				GetItemOrDefault(LogSubjects.ADIF).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableReportLogging");
			if (bool.TryParse(s, out var result5) && result5 == false)
			{
				GetItemOrDefault(LogSubjects.Report).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableConditionLogging");
			if (bool.TryParse(s, out var result6) && result6 == false)
			{
				GetItemOrDefault(LogSubjects.Conditions).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableRestLogging");
			if (bool.TryParse(s, out var result7) && result7 == false)
			{
				GetItemOrDefault(LogSubjects.REST).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableSsoLogging");
			if (bool.TryParse(s, out var result8) && result8 == false)
			{
				GetItemOrDefault(LogSubjects.SSO).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableLicenseLogging");
			if (bool.TryParse(s, out var result9) && result9 == false)
			{
				GetItemOrDefault(LogSubjects.License).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableMonitoringEvents");
			if (bool.TryParse(s, out var result10) && result10 == false)
			{
				GetItemOrDefault(LogSubjects.MonitoringEvents).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableWebApplicationEvents");
			if (bool.TryParse(s, out var result11) && result11 == false)
			{
				GetItemOrDefault(LogSubjects.WebApplication).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableGitIntegrationEvents");
			if (bool.TryParse(s, out var result12) && result12 == false)
			{
				GetItemOrDefault(LogSubjects.GitIntegration).Level = LogLevelDepth.None;
			}

			s = xmlReader.GetAttribute("EnableResetPassWordLogging");
			if (bool.TryParse(s, out var result13) && result13 == false)
			{
				GetItemOrDefault(LogSubjects.ResetPassword).Level = LogLevelDepth.None;
			}
		}

	
		/// <summary>
		/// Writes log config xml to given writer.
		/// </summary>
		/// <param name="xmlWriter">The xmlWriter to which XML is written.</param>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);
			xmlWriter.WriteAttributeString("Active", XmlConvert.ToString(Active));
			xmlWriter.WriteAttributeString("LogSourceName", LogSourceName);
			// Whitespace-only values are written as empty strings so a whitespace setting is not
			// persisted as is.
			xmlWriter.WriteAttributeString("TraceDirectory", string.IsNullOrWhiteSpace(TraceDirectory)?"":TraceDirectory);
			xmlWriter.WriteAttributeString("LogEventId", LogEventId.ToString());
			xmlWriter.WriteAttributeString("LogMaxSize", LogMaxSize.ToString());
			xmlWriter.WriteAttributeString("LogMaxTime", LogMaxTime.ToString());
			// A blank suffix is written as Timestamp, so after a round trip an empty LogSuffix
			// reads back as Timestamp rather than empty.
			xmlWriter.WriteAttributeString("LogSuffix", string.IsNullOrWhiteSpace(LogSuffix) ? LogSuffix_Timestamp : LogSuffix);
			xmlWriter.WriteAttributeString("SeqServerUrl", string.IsNullOrWhiteSpace(SeqServerUrl) ? "" : SeqServerUrl);
			xmlWriter.WriteAttributeString("SeqApiKey", string.IsNullOrWhiteSpace(SeqApiKey) ? "" : SeqApiKey);
			xmlWriter.WriteAttributeString("RunningEnvironment", string.IsNullOrWhiteSpace(RunningEnvironment) ? "" : RunningEnvironment);
			xmlWriter.WriteAttributeString("AnalyzeDllDependenciesOnLoad", AnalyzeDllDependenciesOnLoad.ToString());
			// Disabled items are omitted, so items at LogLevelDepth.None, including those created
			// by lookups or Enable flags, are not persisted; on reload such subjects come back
			// only through GetItemOrDefault as None.
			Items.ForEach((item) => { if(item.Level!=LogLevelDepth.None) item.WriteXml(xmlWriter); });
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes log config xml table to given html writer.
		/// </summary>
		/// <param name="htmlWriter">The html stream writer to which HTML is written.</param>
		public void WriteHtml(StreamWriter htmlWriter)
		{
		}

		/// <summary>
		/// Torlafen application name.
		/// </summary>
		public string ApplicationName;
		/// <summary>
		/// Default log suffix
		/// </summary>
		public const string LogSuffix_Timestamp = "Timestamp";
		/// <summary>
		/// list of log item with associated subject and level
		/// </summary>
		public readonly List<LogItem> Items = new List<LogItem>();

		/// <summary>
		/// is logging enabled or not
		/// </summary>
		public bool Active;
		/// <summary>
		/// Source name for event viewer logging.
		/// </summary>
		public string LogSourceName { get; set; } = "Briritor";
		/// <summary>
		/// Event log entry number for event viewer logging
		/// </summary>
		public int LogEventId { get; set; } = 50000;
		/// <summary>
		/// Directory where log output should be stored.
		/// </summary>
		public string TraceDirectory = "";
		/// <summary>
		/// Sequ url for sending log events.
		/// </summary>
		public string SeqServerUrl = "";
		/// <summary>
		/// Authentication key to send log events to a Sequ server.
		/// </summary>
		public string SeqApiKey = "";
		/// <summary>
		/// Environment under which log is running.
		/// </summary>
		public string RunningEnvironment = "Development";
		/// <summary>
		/// Suffix setting of the log output.
		/// </summary>
		public string LogSuffix = "Timestamp";
		/// <summary>
		/// Max time to keep log in hour.
		/// </summary>
		public int LogMaxTime = 24;
		/// <summary>
		/// Max size to keep log in MB.
		/// </summary>
		public int LogMaxSize = 50;
		/// <summary>
		/// Logging level depth.
		/// </summary>
		public LogLevelDepth LoggingLevelDepth { get; set; } = LogLevelDepth.Debug;

		/// <summary>
		/// Analyze dll dependencies on dll file loading
		/// </summary>
		public bool AnalyzeDllDependenciesOnLoad;
	}
}

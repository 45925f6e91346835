using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using HtmlAgilityPack;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Rückgabewert der Debug-Infofunktion des Exporter Sets
	/// </summary>
	public class ADIF_DebugInfo
	{
		/// <summary>
		/// Info-Objekt - Debug-Infofunktion des ExportSet (Tag) aufgerufen
		/// </summary>
		private Object debugObject;
		/// <summary>
		/// Info-Text - der in der File-Argument-Datei (-s -f) mitgegeben werden kann.
		/// Beispiel; -s APOTHEKE -f test.args
		/// </summary>
		private String info = "";
		/// <summary>
		/// Zusätzliches übergabeobjekt
		/// </summary>
		private Object tag;
		/// <summary>
		/// Return Code  - falls nach Execute abgebrochen werden soll
		/// </summary>
		private ADIF_DebugReturnCode retCode;

		/// <summary>
		/// Standardkonstruktor
		/// </summary>
		public ADIF_DebugInfo()
		{
		}
		/// <summary>
		/// Klasse für Debugging eines ADIF-Objektes.
		/// </summary>
		/// <param name="anObj">ADIF-Objekt, das aufgerufen wird.</param>
		/// <param name="anInfo">Text, der zum Debugging in der File-Parameter-Datei (ExportArgs, ImportArgs) mitgegeben wird.</param>
		public ADIF_DebugInfo(Object anObj, String anInfo)
		{
			debugObject = anObj;
			info = anInfo;
		}
		/// <summary>
		/// Klasse für Debugging eines ADIF-Objektes.
		/// </summary>
		/// <param name="anObj">ADIF-Objekt, das aufgerufen wird.</param>
		/// <param name="anInfo">Text, der zum Debugging in der File-Parameter-Datei (ExportArgs, ImportArgs) mitgegeben wird.</param>
		/// <param name="aTag">Zusätzliches Übergabeobjekt.</param>
		public ADIF_DebugInfo(Object anObj, String anInfo, Object aTag)
		{
			debugObject = anObj;
			info = anInfo;
			tag = aTag;
		}
		/// <summary>
		/// Das debugObject Attribut
		/// </summary>
		/// <returns>Object</returns>
		public Object DebugObject
		{
			get { return debugObject; }
			set { debugObject = value; }
		}
		/// <summary>
		/// Das info Attribut
		/// </summary>
		/// <returns>String</returns>
		public String Info
		{
			get { return info; }
			set { info = value; }
		}
		/// <summary>
		/// Das tag Attribut
		/// </summary>
		/// <returns>Object</returns>
		public Object Tag
		{
			get { return tag; }
			set { tag = value; }
		}
		/// <summary>
		/// Das retCode Attribut
		/// </summary>
		/// <returns>ADIF_DebugReturnCode</returns>
		public ADIF_DebugReturnCode ReturnCode
		{
			get { return retCode; }
			set { retCode = value; }
		}
	}

	/// <summary>
	/// Argumenten des Exportprozesses,
	/// über die File mit der option ADIFcmd -f file können die Argumente definiert werden
	/// Auf den Parameter Scheme gesetzt wird, ansonsten wird der FileManager aufgerufen.
	/// Es findet ein Austausch der Nachricht via ASCII (XML) statt.
	/// </summary>
	public class ADIF_Arguments
	{
		#region Kind of 'Properties'
		/// <summary>
		/// ImportSchemenname.
		/// </summary>
		public String Scheme = "";
		/// <summary>
		/// Pfadwenserklärung und Dateiname, der IDOC enthält.
		/// </summary>
		public String IDocFile = "";
		/// <summary>
		/// Pfadwenserklärung  der IDOCs enthält.
		/// </summary>
		public String IDocFolder = "";
		/// <summary>
		/// Mail-Adresse des Absenders
		/// </summary>
		public String SenderMail = "";
		/// <summary>
		/// Mail-Adresse die die Auswertung bekommt
		/// </summary>
		public String RecipientMail = "";
		/// <summary>
		/// Hearbeat beim Import, wenn 25000 Sätze eingelesen wurden, kommt zum nächsten Satz eine 'kleine'
		/// Statusausgabe
		/// </summary>
		public int DebugHeartBeat = -1;
		/// <summary>
		/// wenn true, wird nach dem Import die Importscheme - wird für Remote Excel-Editing verwendet -
		/// aus dem Datenverzeichnis, Unterverz. Schemes gelöscht
		/// </summary>
		public bool DeleteSchemeAfterUse;
		/// <summary>
		/// wenn true, wird die Importdatei ($GUID$IMP.zip) nach dem Import erfolgreich gelöscht.
		/// Diese Option kann in den Arguments.config(Import) ausgestellt werden.
		/// </summary>
		public bool DeleteImportZip = true;
		public bool ParseUserArgs;

		public const string XMLTAG = "Arguments";
		#endregion

		#region Member-Variablen

	#region Members from struct Arguments
		public string Guid = "";

		public int WaitTime;

		public NameValueCollection UserArgs = new NameValueCollection();
		public bool Verbose = true;

		public bool ServerJob = false;
		public bool WithoutCommit = false;

		public bool Synchron = true;
		public int SynchronTimeout = 60;

		public string EventCallbackID = "";
		public string EventBaseObject = "";
		public string EventRestService = "";
		public string EventRestUserName;
		public string EventRestPassword = "";

		public string InternalArgs = "";
		public string SessionToken = "";
		#endregion

		#region Transaction Settings
		public string ReadTables = "";
		public string WriteTables = "";
		public string IndexTables = "";
		#endregion
		#endregion

		public ADIF_Arguments()
		{
		}

		public void ReadFromXml(string aText)
		{
			// Null or empty text leaves every field unchanged.
			if (String.IsNullOrEmpty(aText))
				return;

			using (StringReader sr = new StringReader(aText))
			{
				using (XmlTextReader xr = new XmlTextReader(sr))
				{
					// A DOCTYPE in the input is ignored rather than processed.
					xr.DtdProcessing = DtdProcessing.Ignore;
					while (xr.Read())
					{
						// ReSharper disable once SwitchStatementMissingSomeCases
						switch (xr.NodeType)
						{
							// Only the element named by XMLTAG is read. Other start elements are
							// passed over without their attributes.
							case XmlNodeType.Element:
                                if (xr.Name == ADIF_Arguments.XMLTAG)
                                    ReadXml(xr);
								break;
							// Reading stops at the first end element met at this level, so later
							// siblings are never read.
							case XmlNodeType.EndElement:
								return;
						}
					}
				}
			}
		} // ReadFromXml

		/// <summary>
		/// ReadXml.
		/// </summary>
		/// <param name="reader">XmlReader.</param>
		private void ReadXml(XmlReader reader)
		{
            // The table lists are cleared on every read, so one left out of the XML does not keep
            // an earlier value. All other fields keep their current or default value when their
            // attribute is missing.
            ReadTables = "";
            WriteTables = "";
		    IndexTables = "";

		    for (int i = 0; i < reader.AttributeCount; i++)
		    {
		        reader.MoveToAttribute(i);
				if (String.Equals(reader.Name, "Scheme", StringComparison.Ordinal))
				{
					Scheme = reader.Value;
				}
				else if (String.Equals(reader.Name, "IDocFile", StringComparison.Ordinal))
				{
					// File and folder are stored in upper case. Text written back by WriteXml is
					// therefore upper case too.
					IDocFile = reader.Value.ToUpperInvariant();
				}
				else if (String.Equals(reader.Name, "IDocFolder", StringComparison.OrdinalIgnoreCase))
				{
					IDocFolder = reader.Value.ToUpperInvariant();
				}
				else if (String.Equals(reader.Name, "SenderMail", StringComparison.Ordinal))
				{
					SenderMail = reader.Value;
				}
				else if (String.Equals(reader.Name, "RecipientMail", StringComparison.Ordinal))
				{
					RecipientMail = reader.Value;
				} // RecipientMail
				else if (String.Equals(reader.Name, "DebugHeartBeat", StringComparison.Ordinal))
				{
					// A bad number is logged and skipped, and the field keeps its previous value.
					// The other typed attributes below follow the same rule.
					try
					{
						DebugHeartBeat = XmlConvert.ToInt32(reader.Value);
					}
					catch (Exception ex)
					{
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
				    }
				}
				else if (String.Equals(reader.Name, "DeleteSchemeAfterUse", StringComparison.Ordinal))
				{
					try
					{
						DeleteSchemeAfterUse = XmlConvert.ToBoolean(reader.Value);
					}
					catch (Exception ex)
					{
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
                }
				}
				else if (String.Equals(reader.Name, "DeleteImportZip", StringComparison.Ordinal))
				{
					try
					{
						DeleteImportZip = XmlConvert.ToBoolean(reader.Value);
					}
					catch (Exception ex)
					{
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
                }
				}
				else if (String.Equals(reader.Name, "ParseUserArgs", StringComparison.Ordinal))
				{
					ParseUserArgs = XmlSerializableUtils.GetBoolean(reader,"ParseUserArgs", false);
				}
				else if (String.Equals(reader.Name, "UserArgs", StringComparison.Ordinal))
				{
					SetUserArgsFromString(reader.Value.Trim());
				}
				else if (String.Equals(reader.Name, "Guid", StringComparison.Ordinal))
				{
					Guid = reader.Value.Trim();
				}
				else if (String.Equals(reader.Name, "WaitTime", StringComparison.Ordinal))
				{
					// Reset first so that an unparsable value ends as 0, not as the previous wait
					// time. Negative values are then clamped to 0.
					WaitTime = 0;

					try
					{
						WaitTime = XmlConvert.ToInt32(reader.Value);
					}
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
                    }

                    if (WaitTime < 0)
						WaitTime = 0;
				} // WaitTime
				else if (String.Equals(reader.Name, "Verbose", StringComparison.Ordinal))
				{
					try
					{
						Verbose = XmlConvert.ToBoolean(reader.Value);
					}
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
                    }
                } // Verbose
				else if (String.Equals(reader.Name, "WithoutCommit", StringComparison.Ordinal))
				{
					try
					{
						WithoutCommit = XmlConvert.ToBoolean(reader.Value);
					}
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
                    }
                } // WithoutCommit
                else if (reader.Name == "Synchron")
                {
                    Synchron = XmlSerializableUtils.GetBoolean(reader,"Synchron", false);
                }
                else if (reader.Name == "SynchronTimeout")
                {
                    SynchronTimeout = XmlSerializableUtils.GetInt(reader, "SynchronTimeout");
                }
                else if (String.Equals(reader.Name, "InternalArgs", StringComparison.Ordinal))
				{
					InternalArgs = reader.Value;
                }
                else if (String.Equals(reader.Name, "EventCallbackID", StringComparison.Ordinal))
                {
                    EventCallbackID = reader.Value;
                }
                else if (String.Equals(reader.Name, "EventBaseObject", StringComparison.Ordinal))
                {
                    EventBaseObject = reader.Value;
                }
                else if (String.Equals(reader.Name, "EventRestService", StringComparison.Ordinal))
                {
                    EventRestService = reader.Value;
                }
                else if (String.Equals(reader.Name, "EventRestUserName", StringComparison.Ordinal))
                {
                    EventRestUserName = reader.Value;
                }
                else if (String.Equals(reader.Name, "EventRestPassword", StringComparison.Ordinal))
                {
                    EventRestPassword = reader.Value;
                }
                else if (String.Equals(reader.Name, "SessionToken", StringComparison.Ordinal)) // SessionToken
				{
					SessionToken = reader.Value;
				}
                else if (String.Equals(reader.Name, "ReadTables", StringComparison.Ordinal))
                {
                    ReadTables = reader.Value;
                }
                else if (String.Equals(reader.Name, "WriteTables", StringComparison.Ordinal))
                {
                    WriteTables = reader.Value;
                }
                else if (String.Equals(reader.Name, "IndexTables", StringComparison.Ordinal))
                {
                    IndexTables = reader.Value;
                }
            }

			// Moves back from the last attribute to the element so IsEmptyElement refers to
			// Arguments itself.
			reader.MoveToElement();
			if (reader.IsEmptyElement)
				return;

			// Reads up to the first end element, so with no child elements the reader stops on the
			// closing tag of Arguments.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
			} // while
		} // ReadXml

		public string GetXml()
		{
            try
            {
                using (MemoryStream memStream = new MemoryStream(1024))
                {
                    using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(memStream, Encoding.UTF8))
                    {
                        xmlWriter.WriteStartDocument();
                        WriteXml(xmlWriter);
                        xmlWriter.WriteEndDocument();
                        // The writer must be flushed before the stream is rewound, or its buffered
                        // output would be missing from the result.
                        xmlWriter.Flush();
                        memStream.Position = 0;

                        using (StreamReader reader = new StreamReader(memStream, Encoding.UTF8))
                        {
                            string result = reader.ReadToEnd();
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing gives an empty string, not an exception.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
                return "";
            }

		} // GetXml

		protected void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(ADIF_Arguments.XMLTAG);
			xmlWriter.WriteAttributeString("Scheme", Scheme);
			xmlWriter.WriteAttributeString("Guid", Guid);
			xmlWriter.WriteAttributeString("IDocFile", IDocFile);
			xmlWriter.WriteAttributeString("IDocFolder", IDocFolder);
			xmlWriter.WriteAttributeString("SenderMail", SenderMail);
			xmlWriter.WriteAttributeString("RecipientMail", RecipientMail);
			xmlWriter.WriteAttributeString("DebugHeartBeat", XmlConvert.ToString(DebugHeartBeat));
			xmlWriter.WriteAttributeString("DeleteSchemeAfterUse", XmlConvert.ToString(DeleteSchemeAfterUse));
			xmlWriter.WriteAttributeString("DeleteImportZip", XmlConvert.ToString(DeleteImportZip));
			xmlWriter.WriteAttributeString("WaitTime", XmlConvert.ToString(WaitTime));
			xmlWriter.WriteAttributeString("Verbose", XmlConvert.ToString(Verbose));
			xmlWriter.WriteAttributeString("WithoutCommit", XmlConvert.ToString(WithoutCommit));
			XmlSerializableUtils.WriteBoolean(xmlWriter, "Synchron", Synchron);
			// SynchronTimeout is written only when Synchron is true. When read back without it,
			// the field keeps its current value, 60 by default.
			if (Synchron)
			{
				XmlSerializableUtils.WriteInt(xmlWriter, "SynchronTimeout", SynchronTimeout);
			}

			xmlWriter.WriteAttributeString("InternalArgs", InternalArgs);
			xmlWriter.WriteAttributeString("EventCallbackID", EventCallbackID);
			xmlWriter.WriteAttributeString("EventBaseObject", EventBaseObject);
			xmlWriter.WriteAttributeString("EventRestService", EventRestService);
			xmlWriter.WriteAttributeString("EventRestUserName", EventRestUserName);
			xmlWriter.WriteAttributeString("EventRestPassword", EventRestPassword);
			XmlSerializableUtils.WriteBoolean(xmlWriter, "ParseUserArgs", ParseUserArgs);
			xmlWriter.WriteAttributeString("SessionToken", SessionToken);
            XmlSerializableUtils.WriteString(xmlWriter, "ReadTables", ReadTables, true);
            XmlSerializableUtils.WriteString(xmlWriter, "WriteTables", WriteTables, true);
            XmlSerializableUtils.WriteString(xmlWriter, "IndexTables", IndexTables, true);
			
			// UserArgs is left out when empty. Reading it back then leaves UserArgs as it was,
			// since SetUserArgsFromString is never called.
			string str = GetUserArgsAsString();
			if (str != "")
				xmlWriter.WriteAttributeString("UserArgs", str);			

			xmlWriter.WriteEndElement();
		} // WriteXml

		/// <summary>
		/// Sets array with delemitered string.
		/// </summary>
		/// <param name="aStr">Delimiter string.</param>
		public void SetUserArgsFromString(String aStr)
		{
			try
			{
				// Existing arguments are always discarded first. If parsing throws, the collection
				// keeps only the pairs added before the error.
				UserArgs.Clear();
				// ParseParameters is used only when ParseUserArgs is already true. In ReadXml the
				// ParseUserArgs attribute must therefore come before UserArgs, and WriteXml writes
				// UserArgs last to keep that order.
				if (ParseUserArgs)
				{
					UserArgs.ParseParameters(aStr,',');
					return;
				}

				// Each comma-separated part is split at '='. A part with no '=' gives one piece
				// and is dropped.
				AlfaStrArray args = new AlfaStrArray(aStr, ',');
				for (int i = 0; i < args.Count; i++)
				{
					AlfaStrArray innerArgs = new AlfaStrArray(args[i], '=');

					if (innerArgs.Count == 2)
					{
						UserArgs[innerArgs[0]] = innerArgs[1];
					}
					else
					{
						// With more than two parts the value is all text after the first '=', so
						// "a=b=c" gives key "a" and value "b=c".
						if (innerArgs.Count > 2)
						{
							int lastEqualCharPos = args[i].IndexOf("=");
							UserArgs[innerArgs[0]] = args[i].Substring(lastEqualCharPos + 1);
						}
					} // if
				} // for
			}
			catch (Exception ex)
			{
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
			} // catch
		} // SetUserArgsFromString

		public void SetUserArgs(NameValueCollection anArray)
		{
			for (int i = 0; i < anArray.Count; i++)
			{
				String key = anArray.GetKey(i);
				String value = anArray[key];
				// Entries with null or empty values are skipped, so they never clear an existing
				// key. Other keys are added or overwritten, and keys that are not passed in stay.
				if (!String.IsNullOrEmpty(value))
				{
					UserArgs[key] = value;
				} // if
			} // for
		} // SetUserArgs

		public void SetUserArgs(Dictionary<string, string> anArray)
		{
			foreach (KeyValuePair<string, string> pairs in anArray)
			{
				String key = pairs.Key;
				String value = pairs.Value;
				if (!String.IsNullOrEmpty(value))
				{
					UserArgs[key] = value;
				} // if
			} // for
		} // SetUserArgs

		/// <summary>
		/// Setzt die Maximale Wartezeit, wenn 'waittime' als Argument vorkommt
		/// </summary>
		/// <param name="aTimeStr">String entspricht der Wartezeit in Sekunden.</param>
		public void SetWaitTime(String aTimeStr)
		{
			// Null or empty text leaves WaitTime unchanged.
			if (!String.IsNullOrEmpty(aTimeStr))
			{
				try
				{
					// int.Parse uses the current culture. A value that fails to parse is logged,
					// and WaitTime keeps its previous value before the clamp to 0.
					WaitTime = int.Parse(aTimeStr);
				}
				catch (Exception ex)
				{
                    QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Error, ex.Message, ex);
				} // catch
				if (WaitTime < 0)
					WaitTime = 0;
			} // if
		} // SetWaitTime

		/// <summary>
		/// Get arguments (key=value pair) separated by comma
		/// </summary>
		public String GetUserArgsAsString(bool bForLogging = false)
		{
			String result = "";
			// Pairs are joined in collection order, for example "a=1,b=2". No separator comes
			// before the first pair.
			for (int i = 0; i < UserArgs.Count; i++)
			{
				if (result != "")
					result += ",";
				String key = UserArgs.GetKey(i);
				String value = UserArgs[key];
				if (bForLogging)
				{
					// For logging only, the value of this key is masked, whatever the case of the
					// key. The stored value is not changed.
					if (String.Equals(key, "alfaLoginPassword", StringComparison.OrdinalIgnoreCase))
					{
						value = "***";
					}
				}

				result += key + "=" + value;
			} // for
			return result;
		} // GetUserArgsAsString

		/// <summary>
		/// Get arguments (key=value pair) delimiterd by new line
		/// </summary>
		public String GetUserArgsAsText()
		{
			StringBuilder result = new StringBuilder();
			AlfaStrArray keylist = new AlfaStrArray(UserArgs.Keys);
			
			// Sort values to make it more easy to compare with others
			keylist.Sort();

			for (int i = 0; i < keylist.Count; i++)
			{
				String key = keylist[i];
				String resultLine = key + "=" + UserArgs[key];
				// Every line ends with a comma, including the last one.
				result.AppendLine(resultLine + ",");
			} // for
			return result.ToString();
		} // GetUserArgsAsText

		/// <summary>
		/// Arguments into a Dictionary
		/// </summary>
		public Dictionary<string, string> GetUserArgs()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			AlfaStrArray keylist = new AlfaStrArray(UserArgs.Keys);

			// Sort values to make it more easy to compare with others
			keylist.Sort();

			for (int i = 0; i < keylist.Count; i++)
			{
				String key = keylist[i];
				string value = UserArgs[key];
				result.Add(key, value);
			} // for
			return result;
		}
	} // Arguments

	/// <summary>
	/// Klasse, wenn ein ADIF-Objekt aufgerufen wird
	/// Wird durch den Aufruf der DoWork()
	/// </summary>
	public class ADIF_Result
	{
		/// <summary>
		/// Die Dateinamen des Ergebnisses des ExportScheme/ImportScheme
		/// Hier ist nur der Name angegeben wenn eine datei geschrieben wird, z. B. SqlalfaDirectExport
		/// (Kein Pfadanteil)! Wird auf .zip geschrieben, wird nur der Export auf File geschrieben
		/// </summary>
		public string FileName = "";
		/// <summary>
		/// Fehlermeldung, um ein Resultat zu erhalten.
		/// </summary>
		public string ErrorMessage = "";
	} // Result

	/// <summary>
	/// ADIF_ImportSet.
	/// </summary>
	public abstract class ADIF_ImportSet : ADIF_BaseObject, IAlfaXmlSerializable, ADIF_ICommandContainer
	{
		public string XmlElementTag
		{
			get { return "ADIF_ImportSet"; }
		}

		//------------------------------------------------------------
		// Members
		//------------------------------------------------------------
		/// <summary>
		/// A descriptive text.
		/// </summary>
		protected String comments = "";
		/// <summary>
		/// Indicate if this ImportSet should be handled.
		/// </summary>
		protected Boolean bActive = true;
		/// <summary>
		/// The commands of projSqls.
		/// </summary>
		protected ADIF_SqlCommandArray commands = new ADIF_SqlCommandArray();
		/// <summary>
		/// Collects all entries of this set.
		/// </summary>
		protected ADIF_ImportEntryArray entries = new ADIF_ImportEntryArray();
		/// <summary>
		/// Indicate, wether this set's schema will be used during runtime.
		/// </summary>
		protected Boolean bRunTimeActive = true;
		/// <summary>
		/// The owner of this set.
		/// </summary>
		protected ADIF_ImportScheme scheme;

		/// <summary>
		/// Initializes this class.
		/// </summary>
		public ADIF_ImportSet(ADIF_ImportScheme aScheme)
		{
			scheme = aScheme;
		} // ADIF_ImportSet

		public String Comments
		{
			get { return comments; }
			set { comments = value; }
		}

		public Boolean IsActive
		{
			get { return bActive; }
			set { bActive = value; }
		}

		public Boolean IsRuntimeActive
		{
			get { return bRunTimeActive; }
			set { bRunTimeActive = value; }
		}

		public ADIF_ImportScheme Scheme
		{
			get { return scheme; }
			// Setting the scheme also passes it on to every entry currently in the set. Replacing
			// Entries afterwards does not do this for the new entries.
			set
			{
				scheme = value;

				for (int i = 0; i < entries.Count; i++)
					entries[i].Scheme = value;
			} // set
		} // Scheme

		public ADIF_ImportEntryArray Entries
		{
			get { return entries; }
			set { entries = value; }
		}

		public ADIF_SqlCommandArray SqlCommands
		{
			get { return commands; }
			set { commands = value; }
		}

		// ---------------------------------------------------
		// Methods
		// ---------------------------------------------------

		/// <summary>
		/// Take the values read from XmlStream and update object's members.
		/// </summary>
		/// <param name="reader">Input stream providing xml-data.</param>
		public virtual void ReadXml(XmlReader reader) {}

		/// <summary>
		/// Generate XmlStream from internal object's data.
		/// </summary>
		/// <param name="writer">Requires an open (see generateInterface) Xml-write interface.</param>
		public virtual void WriteXml(AlfaXmlWriter writer) {}

		public void AddCommand(ADIF_SqlCommand aCmd)
		{
			// The owner is set before the command is added, so every command in the collection
			// points back to this set.
			aCmd.Owner = this;
			commands.Add(aCmd);
		} // AddCommand


		/// <summary>
		/// Resetss the runtime activate flags to it's xml values
		/// Basically, we get undesired results while import scheme used to be deactivated
		/// by setting it's is active to false - but this rewrites the xml config file if we have done so!
		/// The resulting configuration do not differ from the original config when the deactivate option
		/// was passed in imp-importfile - parameter!
		/// </summary>
		public void ResetRunTimeSettings()
		{
			bRunTimeActive = bActive;

			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].IsRuntimeActive = entries[i].IsActive;
			}
		} // ResetRunTimeSettings

		/// <summary>
		/// Only the runtime flags are cleared. IsActive, which is the value that gets saved, stays
		/// untouched.
		/// </summary>
		public void DeactivateEntries()
		{
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].IsRuntimeActive = false;
			}
		} // DeactivateEntries

		public override string ToString()
		{
			return name;
		} // ToString

		/// <summary>
		/// Copies both accessibility and visibility from the set to each of its entries.
		/// </summary>
		public void PropagateAccessibility()
		{
			for (int i = 0; i < entries.Count; i++)
			{
				entries[i].Accessibility = accessibility;
				entries[i].Visibility = visibility;
			}
		} // Propagate Accessibility
	} // ImportSet

	/// <summary>
	/// A collection of import sets.
	/// </summary>
	public class ADIF_ImportSetArray : AlfaObjectArray
	{
		public ADIF_ImportSetArray() : base(2) { }
		public ADIF_ImportSetArray(int aSize) : base(aSize) { }
		/// <summary>
		/// Get object from position.
		/// </summary>
		/// <returns>ADIF_ImportSet object.</returns>
		public ADIF_ImportSet this[int index]
		{
			get => (ADIF_ImportSet)((ArrayList)this)[index];
            set => ((ArrayList)this)[index] = value;
        } // Item

		/// <summary>
		/// Retrieve a uniquename of this collection.
		/// </summary>
		/// <param name="aPrefix">The prefix including none unique information of his object.</param>
		/// <returns>Returns a unique name.</returns>
		public string GetUniqueName(string aPrefix)
		{
			// get all names in a hashtable
			Hashtable hash = new Hashtable();
			// Names are looked up by exact, case-sensitive match. When two items share a name, the
			// later one takes the hash slot.
			for (int i = 0; i < Count; i++)
				hash[this[i].Name] = this[i];

			if (hash[aPrefix] == null)
				return aPrefix;

			// Suffixes are tried from 1 upward. With "Set" and "Set_1" already taken, "Set_2" is
			// returned.
			int index = 1;
			while (true)
			{
				string name = aPrefix + "_" + index.ToString(CultureInfo.InvariantCulture);

				if (hash[name] == null)
					return name;

				index++;
			} // while
		} // GetUniqueName

	} // ADIF_ImportSetArray
} // namespace

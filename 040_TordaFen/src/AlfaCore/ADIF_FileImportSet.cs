using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Represents a set of ADIF_ImportEntry that are uploaded from files (Excel or CSV), one entry
	/// per file, e.g. all the files of an import directory.
	/// </summary>
	public class ADIF_FileImportSet : ADIF_ImportSet
	{
		public const string XMLTAG = "FileImportSet";

		public ADIF_FileImportSet(ADIF_ImportScheme aScheme)
			: base(aScheme) { }

		#region Xml
		public override void ReadXml(XmlReader reader)
		{
			// Reading replaces the current contents rather than appending to them.
			entries.Clear();
			commands.Clear();

			ReadXmlAttributes(reader);
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "Comments")
					comments = reader.Value;
				else if (reader.Name == "IsActive")
					bActive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
			}
			reader.MoveToElement();
			if (reader.IsEmptyElement) return;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == ADIF_ImportEntry.XMLTAG)
						{
							ADIF_ImportEntry anEntry = new ADIF_ImportEntry(scheme);
							anEntry.ImportSet = this;
							anEntry.ReadXml(reader);
							entries.Add(anEntry);
						}
						if (reader.Name == ADIF_SqlCommand.XMLTAG)
						{
							ADIF_SqlCommand aSqlCommand = new ADIF_SqlCommand();
							aSqlCommand.ReadXml(reader);
							AddCommand(aSqlCommand);
						}
						break;
					case XmlNodeType.EndElement:
						// Child elements consume their own end tags, so the first EndElement seen
						// here closes this set.
						return;
				}
			}
		}

		public override void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);

			WriteXmlAttributes(writer);
			writer.WriteAttributeString("Comments", comments);
			writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));

			for (int i = 0; i < commands.Count; ++i)
				commands[i].WriteXml(writer);

			for (int i = 0; i < entries.Count; ++i)
				entries[i].WriteXml(writer);

			writer.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// Creates one entry per file: CSV files (.csv) get a CSV entry with comma delimiter, every
		/// other file an Excel entry. The temp table names are made unique against aTempTableNames.
		/// </summary>
		public void CreateImportSchemeFromDirectory(List<AlfaFileStream> streams, Hashtable aTempTableNames)
		{
			for (int i = 0; i < streams.Count; i++)
			{
				AlfaFileStream aStream = streams[i];
				ADIF_ImportEntry entry;
				if (aStream.FileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
					entry = scheme.CreateCsvEntryFromFile(aStream, CsvDelimiter.COMMA, aTempTableNames);
				else
					entry = scheme.CreateEntryFromFile(aStream, aTempTableNames);

				entry.ImportSet = this;
				entry.Accessibility = accessibility;
				entry.Visibility = visibility;
				entries.Add(entry);
			}
		}
	}
}

/*
 * Reads a JSON stream as if it were XML: the whole text is converted to an XML document, loaded
 * into a DataSet with DTDs ignored, and each resulting table becomes a new import entry appended
 * to Entries.
 */
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
	public class ADIF_JSONImportSet : ADIF_XmlImportSet
	{

		public ADIF_JSONImportSet(ADIF_ImportScheme aScheme):base(aScheme)
		{

		}

		public override void CreateImportScheme(AlfaFileStream aStream, System.Collections.Hashtable aTempTableNames)
		{
			using (var o = new StreamReader(aStream.Stream, Encoding.UTF8, false))
			{
				// Rewinds so the whole content is read even if the stream was consumed before;
				// disposing this reader at the end of the block also closes aStream.Stream.
				o.BaseStream.Position = 0;
			
				var readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
             
				using (var ds = new DataSet())
				{				
					var xmlDoc = JsonUtils.ConvertFromJsonToXml(o.ReadToEnd());
					using(var stream = new MemoryStream())
					{
						xmlDoc.Save(stream);
						stream.Position = 0;
						var reader = XmlReader.Create(stream, readerSettings);
						ds.ReadXml(reader);
					}

					for (int i = 0; i < ds.Tables.Count; i++)
					{
						var srcTable = ds.Tables[i];
						// Entries are only appended here, so entries created earlier stay in the
						// set.
						var entry = new ADIF_ImportEntry(scheme);
						entry.FillFromDataSetTable(srcTable, aTempTableNames);
						Entries.Add(entry);
					}
				}
			}
		}
	}
}

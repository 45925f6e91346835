/*
 * Fills the import file for the OnGetImportData event by streaming an HTTP response body into a
 * freshly created file under the import directory. GetImportData owns the file stream, and
 * GetDataFromTechnopedia only copies into it. Two further private writers build XML through an
 * AlfaXmlWriter: one from fixed literals, the other from the groups returned by an API connection.
 * Neither of those writers is reached from GetImportData.
 */
using QuanoLix;
using AlfaCore;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace ITPlanSolution
{
	[AlfaClass("ADIF_ImportHandler")]
	public class ADIF_DataFromCode_Test : AlfaExecutable
	{
		[AlfaMethod("ADIF_ImportHandler", "OnGetImportData")]
		public void GetImportData(ADIF_Import anImport, ADIF_XmlImportSet anImportSet, string aDir)
		{
			// The target path is the import directory joined with the import set's ImportFile
			// name. Any file already at that path is removed before a new one is created.
			FileInfo fi = new FileInfo(Path.Combine(aDir, anImportSet.ImportFile));
			if (fi.Exists)
			{
				fi.Delete();
			}

			using (FileStream fs = fi.Create())
			{
				// If the request or the copy throws, the exception leaves this method and the
				// using block still disposes the stream, so an empty or partial file stays on
				// disk.
				GetDataFromTechnopedia(fs);
				fs.Flush();
				fs.Close();
				
			}
		}

		private void GenerateXmlByCode(AlfaXmlWriter wr)
		{
			//This is an ADIF format

			wr.WriteStartDocument();
			// Produces Root > Entry(name) > SubEntry(name, color). Sub-entry 2.1 has no color
			// attribute, so a reader of this output must treat color as optional.
			wr.WriteStartElement("Root");

			wr.WriteStartElement("Entry");
			wr.WriteAttributeString("name", "entry 1");

			wr.WriteStartElement("SubEntry");
			wr.WriteAttributeString("name", "sub-entry 1.1");
			wr.WriteAttributeString("color", "red");
			wr.WriteEndElement();

			wr.WriteStartElement("SubEntry");
			wr.WriteAttributeString("name", "sub-entry 1.2");
			wr.WriteAttributeString("color", "green");
			wr.WriteEndElement();

			wr.WriteEndElement();

			wr.WriteStartElement("Entry");
			wr.WriteAttributeString("name", "entry 2");

			wr.WriteStartElement("SubEntry");
			wr.WriteAttributeString("name", "sub-entry 2.1");
			wr.WriteEndElement();

			wr.WriteStartElement("SubEntry");
			wr.WriteAttributeString("name", "sub-entry 2.2");
			wr.WriteAttributeString("color", "yellow");
			wr.WriteEndElement();

			// Each WriteEndElement closes the most recently opened element: this one closes the
			// second Entry, and the next one closes Root.
			wr.WriteEndElement();
			wr.WriteEndElement();
			wr.WriteEndDocument();
			// Flush pushes buffered output to the writer's target without closing it, so the
			// caller still owns the writer.
			wr.Flush();
		}

		private void GetDataFromAris(AlfaXmlWriter wr)
		{
			//This code demonstrates how to get data from the Aris API

			ArisApiConfig cfg = ArisApiConfig.GetConfig(Cntx);
			ArisApiManager Manager = new ArisApiManager(Cntx, cfg);
			// With no configured connection the method returns before writing anything, so the
			// writer receives no document at all.
			if (cfg.Connections.Count == 0)
			{
				return;
			}

			// Only the first configured connection is used. The finally block releases it on every
			// exit after this point, including the early return for a blank main group.
			Manager.InitConnection(cfg.Connections[0]);
			try
			{
				string mainGroupGuid = Manager.GetMainGroupGuid();
				if (string.IsNullOrWhiteSpace(mainGroupGuid))
				{
					return;
				}

				var subGroups = new System.Collections.Generic.List<ArisGroup>();
				var subModels = new System.Collections.Generic.List<ArisModel>();
				Manager.GetSubGroupsAndModels(mainGroupGuid, subGroups, subModels);
				subGroups.Sort();
				subModels.Sort();

				wr.WriteStartDocument();
				wr.WriteStartElement("Root");

				for (int i = 0; i < subGroups.Count; i++)
				{
					ArisGroup grp = subGroups[i];

					wr.WriteStartElement("GROUP");
					// Each group becomes a GROUP element holding one ATTR per Attrs entry, with
					// the key as its name and the value as its text. Keys or values that are not
					// strings come out as null through the as casts.
					var attrEn = grp.Attrs.GetEnumerator();
					while (attrEn.MoveNext())
					{
						string key = attrEn.Key as string;
						string value = attrEn.Value as string;

						wr.WriteStartElement("ATTR");
						wr.WriteAttributeString("name", key);
						wr.WriteValue(value);
						wr.WriteEndElement();
					}
					wr.WriteEndElement();
				}
				wr.WriteEndElement();
				wr.WriteEndDocument();
				wr.Flush();
			}
			finally
			{
				Manager.ReleaseConnection();
			}
		}

		/// <summary>
		/// Runs synchronously, so the copy has finished before GetImportData disposes the
		/// stream.
		/// </summary>
		private void GetDataFromTechnopedia(FileStream fs)
		{
			TechnopediaManager Manager = new TechnopediaManager(Cntx);

			// The URL is plain string concatenation, so Service and Api must carry their own
			// separators; for example "S/" and "A/" give "S/A/software_extended/?format=xml".
			string url = Manager.Config.Service + Manager.Config.Api + "software_extended/?format=xml";
			AlfaHttpClient httpC = new AlfaHttpClient(Manager.Config.Proxy, "");
			httpC.AddHeader("Authorization", Manager.Config.Authorization);
			using (HttpResponseMessage response = httpC.GetResponse(url, AlfaHttpVerb.GET).Result)
			{
				using (Stream s = response.Content.ReadAsStreamAsync().Result)
				{
					// A null content stream leaves the freshly created file empty.
					if (s != null)
					{
						s.CopyTo(fs);
					}
				}
			}
		}
	}
}

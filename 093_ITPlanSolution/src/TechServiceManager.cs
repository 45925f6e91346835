/*
 * Loads the "TechServiceManager" XML object from the model's view manager and answers stereotype
 * questions from it. ReadXml streams the definition through an XmlTextReader and passes the root
 * element to the reader-based ReadXml overload. ReadTechSvcManagerXML deserializes the same text
 * into a TechServiceManagerXML object graph. The two lookup methods take that graph as an
 * argument, so a caller can deserialize once and query it many times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using AlfaCore;
using ITPlanSolution.API;

namespace ITPlanSolution
{
	/// <summary>
	/// Summary description for TechServiceManager.
	/// </summary>
	public class TechServiceManager: SolutionStereotypeManager
	{
		/// <summary>
		/// XMLOBJECT is the name the definition is fetched by, and ROOTTAG is the element whose
		/// reader is handed on; both hold the same text.
		/// </summary>
		const string XMLOBJECT = "TechServiceManager";
		const string ROOTTAG = "TechServiceManager";

		public TechServiceManager(IAlfaContext aCntx) : base(aCntx)
		{
		}

		public void ReadXml()
		{
			AlfaXmlObject xmlObj = Cntx.ModelSource.ViewManager.GetXmlObjectDef(XMLOBJECT);
			// A missing object or an empty definition leaves the manager unread, without raising
			// an error.
			if (xmlObj == null || xmlObj.XmlDef == "")
				return;
			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream();
				StreamWriter sw = new StreamWriter(ms);
				sw.Write(xmlObj.XmlDef);
				sw.Flush();

				XmlTextReader rdr = new XmlTextReader(ms);
				rdr.XmlResolver = null;
				// Rewinds the stream after writing so the reader starts at the first character;
				// the reader pulls no data before its first Read, so setting the position after
				// construction still works.
				ms.Position = 0;
				while (rdr.Read())
				{
					switch (rdr.NodeType)
					{
						case XmlNodeType.Element:
							if (ROOTTAG == rdr.Name)
								ReadXml(rdr);
							break;
						// The loop stops at the first end element it sees.
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			finally
			{
				if (ms != null)
					ms.Close();
			}
		}

		public TechServiceManagerXML ReadTechSvcManagerXML()
		{
			string strXml = Cntx.ModelSource.ViewManager.GetXmlObjectDef(XMLOBJECT).XmlDef;
			TechServiceManagerXML retVal = APIManager.XmlDeserialize<TechServiceManagerXML>(strXml);
			return retVal;
		}

		/// <summary>
		/// Returns the names of the top-level stereotypes whose FileExtension contains aFileExt,
		/// both upper-cased before comparing; nested Stereotypes lists are not searched. For
		/// example, FileExtension "DOC;DOCX" matches both "doc" and "docx". A blank aFileExt or an
		/// empty list gives an empty array.
		/// </summary>
		public AlfaStrArray GetSubStereotypesForFileExtension(string aFileExt, TechServiceManagerXML techServiceManager)
		{
			AlfaStrArray stNames = new AlfaStrArray();
			if (techServiceManager?.Stereotypes == null || techServiceManager.Stereotypes.Count <= 0)
				return stNames;
			List<TechServiceStereotype> tmpStereos = techServiceManager.Stereotypes.FindAll(
				item => !String.IsNullOrWhiteSpace(item.FileExtension) && !String.IsNullOrWhiteSpace(aFileExt) && item.FileExtension.ToUpper().Contains(aFileExt.ToUpper()));
			tmpStereos.ForEach(item => {
				stNames.Add(item.Name);
			});
			return stNames;
		}

		/// <summary>
		/// Returns the FileExtension of the first stereotype whose name matches, ignoring case. It
		/// returns an empty string when the list is null or empty, and null when no name matches.
		/// </summary>
		public string GetFileExtensionForStereotype(string stereoptypeName, TechServiceManagerXML techServiceManager)
		{
			string retVal = String.Empty;

            if (techServiceManager?.Stereotypes == null || techServiceManager.Stereotypes.Count <= 0)
            {
                return retVal;
            }

            TechServiceStereotype tmpStereo = techServiceManager.Stereotypes.FindAll(
				item => String.Equals(item.Name,stereoptypeName,StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            retVal = tmpStereo?.FileExtension;
			return retVal;
		}
	}
	/// <summary>
	/// A Stereotype element can hold further Stereotype elements, which are read into the nested
	/// list.
	/// </summary>
	[XmlRoot(ElementName = "Stereotype")]
	public class TechServiceStereotype
    {
        [XmlAttribute(AttributeName = "ClassName")]
        public string ClassName { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "MethodType")]
        public string MethodType { get; set; }

        [XmlElement(ElementName = "Stereotype")]
        public List<TechServiceStereotype> Stereotypes { get; set; }

        [XmlAttribute(AttributeName = "FileExtension")]
        public string FileExtension { get; set; }
    }

    [XmlRoot(ElementName = "TechServiceManager")]
	public class TechServiceManagerXML
    {

        [XmlElement(ElementName = "Stereotype")]
        public List<TechServiceStereotype> Stereotypes { get; set; }
    }

}

/*
 * Holds one publication template: its display name, a GUID that identifies it, the raw document
 * bytes, technical info and a document type. ReadXml and WriteXml carry these through a Template
 * element, with the bytes in a BinHex-encoded Content child that states its byte count.
 * ReloadFromFile fills the bytes from disk by way of a temporary copy, which it scans for malware
 * and, for .dot or .dotx files, validates before taking the bytes. The array type keys its members
 * by GUID: Add refuses a second template with the same GUID, and Adjoin skips one quietly.
 */
#region Using Directives

using QuanoLix;
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using QuanoLix.Utilities;

#endregion

namespace AlfaCore
{
    public class AlfaPublicationTemplateInfo : IAlfaXmlSerializable, IIxviDexInfo
    {
        #region XML

        public const string XMLTAG = "Template";
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        #endregion

        #region Members

        private string name = string.Empty;
        private string guid;
        private byte[] content;
        private IxviDexInfo techInfo = new IxviDexInfo(true, true);
        private AlfaPublicationDef.DocumentType docType;

        #endregion

        #region Constructors
        /// <summary>
        /// Empty constructor
        /// </summary>
        public AlfaPublicationTemplateInfo()
        {
            // Each new instance gets a fresh GUID, including those built through the two-argument
            // constructor, so identity comes from this value and not from name or content.
            guid = AlfaGuid.New().ToString();
        }

        public AlfaPublicationTemplateInfo(string aName, byte[] aContent)
            : this()
        {
            name = aName;
            content = aContent;
        }

        /// <summary>
        /// Creates the template from a file.
        /// </summary>
        /// <param name="aMS">The model source.</param>
        /// <param name="aFilePath">A file path.</param>
        /// <returns>The created template.</returns>
        public static AlfaPublicationTemplateInfo FromFile(AlfaModelSource aMS, string aFilePath)
        {
            AlfaPublicationTemplateInfo ati = new AlfaPublicationTemplateInfo(Path.GetFileNameWithoutExtension(aFilePath), null);
            ati.ReloadFromFile(aMS, aFilePath);
            return ati;
        }
        #endregion

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Guid
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>
        /// True both when no bytes were ever set and when a zero-length array was set.
        /// </summary>
        public bool IsEmpty
        {
            get { return content == null || content.Length == 0; }
        }

        public byte[] Content
        {
            get { return content; }
            set { content = value; }
        }

        public IxviDexInfo TechInfo
        {
            get { return techInfo; }
            set { techInfo = value; }
        }

        public AlfaPublicationDef.DocumentType DocType
        {
            get { return docType; }
            set { docType = value; }
        }
        #endregion

        #region Interfaces implementation

        public void ReadXml(XmlReader xmlReader)
        {
            string strValue = null;

            // Read attributes
            strValue = xmlReader.GetAttribute("Guid");
            if (strValue != null)
            {
                guid = strValue;
            }

            strValue = xmlReader.GetAttribute("Name");
            if (strValue != null)
            {
                name = strValue;
            }

            strValue = xmlReader.GetAttribute("DocType");
            // An unknown or missing DocType leaves the field unchanged, which for a new instance
            // is the enum's default value.
            if (strValue != null && Enum.TryParse<AlfaPublicationDef.DocumentType>(strValue, out AlfaPublicationDef.DocumentType docTypeAux))
            {
                docType = docTypeAux;
            }

            // A self-closing element has no children or end tag, so reading on would consume siblings.
            if (xmlReader.IsEmptyElement)
            {
                return;
            }

            // Cycle thru nodes
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            // Children are matched by name, so Content and IxviDexInfo may come in
                            // either order.
                            if (xmlReader.Name == "Content")
                            {
                                strValue = xmlReader.GetAttribute("Lenght");
                                if (strValue != null)
                                {
                                    int lenght = -1;
                                    int.TryParse(strValue, out lenght);
                                    if (lenght != -1)
                                    {
                                        // The byte count comes from the Lenght attribute, and the
                                        // buffer is sized to it before the hex text is decoded
                                        // into it.
                                        content = new byte[lenght];
                                        xmlReader.ReadElementContentAsBinHex(content, 0, lenght);
                                    }
                                }
                            }
                            else if (xmlReader.Name == "IxviDexInfo") { techInfo.ReadXml(xmlReader); break; }

                            if (xmlReader.HasValue) { return; }
                        }
                        break;
                    // Any end tag reached here ends the read, so a nested reader must leave the
                    // reader past its own closing tag.
                    case XmlNodeType.EndElement: return;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Guid", guid);
            xmlWriter.WriteAttributeString("Name", name);

            // The attribute is left out for the default type, and ReadXml then keeps the default,
            // so a round trip gives the same value.
            if (docType != default(AlfaPublicationDef.DocumentType))
                xmlWriter.WriteAttributeString("DocType", docType.ToString());

            techInfo.WriteXml(xmlWriter);

            if (content != null)
            {
                xmlWriter.WriteStartElement("Content");
                // The count is the number of bytes, not hex characters; for example, 3 bytes are
                // written as Lenght="3" followed by six hex characters.
                xmlWriter.WriteAttributeString("Lenght", content.Length.ToString());
                xmlWriter.WriteBinHex(content, 0, content.Length);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Only the GUID is compared: two instances with the same GUID but different names or bytes
        /// are equal, and null or any other type is not.
        /// </summary>
        public override bool Equals(object obj)
        {
            AlfaPublicationTemplateInfo other = obj as AlfaPublicationTemplateInfo;
            if (other != null && other.Guid == this.Guid) { return true; }
            else { return false; }
        }

        public override string ToString()
        {
            return name;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reloads the template content from a file.
        /// </summary>
        /// <param name="ms">The model source.</param>
        /// <param name="aFilePath">A file path.</param>
        public void ReloadFromFile(AlfaModelSource ms, string aFilePath)
        {
            string templateCorrectedFilePath = string.Empty;
            string extension = Path.GetExtension(aFilePath);
            // The file name is taken before the path is replaced by the temporary copy, so the
            // malware message names the user's file.
            string fileName = Path.GetFileName(aFilePath);

            AlfaBinaryExport.WordFormatType fileType = AlfaBinaryExport.WordFormatType.Unknown;
            // The switch compares extensions exactly, so a name such as ".DOTX" maps to Unknown
            // and skips validation.
            switch (extension)
            {
                case ".dot":
                    fileType = AlfaBinaryExport.WordFormatType.Dot;
                    break;
                case ".dotx":
                    fileType = AlfaBinaryExport.WordFormatType.Dotx;
                    break;
            }

            // From here on all work is done on the temporary copy, and the file at the given path
            // is only read by the copy step.
            aFilePath = templateCorrectedFilePath = this.CreateCorrectedTempFile(ms, aFilePath, fileType);
            try
            {
                byte[] fileContent = File.ReadAllBytes(templateCorrectedFilePath);

                // Scanning happens only when the model source's alias asks for it and a scanner is
                // available; otherwise the bytes pass straight on.
                if (ms.Alias.ScanUploadedFilesForMalware && AntiMalwareScan.IsScanAvailable())
                {
                    if (!AntiMalwareScan.ScanBuffer(fileContent, templateCorrectedFilePath))
                    {
                        string odgFmt = Tr.Translate("The template {0} you have tried to upload has failed the malware scan and cannot be uploaded.");
                        throw new QuanoLix.AlfaSolutionException(string.Format(odgFmt, fileName));
                    }
                }

                // Only .dot and .dotx files are validated, and the validator gets the path of the
                // temporary copy.
                if (fileType != AlfaBinaryExport.WordFormatType.Unknown)
                {
                    //if template is reloaded from file ensure, that all its content controls has valid unique id and hierarchical reference (on domain element data view level)
                    AlfaBinaryExport.WordExporter.ValidateTemplate(ms, templateCorrectedFilePath);
                }

                // The template takes the new bytes only once they passed the scan and the
                // validation, so a rejected file leaves its previous content.
                content = fileContent;
            }
            finally
            {
                // Runs on success and on a thrown scan or validation error, so the temporary copy
                // never stays behind.
                if (File.Exists(templateCorrectedFilePath))
                    File.Delete(templateCorrectedFilePath);
            }
        }

        /// <summary>
        /// Creates the corrected temp file.
        /// </summary>
        /// <param name="aFilePath">A file path.</param>
        /// <returns>The path of the temporary copy.</returns>
        private string CreateCorrectedTempFile(AlfaModelSource aMS, string aFilePath, AlfaBinaryExport.WordFormatType aFileType)
        {
            // The temporary name comes from a new GUID, and the source extension is appended so
            // that the copy keeps the same file type, for example ".dotx".
            string templateCorrectedFilePath = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New());
            templateCorrectedFilePath = templateCorrectedFilePath + Path.GetExtension(aFilePath);
            
            File.Copy(aFilePath, templateCorrectedFilePath, true);
            return templateCorrectedFilePath;
        }
        /// <summary>
        /// Creates a copy of this template info.
        /// </summary>
        /// <returns>A copy of this template info</returns>
        public AlfaPublicationTemplateInfo CreateCopy()
        {
            // The copy gets a new GUID from the constructor, so it is not Equal to this template;
            // it refers to the same byte array and starts with fresh technical info.
            return new AlfaPublicationTemplateInfo(name, content)
            {
                DocType = docType
            };
        }

        #endregion
    }

    public class AlfaPublicationTemplateInfoArray : AlfaObjectArray
    {
        #region Constructors
        public AlfaPublicationTemplateInfoArray()
            : base()
        {
        }

	    #endregion

        #region Collection Adapted

        public AlfaPublicationTemplateInfo this[int index]
        {
            get
            {
                return (AlfaPublicationTemplateInfo)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive GUID match; returns the first match, or null
        /// when none is found.
        /// </summary>
        public AlfaPublicationTemplateInfo this[string aTemplateGuid]
        {
            get
            {
                AlfaPublicationTemplateInfo template = null;
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Guid == aTemplateGuid) { template = this[i]; break; }
                }

                return template;
            }
        }
        public override void Remove(object aTemplate)
        {
            AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)aTemplate;
            base.Remove(template);
        }

        public override int Add(object aTemplate)
        {
            AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)aTemplate;
            // Uses the GUID indexer, so two distinct instances with the same GUID cannot both be
            // added through Add.
            if (this[template.Guid] != null)
                throw new AlfaCoreException(Tr.Translate("A publication template with this GUID already exists in the publication."));

            return base.Add(template);
        }

        public override bool Contains(object aTemplate)
        {
            // Membership is by GUID, not by reference, so a different instance with a matching
            // GUID counts as contained.
            if (aTemplate == null)
                return false;

            AlfaPublicationTemplateInfo template = (AlfaPublicationTemplateInfo)aTemplate;
            return this[template.Guid] != null;
        }

        /// <summary>
        /// Adds the template only when no member is Equal to it, that is, when no member has the
        /// same GUID, so a duplicate is skipped rather than raising the exception Add throws.
        /// </summary>
        public void Adjoin(AlfaPublicationTemplateInfo aTemplate)
        {
            bool doAdd = true;
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Equals(aTemplate)) { doAdd = false; break; }
            }

            if (doAdd) { this.Add(aTemplate); }
        }

        /// <summary>
        /// Entries are adjoined one at a time, so a GUID that repeats inside the incoming array is
        /// added only once.
        /// </summary>
        public void Adjoin(AlfaPublicationTemplateInfoArray aTemplateArray)
        {
            for (int i = 0; i < aTemplateArray.Count; i++)
            {
                this.Adjoin(aTemplateArray[i]);
            }
        }

        //19061 - Add support to templates load from disk folder
        public AlfaPublicationTemplateInfo GetByName(string aName)
        {
            AlfaPublicationTemplateInfo template = null;
            for (int i = 0; i < this.Count; i++)
            {
                // Names are matched case-insensitively under the invariant culture, and the first
                // match in list order wins.
                if (this[i].Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
                {
                    template = this[i];
                    break;
                }
            }

            return template;
        }
        #endregion
    }
}

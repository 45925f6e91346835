/*
 * Holds one glossary configuration for a translation service: a source culture code, a list of
 * target culture codes (or the wildcard "*"), a glossary id and export and upload settings.
 * ReadXml fills the fields from the attributes of a GlossaryInfo element, and WriteXml writes them
 * back in the same attribute form. After reading, IsValid and RefreshGlossariesHash register the
 * glossary id in a shared hashtable under "source_target" keys. GetLanguagesTo and
 * IsLanguageFromValid resolve the codes against the model's culture list, and GenerateFileName
 * builds a timestamped export file name from the same codes. Target codes are kept as strings so
 * the wildcard can sit in the same list as numeric LCIDs.
 */
using System;
using System.Xml;

using System.Linq;

using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using QuanoLix;


namespace AlfaCore
{
    /// <summary>
    /// Serialized as a child element of a translation service configuration; every public value
    /// comes from XML attributes.
    /// </summary>
    public class AlfaGlossaryCategoryInfo : IAlfaXmlSerializable
    {
        public const string XMLTAG = "GlossaryInfo";
        /// <summary>
        /// LCID of the source culture. It stays 0 when the CultureCodeFrom attribute is missing or
        /// not an integer, and WriteXml omits it unless it is positive.
        /// </summary>
        private int languageFrom;

        /// <summary>
        /// Turns languageFrom into a CultureInfo, then looks up its LCID in the model's culture
        /// list; the result is true only when a match is found. An unknown LCID or a null model
        /// throws, and the exception is logged and turned into false.
        /// </summary>
        public bool IsLanguageFromValid(AlfaModelSource ms)
        {
            try
            {
                CultureInfo collFrom = CultureInfo.GetCultureInfo(languageFrom);
                AlfaMMCulture mmCollFrom = ms.MultiCultureManager.MMCultures.Find(collFrom.LCID);
                return mmCollFrom != null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, null, false);
            }
            return false;
        }
        /// <summary>
        /// Raw items split from the comma-separated CultureCodesTo attribute, for example "1033"
        /// and "1036", or "*".
        /// </summary>
        private List<string> languageTo = new List<string>();
        /// <summary>
        /// Returns the source LCID first, followed by the target LCIDs. For example, with
        /// languageFrom 3082, languageTo ["*"] and model cultures whose BaseCulture values are
        /// 3082, 1033 and 1036, the result is [3082, 1033, 1036]. An empty languageTo gives only
        /// [languageFrom]. Non-numeric entries are skipped, and duplicates are not removed.
        /// </summary>
        public List<int> GetLanguagesTo(AlfaModelSource ms)
        {
            List<int> idiomas = new List<int>();
            idiomas.Add(languageFrom);
            if (languageTo.Count > 0)
            {
                // A "*" anywhere in the list overrides every explicit code in it.
                if (this.languageTo.Contains("*"))
                {
                    for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
                    {
                        AlfaMMCulture mmCult = ms.MultiCultureManager.MMCultures[i];
                        int lcid = mmCult.BaseCulture;
                        // Skips the source culture so that it appears only once, at index 0.
                        if (lcid != languageFrom)
                        {
                            idiomas.Add(lcid);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < languageTo.Count; i++)
                    {
                        int lcidTo = 0;
                        if (int.TryParse(this.languageTo[i], out lcidTo))
                        {
                            idiomas.Add(lcidTo);
                        }
                    }
                }
            }
            return idiomas;
        }
        private bool bCompressFile = false;
        public bool CompressFile
        {
            get
            {
                return bCompressFile;
            }
        }

        /// <summary>
        /// With languageFrom 3082, languageTo ["1033","1036"] and extension "csv", the result is
        /// "Terms_Glossary_from_3082_to_1033_1036_&lt;timestamp&gt;.csv". With only ["1033"], it is
        /// "Unidir_Glossary_from_3082_1033_&lt;timestamp&gt;.csv". A wildcard target is copied into
        /// the name as "*".
        /// </summary>
        public string GenerateFileName(string extension)
        {
            string extensionFile = "Glossary_from_" + languageFrom.ToString();
            // More than one target selects the multi-target prefix. Zero or one target falls
            // through to the single-direction form below.
            if (languageTo.Count > 1)
            {
                extensionFile = "Terms_Glossary_from_" + languageFrom.ToString() + "_to";
                for (int i = 0; i < languageTo.Count; i++)
                {
                    extensionFile = extensionFile + "_" + languageTo[i];
                }
            }
            else
            {
                extensionFile = "Unidir_Glossary_from_" + languageFrom.ToString();
                if (languageTo.Count > 0)
                {
                    extensionFile = extensionFile + "_" + languageTo[0];
                }
            }
            // Uses local time to the second, so two calls within the same second return the same
            // name. The T and underscore are literal characters in the format string.
            extensionFile = extensionFile + "_" + System.DateTime.Now.ToString("yyyyMMddT_HHmmss");
            extensionFile = extensionFile + "." + extension;
            return extensionFile;
        }
        private bool upload;

        public bool Upload
        {
            get
            {
                return upload;
            }
            set
            {
                upload = value;
            }
        }
        private bool includeBriritorStandard;
        public bool IncludeBriritorStandard
        {
            get
            {
                return includeBriritorStandard;
            }
            set
            {
                includeBriritorStandard = value;
            }
        }
        private bool includeValidatedDataTranslation;
        public bool IncludeValidatedDataTranslation
        {
            get
            {
                return includeValidatedDataTranslation;
            }
            set
            {
                includeValidatedDataTranslation = value;
            }
        }
        /// <summary>
        /// Only ReadXml sets this field. IsValid requires it to be non-empty before the glossary is
        /// registered.
        /// </summary>
        private string glossaryId = "";
        public string GlossaryId
        {
            get { return glossaryId; }
        }
        private string sIDOCFolder = "";
        public string IDOCFolder
        {
            get { return sIDOCFolder; }
            set { sIDOCFolder = value; }
        }
        private string uploadFileName = "";
        public string UploadFileName
        {
            get { return uploadFileName; }
            set { uploadFileName = value; }
        }
        private string sBucketName = "";
        public string BucketName
        {
            get { return sBucketName; }
            set { sBucketName = value; }
        }
        /// <summary>
        /// Defaults to "csv". WriteXml writes FileFormat whenever the value is non-empty, so the
        /// default is persisted too.
        /// </summary>
        private string format = "csv";
        public string Format
        {
            get { return format; }
            set { format = value; }
        }
        private string glossaryConfigName = "";
        public string GlossaryConfigName
        {
            get { return glossaryConfigName; }
        }
        /// <summary>
        /// For each target, stores glossaryId under the key "fromLCID_toLCID", or under
        /// "fromLCID_*" for the wildcard. For example, languageFrom 3082 with languageTo
        /// ["1033","*"] adds "3082_1033" and "3082_*". A later glossary with the same key
        /// overwrites the earlier entry. Entries go into the table instance the caller passes in.
        /// </summary>
        public void RefreshGlossariesHash(Hashtable glosariesHash)
        {
            if (glosariesHash == null)
            {
                glosariesHash = new Hashtable();
            }
            // An unknown source LCID throws here, and nothing in this method catches it. The
            // service reader calls this method only after IsValid has resolved the same codes.
            CultureInfo ciFrom = System.Globalization.CultureInfo.GetCultureInfo(languageFrom);
            for (int j = 0; j < languageTo.Count; j++)
            {
                if (languageTo[j] == "*")
                {
                    glosariesHash[ciFrom.LCID.ToString() + "_*"] = this.glossaryId;
                }
                else
                {
                    int languageToInt = 0;
                    Int32.TryParse(languageTo[j], out languageToInt);
                    CultureInfo ciTo = CultureInfo.GetCultureInfo(languageToInt);
                    // The key uses the LCID taken back from the resolved CultureInfo, not the raw
                    // string, so only the parsed number ends up in the key.
                    glosariesHash[ciFrom.LCID.ToString() + "_" + ciTo.LCID.ToString()] = this.glossaryId;
                }
            }
        }
        /// <summary>
        /// Checks the culture codes by resolving each one: GetCultureInfo throws for an unknown
        /// code, and the catch turns that into false. The resolved names themselves are not used.
        /// When every code resolves, the result depends only on glossaryId being non-empty.
        /// </summary>
        public bool IsValid()
        {
            try
            {
                string twoCharCodeFrom = CultureInfo.GetCultureInfo(languageFrom).TwoLetterISOLanguageName;
                for (int i = 0; i < languageTo.Count; i++)
                {
                    if (languageTo[i] != "*")
                    {
                        int languageToInt = 0;
                        Int32.TryParse(languageTo[i], out languageToInt);
                        string twoCharCodeTo = CultureInfo.GetCultureInfo(languageToInt).TwoLetterISOLanguageName;
                    }
                }
                if (!String.IsNullOrEmpty(this.glossaryId))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }

        /// <summary>
        /// Reads attributes only and ignores any names it does not recognize. A malformed boolean
        /// leaves the field's previous value. A bad CultureCodeFrom is logged and leaves
        /// languageFrom unchanged. CultureCodesTo replaces the whole target list. The reader is
        /// left on the element itself, and child content is not read here.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            for (int i = 0; i < xmlReader.AttributeCount; i++)
            {
                xmlReader.MoveToAttribute(i);
                switch (xmlReader.Name)
                {
                    case "GlossaryId":
                        this.glossaryId = xmlReader.Value;
                        break;
                    case "CompressFile":
                        try { this.bCompressFile = XmlConvert.ToBoolean(xmlReader.Value); }
                        catch (Exception) { }
                        break;
                    case "BucketName":
                        this.sBucketName = xmlReader.Value;
                        break;
                    case "UploadFileName":
                        this.uploadFileName = xmlReader.Value;
                        break;
                    case "FileFormat":
                        this.format = xmlReader.Value;
                        break;
                    case "GlossaryConfigName":
                        this.glossaryConfigName = xmlReader.Value;
                        break;
                    case "IDOCFolder":
                        sIDOCFolder = xmlReader.Value;
                        break;
                    case "UploadToBucket":
                        try { this.upload = XmlConvert.ToBoolean(xmlReader.Value); }
                        catch (Exception) { }
                        break;
                    case "IncludeValidatedDataTranslation":
                        try { this.includeValidatedDataTranslation = XmlConvert.ToBoolean(xmlReader.Value); }
                        catch (Exception) { }
                        break;
                    case "IncludeBriritorStandard":
                        try { this.includeBriritorStandard = XmlConvert.ToBoolean(xmlReader.Value); }
                        catch (Exception) { }
                        break;
                    case "CultureCodeFrom":
                        try
                        {
                            this.languageFrom = Int32.Parse(xmlReader.Value);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message, null, false);
                        }
                        break;
                    case "CultureCodesTo":
                        try
                        {
                            // Split does not trim the items. An empty attribute yields a single
                            // empty-string entry, so languageTo.Count becomes 1, GetLanguagesTo
                            // skips that entry, and GenerateFileName takes the single-direction
                            // branch.
                            String[] idiomasTo = xmlReader.Value.Split(',');
                            this.languageTo = new List<string>();
                            for (int j = 0; j < idiomasTo.Length; j++)
                            {
                                this.languageTo.Add(idiomasTo[j]);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message, null, false);
                        }
                        break;
                }
            }
            // Moves back from the last attribute to the element, so IsEmptyElement refers to the
            // GlossaryInfo element itself.
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
            {
                return;
            }
        }

        /// <summary>
        /// The four boolean attributes and CultureCodesTo are always written, with CultureCodesTo
        /// possibly empty. The other attributes are written only when they have a value. The
        /// targets are joined in order with commas, the same form ReadXml splits.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            if (!String.IsNullOrEmpty(this.BucketName))
            {
                xmlWriter.WriteAttributeString("BucketName", BucketName);
            }
            if (!String.IsNullOrEmpty(Format))
            {
                xmlWriter.WriteAttributeString("FileFormat", Format);
            }
            if (!String.IsNullOrEmpty(IDOCFolder))
            {
                xmlWriter.WriteAttributeString("IDOCFolder", IDOCFolder);
            }
            xmlWriter.WriteAttributeString("IncludeBriritorStandard", XmlConvert.ToString(IncludeBriritorStandard));
            xmlWriter.WriteAttributeString("IncludeValidatedDataTranslation", XmlConvert.ToString(this.IncludeValidatedDataTranslation));
            xmlWriter.WriteAttributeString("UploadToBucket", XmlConvert.ToString(this.Upload));
            xmlWriter.WriteAttributeString("CompressFile", XmlConvert.ToString(this.CompressFile));
            if (this.languageFrom > 0)
            {
                xmlWriter.WriteAttributeString("CultureCodeFrom", this.languageFrom.ToString());
            }
            string idiomasTo = "";
            if (languageTo.Count > 0)
            {
                for (int i = 0; i < languageTo.Count; i++)
                {
                    if (!String.IsNullOrEmpty(idiomasTo))
                    {
                        idiomasTo = idiomasTo + ",";
                    }
                    idiomasTo = idiomasTo + languageTo[i];
                }
            }
            xmlWriter.WriteAttributeString("CultureCodesTo", idiomasTo);
            if (!String.IsNullOrEmpty(this.GlossaryId))
            {
                xmlWriter.WriteAttributeString("GlossaryId", this.GlossaryId);
            }
            if (!String.IsNullOrEmpty(this.glossaryConfigName))
            {
                xmlWriter.WriteAttributeString("GlossaryConfigName", this.glossaryConfigName);
            }
            if (!String.IsNullOrEmpty(this.UploadFileName))
            {
                xmlWriter.WriteAttributeString("UploadFileName", this.UploadFileName);
            }
            xmlWriter.WriteEndElement();
        }
    }

}

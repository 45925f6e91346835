/*
 * Holds one translation-model description taken from XML attributes: a model identifier, two
 * culture codes, storage and upload settings, and flags for which data to include. ReadXml fills
 * the private fields from the element's attributes, the read-only properties expose them, and
 * WriteXml emits them back as attributes of a ModelInfo element. The culture codes are integer
 * LCIDs that IsValid, RefreshModelsHash, GetLanguagesTo and IsLanguageFromValid resolve through
 * CultureInfo.GetCultureInfo. Only ReadXml sets the fields, except ModelId, which also has a
 * public setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
    public class AlfaAutoMLInfo : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ModelInfo";

        /// <summary>
        /// Empty until a ModelId attribute or the setter supplies a value; IsValid returns false
        /// while it is empty, and WriteXml then omits the attribute.
        /// </summary>
        private string modelId = "";

        private string sIDOCFolder = "";

        private string sBucketName = "";

        /// <summary>
        /// Defaults to "tsv", so an element without a FileFormat attribute still reports a format;
        /// WriteXml writes it back unless it has been set to empty.
        /// </summary>
        private string format = "tsv";

        private string modelConfigName = "";


        /// <summary>
        /// Integer culture identifiers (LCIDs) read from CultureCodeFrom and CultureCodeTo; they
        /// stay 0 when the attribute is missing or fails int.Parse. IsLanguageFromValid,
        /// GetLanguagesTo and IsValid catch a code that does not resolve, while RefreshModelsHash
        /// lets the exception through.
        /// </summary>
        private int languageFrom;
        private int languageTo;

        private string uploadFileName = "";

        private bool upload = false;

        private bool includeBriritorStandard = false;

        private bool includeValidatedDataTranslation = false;

        private bool bCompressFile = false;

        public string XmlElementTag
        {
            get
            {
                return XMLTAG;
            }
        }
        public bool CompressFile
        {
            get
            {
                return bCompressFile;
            }
        }
        public string ModelId
        {
            get
            {
                return modelId;
            }
            set
            {
                modelId = value;
            }
        }


        public int LanguageFrom
        {
            get
            {
                return languageFrom;
            }
        }
        public int LanguageTo
        {
            get
            {
                return languageTo;
            }
        }
        /// <summary>
        /// Resolves languageFrom to a culture and reports whether the model source's culture list
        /// contains its LCID; only the source language is checked. Any exception, such as an
        /// unknown code or a null model source, is logged at debug level and yields false.
        /// </summary>
        public bool IsLanguageFromValid(AlfaModelSource ms)
        {
            try
            {
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(languageFrom);
                return ms.MultiCultureManager.MMCultures.Find(cultureInfo.LCID) != null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Returns the resolvable codes among languageFrom and languageTo, source first, each added
        /// only if GetCultureInfo accepts it. The list can hold zero, one or two entries, holds the
        /// same LCID twice when both codes are equal, and a failure on one code does not stop the
        /// other from being added.
        /// </summary>
        public List<int> GetLanguagesTo()
        {
            List<int> languages = new List<int>();
            try
            {
                var cultureInfo = CultureInfo.GetCultureInfo(languageFrom);
                languages.Add(cultureInfo.LCID);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
            try
            {
                var cultureInfo = CultureInfo.GetCultureInfo(languageTo);
                languages.Add(cultureInfo.LCID);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message);
            }
            return languages;
        }

        /// <summary>
        /// Builds the name from both raw codes and the local time to the second, with a literal T_
        /// between date and time. For codes 1033 and 3082 and extension "tsv" the result has the
        /// shape Model_from_1033_3082_yyyyMMddT_HHmmss.tsv with digits filled in, so two calls in
        /// the same second give the same name.
        /// </summary>
        public string GenerateFileName(string extension)
        {
            return "Model_from_" + languageFrom + "_" + languageTo + "_" + System.DateTime.Now.ToString("yyyyMMddT_HHmmss") + "." + extension;
        }


        public bool Upload
        {
            get
            {
                return upload;
            }
        }

        public bool IncludeBriritorStandard
        {
            get
            {
                return includeBriritorStandard;
            }
        }
        public bool IncludeValidatedDataTranslation
        {
            get
            {
                return includeValidatedDataTranslation;
            }
        }

        public string IDOCFolder
        {
            get
            {
                return sIDOCFolder;
            }
        }

        public string UploadFileName
        {
            get
            {
                return uploadFileName;
            }
        }

        public string BucketName
        {
            get
            {
                return sBucketName;
            }
        }

        public string Format
        {
            get
            {
                return format;
            }
        }

        public string ModelConfigName
        {
            get
            {
                return modelConfigName;
            }
        }

        /// <summary>
        /// Stores modelId under a key made of the resolved LCIDs of both languages joined by an
        /// underscore, so codes 1033 and 3082 give "1033_3082" and a later call for the same pair
        /// overwrites the entry. An unknown code is not caught here and the exception reaches the
        /// caller.
        /// </summary>
        public void RefreshModelsHash(Hashtable modelsHash)
        {
            if (modelsHash == null)
            {
                modelsHash = new Hashtable();
            }
            System.Globalization.CultureInfo ci1 = System.Globalization.CultureInfo.GetCultureInfo(this.languageFrom);
            System.Globalization.CultureInfo ci2 = System.Globalization.CultureInfo.GetCultureInfo(this.languageTo);
            modelsHash[ci1.LCID.ToString() + "_" + ci2.LCID.ToString()] = modelId;

        }

        /// <summary>
        /// Both culture codes must resolve, because GetCultureInfo throws for an unknown code and
        /// the catch turns that into false; then modelId must be non-empty. The language names are
        /// only looked up, never compared.
        /// </summary>
        public bool IsValid()
        {
            try
            {
                var ci1 = System.Globalization.CultureInfo.GetCultureInfo(this.languageFrom).TwoLetterISOLanguageName;
                var ci2 = System.Globalization.CultureInfo.GetCultureInfo(this.languageTo).TwoLetterISOLanguageName;
                if (!string.IsNullOrEmpty(modelId))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Reads only the attributes of the current element, in whatever order they appear; names
        /// not in the switch are ignored, and fields whose attribute is absent keep their current
        /// values.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            for (int num = 0; num < xmlReader.AttributeCount; num++)
            {
                xmlReader.MoveToAttribute(num);
                switch (xmlReader.Name)
                {
                    // A value that XmlConvert.ToBoolean rejects is swallowed and leaves the
                    // previous flag; UploadToBucket and IncludeBriritorStandard behave the same
                    // way.
                    case "CompressFile":
                        try
                        {
                            bCompressFile = XmlConvert.ToBoolean(xmlReader.Value);
                        }
                        catch (System.Exception)
                        {

                        }
                        break;
                    case "ModelId":
                        modelId = xmlReader.Value;
                        break;
                    case "BucketName":
                        sBucketName = xmlReader.Value;
                        break;
                    case "UploadFileName":
                        uploadFileName = xmlReader.Value;
                        break;
                    case "FileFormat":
                        format = xmlReader.Value;
                        break;
                    case "ModelConfigName":
                        modelConfigName = xmlReader.Value;
                        break;
                    case "IDOCFolder":
                        sIDOCFolder = xmlReader.Value;
                        break;
                    case "UploadToBucket":
                        try
                        {
                            this.upload = XmlConvert.ToBoolean(xmlReader.Value);
                        }
                        catch (System.Exception)
                        {

                        }
                        break;
                    case "IncludeBriritorStandard":
                        try
                        {
                            this.includeBriritorStandard = XmlConvert.ToBoolean(xmlReader.Value);
                        }
                        catch (System.Exception)
                        {

                        }
                        break;
                    case "IncludeValidatedDataTranslation":
                        // This flag has no try block, so a value XmlConvert.ToBoolean rejects
                        // throws a FormatException out of ReadXml and the remaining attributes are
                        // not read.
                        includeValidatedDataTranslation = XmlConvert.ToBoolean(xmlReader.Value);
                        break;
                    // A non-numeric code is logged and leaves languageFrom at its previous value,
                    // 0 for a fresh instance; CultureCodeTo behaves the same.
                    case "CultureCodeFrom":
                        try
                        {
                            languageFrom = int.Parse(xmlReader.Value);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                        }
                        break;
                    case "CultureCodeTo":
                        try
                        {
                            languageTo = int.Parse(xmlReader.Value);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, ex.Message);
                        }
                        break;
                }
            }
            // Moves from the last attribute back to the element node, so the reader is left on the
            // element rather than advanced past it.
            xmlReader.MoveToElement();
            bool isEmptyElement = xmlReader.IsEmptyElement;
        }

        /// <summary>
        /// Culture codes are written only when greater than zero, so an unset pair of 0 is omitted
        /// and reads back as 0. The four booleans are always written. Format defaults to "tsv", so
        /// FileFormat appears unless it was set to empty.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ModelInfo");
            if (!string.IsNullOrEmpty(BucketName))
            {
                xmlWriter.WriteAttributeString("BucketName", BucketName);
            }
            if (!string.IsNullOrEmpty(Format))
            {
                xmlWriter.WriteAttributeString("FileFormat", Format);
            }

            if (!string.IsNullOrEmpty(IDOCFolder))
            {
                xmlWriter.WriteAttributeString("IDOCFolder", IDOCFolder);
            }
            xmlWriter.WriteAttributeString("IncludeBriritorStandard", XmlConvert.ToString(IncludeBriritorStandard));
            xmlWriter.WriteAttributeString("IncludeValidatedDataTranslation", XmlConvert.ToString(IncludeValidatedDataTranslation));
            xmlWriter.WriteAttributeString("UploadToBucket", XmlConvert.ToString(Upload));
            xmlWriter.WriteAttributeString("CompressFile", XmlConvert.ToString(CompressFile));
            if (languageFrom > 0)
            {
                xmlWriter.WriteAttributeString("CultureCodeFrom", languageFrom.ToString());
            }
            if (languageTo > 0)
            {
                xmlWriter.WriteAttributeString("CultureCodeTo", languageTo.ToString());
            }
            if (!string.IsNullOrEmpty(ModelId))
            {
                xmlWriter.WriteAttributeString("ModelId", ModelId);
            }
            if (!string.IsNullOrEmpty(ModelConfigName))
            {
                xmlWriter.WriteAttributeString("ModelConfigName", ModelConfigName);
            }
            if (!string.IsNullOrEmpty(UploadFileName))
            {
                xmlWriter.WriteAttributeString("UploadFileName", UploadFileName);
            }
            xmlWriter.WriteEndElement();
        }
    }
}

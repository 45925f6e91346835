/*
 * Keeps the culture setup of one model source as two lists: model cultures looked up by LCID and
 * API cultures looked up by name. ReadFromDatabase hands the stored text to ReadXml(string), which
 * feeds each AlfaMultiCultureSettings element to ReadXml(XmlReader). That method clears both
 * lists, rebuilds them and then settles the default culture. The WriteXml overloads produce the
 * same element as a string, into a file or into an open writer, and WriteXmlAPICultures writes the
 * API cultures alone. Merge and MergeAPICultures bring in cultures from another manager and
 * replace entries with the same key, while DeleteMMCultures and the computed properties work on
 * the lists in place.
 */
using System.Text;
using System.Xml;
using System.IO;
using QuanoLix;
using Newtonsoft;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;

namespace AlfaCore
{
  /// <summary>
  /// Holds the cultures of one model source: the model cultures (keyed by LCID) and the API
  /// cultures (keyed by name). Reads and writes them as one "TorlafenMultiCultureSettings" XML
  /// element.
  /// </summary>
  public class AlfaMultiCultureManager
  {
        /// <summary>
        /// LCID of the configuration culture. CheckCreateNativeCulture adds it when it is missing,
        /// DeleteMMCultures never removes it, and DefaultOrConfigCultureCode falls back to it.
        /// </summary>
        public const int DEFAULT_CONFIG_CULTURE = 1033;
        /// <summary>
        /// Marker for all cultures; CheckDataCulture returns it unchanged.
        /// </summary>
        public const int AllCultures = -1;

        private AlfaModelSource ms;

        /// <summary>
        /// LCID of the invariant culture, which CheckDataCulture returns for a culture with no
        /// installed translation.
        /// </summary>
        public static int Invariant
        {
            get
            {
                return CultureInfo.InvariantCulture.LCID;
            }
        }

        /// <summary>
        /// Model cultures, found by LCID. Their order matters: ReadXml makes the first one default
        /// when none is marked, and DefaultCulture returns the first one marked.
        /// </summary>
        private AlfaMMCultureArray cultures = new AlfaMMCultureArray();
        /// <summary>
        /// API cultures, found by name.
        /// </summary>
        private AlfaApiCultureArray apiCultures = new AlfaApiCultureArray();

        public AlfaMultiCultureManager(AlfaModelSource ms)
        {
            this.ms = ms;
        }

        public void ReadFromDatabase()
        {
            // Empty or whitespace text leaves both lists as they are; otherwise ReadXml replaces
            // them.
            string xml = ms.DB.DbInfo.ReadCultureManagerContent();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                ReadXml(xml);
            }
        }

        /// <summary>
        /// Makes sure a culture with LCID 1033 exists and returns true only when it had to be
        /// added. In both branches, bActivateSupport marks that culture as having an installed
        /// translation, so it appears in DataCultures.
        /// </summary>
        public bool CheckCreateNativeCulture(bool bActivateSupport = false)
        {
            var defaultCulture = cultures.Find(DEFAULT_CONFIG_CULTURE);
            if (defaultCulture == null)
            {
                defaultCulture = new AlfaMMCulture(DEFAULT_CONFIG_CULTURE);
                cultures.Add(defaultCulture);
                if (bActivateSupport)
                {
                    defaultCulture.IsInstTrans = true;
                }
                return true;
            }
            else
            if (bActivateSupport)
            {
                defaultCulture.IsInstTrans = true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the culture test passes and the object is a report, publication
        /// or workflow template that is either not locked or hidden. With bIsTrCulture the culture
        /// must be DEFAULT_CONFIG_CULTURE; without it, any other culture passes, e.g. 1031 with
        /// false. Other object types, a failed test and any exception all give false, and the
        /// exception is only logged.
        /// </summary>
        public static bool UpdateStandardText(int aCulture, Object anObject, bool bIsTrCulture = true)
        {
            try
            {
                if ((bIsTrCulture && aCulture == DEFAULT_CONFIG_CULTURE) || (!bIsTrCulture && aCulture != DEFAULT_CONFIG_CULTURE))
                {
                    if (anObject is AlfaReportBase)
                    {
                        return (((AlfaReportBase)anObject).Accessibility != AlfaAccessibility.Locked || ((AlfaReportBase)anObject).Visibility == Visibility.Hidden);
                    }
                    else if (anObject is AlfaPublicationDef)
                    {
                        return (((AlfaPublicationDef)anObject).Accessibility != AlfaAccessibility.Locked || ((AlfaPublicationDef)anObject).Visibility == Visibility.Hidden);
                    }
                    else if (anObject is AlfaWorkflowTemplate)
                    {
                        return (((AlfaWorkflowTemplate)anObject).Accessibility != AlfaAccessibility.Locked || ((AlfaWorkflowTemplate)anObject).Visibility == Visibility.Hidden);
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, $"UpdateStandardText error {ex.Message} ");
            }
            return false;
        }

        public void Clear()
        {
            cultures.Clear();
            apiCultures.Clear();
        }

        /// <summary>
        /// Clears first, then takes the source's two lists through their own Set.
        /// </summary>
        public void Set(AlfaMultiCultureManager aSourceMan)
        {
            Clear();
            cultures.Set(aSourceMan.cultures);
            apiCultures.Set(aSourceMan.apiCultures);
        }

        /// <summary>
        /// Copies the source's cultures into this manager and returns a log text, which stays empty
        /// unless the primary culture changed.
        /// </summary>
        public String Merge(AlfaMultiCultureManager aSourceMan)
        {
            StringBuilder sbLog = new StringBuilder();
            try
            {
                // Current default's LCID and config culture. iPrimaryCulture keeps the invariant
                // LCID as a marker meaning the source's default matches this manager's.
                int iTrCulture = DefaultCulture.BaseCulture;
                int iUiCulture = DefaultCulture.ConfigCulture;
                int iPrimaryCulture = CultureInfo.InvariantCulture.LCID;

                for (int i = 0; i < aSourceMan.MMCultures.Count; i++)
                {
                    AlfaMMCulture src = aSourceMan.MMCultures[i];
                    AlfaMMCulture dest = GetCulture(src.BaseCulture);
                    // The source's default decides the primary culture. Its ConfigCulture is
                    // overwritten with this manager's value on the source object itself before
                    // copying, so the copy keeps the local UI culture.
                    if (src.IsDefault)
                    {
                        if (iTrCulture != src.BaseCulture)
                        {
                            iPrimaryCulture = src.BaseCulture;
                            if (sbLog.Length > 0)
                                sbLog.AppendLine();
                            sbLog.Append(string.Format(Tr.Translate("Primary culture has been changed to '{0}'."), src.DisplayName));
                        }
                        if (iUiCulture != src.ConfigCulture)
                        {
                            src.ConfigCulture = iUiCulture;
                        }
                    }

                    // A culture with the same LCID is replaced, not updated, by a fresh copy added
                    // at the end of the list.
                    if (dest != null)
                    {
                        cultures.Remove(dest);
                    }
                    dest = new AlfaMMCulture(src);
                    cultures.Add(dest);
                }
                // Restores DEFAULT_CONFIG_CULTURE if the merge left it missing.
                CheckCreateNativeCulture();

                //change default
                if (iPrimaryCulture != CultureInfo.InvariantCulture.LCID)
                {
                    AlfaMMCulture dest = cultures.Find(iTrCulture);
                    if (dest != null)
                    {
                        dest.IsDefault = false;
                        if (dest.BaseCulture == DEFAULT_CONFIG_CULTURE
                         && dest.BaseCulture == iUiCulture)
                        {
                            dest.IsInstTrans = true;
                        }
                    }
                }

                // API cultures are replaced by name in the same way.
                for (int i = 0; i < aSourceMan.ApiCultures.Count; i++)
                {
                    AlfaApiCulture src = aSourceMan.ApiCultures[i];
                    AlfaApiCulture dest = GetApiCulture(src.Name);
                    if (dest != null)
                    {
                        apiCultures.Remove(dest);
                    }
                    dest = new AlfaApiCulture(src);
                    apiCultures.Add(dest);
                }
            }
            catch(Exception ex)
            {
                // An exception is only logged. Entries merged before it stay, so the lists may be
                // partly updated.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message);
            }
            return sbLog.ToString();
        }

        /// <summary>
        /// Use scenario: aSourceMan is from remote server, and user wants to change translation of Api culture
        /// </summary>
        public void MergeAPICultures(AlfaMultiCultureManager aSourceMan)
        {
            // Model cultures are left untouched; each API culture with a matching name is replaced
            // by a copy of the source's.
            for (int i = 0; i < aSourceMan.ApiCultures.Count; i++)
            {
                AlfaApiCulture src = aSourceMan.ApiCultures[i];
                AlfaApiCulture dest = GetApiCulture(src.Name);
                if (dest != null)
                {
                    apiCultures.Remove(dest);
                }
                dest = new AlfaApiCulture(src);
                apiCultures.Add(dest);
            }
        }

        [JsonIgnoreAttribute]
        public AlfaIntArray DataCultures
        {
            // Built afresh on each call from the cultures that have IsInstTrans set, in list
            // order.
            get 
            {
                AlfaIntArray ret = new AlfaIntArray();
                for (int i = 0; i < cultures.Count; i++)
                {
                    if (cultures[i].IsInstTrans)
                    {
                        ret.Add(cultures[i].BaseCulture);
                    }
                }
                return ret;
            }
        }

        public AlfaMMCultureArray MMCultures
        {
            // Returns the live list, so changes made by callers act on this manager directly.
            get
            {
                return cultures;
            }
        }

        public AlfaApiCultureArray ApiCultures
        {
            get
            {
                return apiCultures;
            }
        }

        public AlfaApiCulture GetApiCulture(string aName)
        {
            return apiCultures.Find(aName);
        }


        [JsonIgnoreAttribute]
        public AlfaIntArray CultureLCIDs
        {
            get
            {
                // Base LCID of every model culture in list order, translated or not.
                AlfaIntArray ret = new AlfaIntArray();
                for (int i = 0; i < cultures.Count; i++)
                {
                    ret.Add(cultures[i].BaseCulture);
                }

                return ret;
            }
        }

        [JsonIgnoreAttribute]
        public AlfaStrArray ApiCultureNames
        {
            get
            {
                AlfaStrArray ret = new AlfaStrArray();
                for (int i = 0; i < apiCultures.Count; i++)
                {
                    ret.Add(apiCultures[i].Name);
                }

                return ret;
            }
        }

        [JsonIgnoreAttribute]
        public AlfaStrArray ApiTimeFormats
        {
            // Built from the Name of each API culture, in list order.
            get
            {
                AlfaStrArray ret = new AlfaStrArray();
                AlfaApiCulture cul = new AlfaApiCulture();
                for (int i = 0; i < apiCultures.Count; i++)
                {
                    ret.Add(apiCultures[i].Name);
                }

                return ret;
            }
        }

        [JsonIgnoreAttribute]
        public AlfaStrArray ApiDateFormats
        {
            get
            {
                AlfaStrArray ret = new AlfaStrArray();
                for (int i = 0; i < apiCultures.Count; i++)
                {
                    ret.Add(apiCultures[i].Name);
                }

                return ret;
            }
        }

        /// <summary>
        /// Removes every model culture except the default, DEFAULT_CONFIG_CULTURE and the default's
        /// config culture, and returns the native names of the removed ones. An exception is logged
        /// and stops the loop, returning the names removed so far.
        /// </summary>
        public AlfaStrArray DeleteMMCultures()
        {
            AlfaStrArray ret = new AlfaStrArray();
            try
            {
                // Walking backwards keeps the indexes of entries still to be visited valid after
                // each Remove.
                for (int i = MMCultures.Count - 1; i >= 0; i--)
                {
                    //do not delete LCID 1033!
                    if (!MMCultures[i].IsDefault && MMCultures[i].BaseCulture != DEFAULT_CONFIG_CULTURE && MMCultures[i].BaseCulture != DefaultCulture.ConfigCulture)
                    {
                        ret.Add(MMCultures[i].NativeName);
                        MMCultures.Remove(MMCultures[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message);
            }
            return ret;
        }


        /// <summary>
        /// AllCultures passes through, and a culture without an installed translation falls back to
        /// Invariant. For example, with only 1033 installed, 1031 gives the invariant LCID and 1033
        /// gives 1033.
        /// </summary>
        public int CheckDataCulture(int iCulture)
        {
            if (iCulture == AllCultures)
                return iCulture;
            if (!DataCultures.Contains(iCulture))
            {
                return Invariant;
            }
            return iCulture;
        }


        //write
        public string WriteXml()
        {
            AlfaXmlWriter aWriter = null;
            StreamReader aReader = null;
            try
            {
                // Renders into a UTF-8 memory stream, rewinds it and reads it back as a string.
                MemoryStream aMS = new MemoryStream();
                aWriter = new AlfaXmlWriter(aMS, Encoding.UTF8);
                WriteXml(aWriter);
                // Flushed before rewinding so the reader sees everything the writer buffered.
                aWriter.Flush();
                aMS.Position = 0;
                aReader = new StreamReader(aMS, Encoding.UTF8);
                return aReader.ReadToEnd();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (aWriter != null)
                {
                    aWriter.Close();
                }
                if (aReader != null)
                {
                    aReader.Close();
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            // Writes no attributes and no SupportedCulture elements, only every model culture and
            // then every API culture, each as its own child. The DefaultCultureAlias, CultureCount
            // and SupportedCulture paths in ReadXml handle XML that contains them.
            writer.WriteStartElement("AlfaMultiCultureSettings");

            for (int i = 0; i < cultures.Count; i++)
            {
                cultures[i].WriteXml(writer);
            }
            for (int i = 0; i < apiCultures.Count; i++)
            {
                apiCultures[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        public void WriteXml(string aFileName)
        {
            AlfaXmlWriter writer = null;
            try
            {
                // Produces a complete file: an XML declaration and a comment ahead of the culture
                // element.
                writer = new AlfaXmlWriter(aFileName, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteBriritorComment();

                WriteXml(writer);

                writer.WriteEndDocument();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        public void WriteXmlAPICultures(AlfaXmlWriter writer)
        {
            // Uses the same root element with only the API cultures. Reading it back through
            // ReadXml leaves no model cultures, so DefaultCulture falls back to the invariant
            // culture.
            writer.WriteStartElement("AlfaMultiCultureSettings");


            for (int i = 0; i < apiCultures.Count; i++)
            {
                apiCultures[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        public void WriteXmlAPICultures(string aFileName)
        {
            AlfaXmlWriter writer = null;
            try
            {
                writer = new AlfaXmlWriter(aFileName, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteBriritorComment();

                WriteXmlAPICultures(writer);

                writer.WriteEndDocument();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }


        //read
        public void ReadXml(string xml)
        {
            // Both lists are emptied even when the text holds no settings element.
            Clear();
            StreamWriter aWriter = null;
            XmlTextReader aReader = null;
            try
            {
                MemoryStream aMS = new MemoryStream();
                // The text is staged in a memory stream for XmlTextReader. DTD processing is
                // prohibited, so a DOCTYPE makes the read throw.
                aWriter = new StreamWriter(aMS);
                aWriter.Write(xml);
                aWriter.Flush();
                aMS.Position = 0;
                aReader = new XmlTextReader(aMS);
                aReader.DtdProcessing = DtdProcessing.Prohibit;

                while (aReader.Read())
                {
                    // Each settings element is read in full. Since ReadXml(XmlReader) clears
                    // first, the last such element wins.
                    if (aReader.NodeType == XmlNodeType.Element
                        && aReader.Name == "AlfaMultiCultureSettings")

                    {
                        ReadXml(aReader);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (aWriter != null)
                {
                    aWriter.Close();
                }
                if (aReader != null)
                {
                    aReader.Close();
                }
            }
        }

        /// <summary>
        /// Expects the reader on an AlfaMultiCultureSettings start element and leaves it on that
        /// element's end tag, or on the element itself when it is empty.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            AlfaIntArray saSupportedCultures = null;
            CultureInfo culDefaultCultureAlias = null;

            Clear();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "DefaultCultureAlias")
                {
                    // Integer attributes go through XmlConvert and CultureInfo, so a malformed
                    // number or an unknown LCID throws out of the read.
                    culDefaultCultureAlias = new CultureInfo(XmlConvert.ToInt32(reader.Value));
                }
                else
                if (reader.Name == "CultureCount")
                {
                    saSupportedCultures = new AlfaIntArray(XmlConvert.ToInt32(reader.Value));
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return;
            }

            bool bDefaultExists = false;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement
                    && reader.Name == "AlfaMultiCultureSettings")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    string sName = reader.Name;
                    switch (sName)
                    {
                        case "SupportedCulture":
                            // A SupportedCulture element is kept only when it has both LCID and
                            // Index. It relies on the root's CultureCount attribute having created
                            // saSupportedCultures.
                            int iLCID = -1;
                            int iIndex = -1;

                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                if (reader.Name == "LCID")
                                {
                                    iLCID = XmlConvert.ToInt32(reader.Value);
                                }
                                else
                                if (reader.Name == "Index")
                                {
                                    iIndex = XmlConvert.ToInt32(reader.Value);
                                }
                            }
                            reader.MoveToElement();
                            if (iIndex > -1 && iLCID > -1)
                            {
                                saSupportedCultures.AddAt(iLCID, iIndex);
                            }
                            break;

                        case "AlfaMMCulture":
                            AlfaMMCulture aMMCulture = new AlfaMMCulture();
                            aMMCulture.ReadXml(reader);
                            try
                            {
                                // Constructing the CultureInfo rejects an unknown LCID. Such a
                                // culture is logged and left out instead of stopping the read.
                                CultureInfo ci = new CultureInfo(aMMCulture.BaseCulture);  // check valid culture
                                cultures.Add(aMMCulture);
                                if (aMMCulture.IsDefault)
                                {
                                    bDefaultExists = true;
                                }
                            }
                            catch(Exception ex)
                            {
                                LogHelper.WriteError(LogSubjects.Core, "MMCutlure.ReadXml", ex);
                            }
                            break;

                        case "AlfaApiCulture":
                            AlfaApiCulture aApiCulture = new AlfaApiCulture();
                            aApiCulture.ReadXml(reader);
                            apiCultures.Add(aApiCulture);
                            break;
                    }
                }
            }

            // When cultures are present but none is marked default, the first one read becomes
            // default.
            if (cultures.Count != 0 && !bDefaultExists)
            {
                cultures[0].IsDefault = true;
            }

            // suport cultures
            if (saSupportedCultures != null && saSupportedCultures.Count > 0)
            {
                // Each listed LCID is marked installed and not default, or added as a new
                // installed culture. This can clear the default set just above, after which
                // DefaultCulture falls back to the invariant entry.
                for (int i = 0; i < saSupportedCultures.Count; i++)
                {
                    AlfaMMCulture aMMCulture = GetCulture(saSupportedCultures[i]);
                    if (aMMCulture != null)
                    {
                        aMMCulture.IsInstTrans = true;
                        aMMCulture.IsDefault = false;
                    }
                    else
                    {
                        aMMCulture = new AlfaMMCulture(saSupportedCultures[i]);
                        aMMCulture.IsInstTrans = true;
                        cultures.Add(aMMCulture);
                    }
                }
            }

            // Default culture = DefaultCultureAlias
            if (culDefaultCultureAlias != null)
            {
                // If the current default's LCID differs from DefaultCultureAlias, a new culture
                // with that LCID is appended and marked default.
                AlfaMMCulture aDefCulture = DefaultCulture;
                if (aDefCulture.BaseCulture != culDefaultCultureAlias.LCID)
                {
                    aDefCulture = new AlfaMMCulture(culDefaultCultureAlias.LCID);
                    aDefCulture.IsDefault = true;
                    cultures.Add(aDefCulture);
                }
            }
        }

        public static CultureInfo[] GetAllCultures()
        {
            // Returns only specific cultures, those tied to a region, e.g. de-DE but not de.
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures);     
        }

        public static AlfaStrArray GetAllCulturesForSelect()
        {
            return GetAllCulturesForSelect(new AlfaIntArray());
        }

        /// <summary>
        /// Display names of the cultures whose LCID is not in exclCultures, sorted.
        /// </summary>
        public static AlfaStrArray GetAllCulturesForSelect(AlfaIntArray exclCultures)
        {
            CultureInfo[] aCultures = GetAllCultures();
            AlfaStrArray ret = new AlfaStrArray();
            for (int i = 0; i < aCultures.Length; i++)
            {
                CultureInfo ci = aCultures[i];
                if (!exclCultures.Contains(ci.LCID))
                    ret.Add(ci.DisplayName);
            }
            ret.Sort();
            return ret;
        }

        public static CultureInfo GetSelectedCulture(String aName)
        {
            // Takes the first five characters as the culture name, e.g. "de-DE Deutsch" gives
            // de-DE. A shorter string throws ArgumentOutOfRangeException.
            String sCultureDescription = aName.Substring(0, 5);
            return new CultureInfo(sCultureDescription);
        }

        [JsonIgnoreAttribute]
        public int DefaultOrConfigCultureCode
        {
            get
            {
                // Maps an invariant default to DEFAULT_CONFIG_CULTURE; any other default LCID is
                // returned as is.
                AlfaMMCulture defaultCulture = DefaultCulture;
                if (defaultCulture.BaseCulture == CultureInfo.InvariantCulture.LCID)
                    return DEFAULT_CONFIG_CULTURE;
                else
                    return defaultCulture.BaseCulture;
            }
        }

        [JsonIgnoreAttribute]
        public AlfaMMCulture DefaultCulture
        {
            get
            {
                // The first culture marked default wins. Without one, the invariant entry is used;
                // if that is missing too, a new invariant culture is returned that is not added to
                // the list, so changes to it are lost.
                for (int i = 0; i < cultures.Count; i++)
                {
                    if (cultures[i].IsDefault)
                    {
                        return cultures[i];
                    }
                }

                AlfaMMCulture ret = cultures.Find(CultureInfo.InvariantCulture.LCID);
                if (ret == null)
                {
                    ret = new AlfaMMCulture(CultureInfo.InvariantCulture.LCID);
                }
                return ret;
            }
        }

        public AlfaMMCulture GetCulture(string aName)
        {
            // The name is turned into an LCID first; an unknown name throws
            // CultureNotFoundException.
            CultureInfo ci = new CultureInfo(aName);
            return cultures.Find(ci.LCID);
        }

        public AlfaMMCulture GetCulture(int culInfoID)
        {
            return cultures.Find(culInfoID);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            if (!(obj is AlfaMultiCultureManager))
            {
                return false;
            }
            // Two managers are equal when their model culture lists are equal; API cultures take
            // no part in the comparison.
            AlfaMultiCultureManager aAlfaMultiCultureManager = (AlfaMultiCultureManager)obj;

            // TorlafenMMCultureArray
            if (!cultures.Equals(aAlfaMultiCultureManager.cultures))
            {
                return false;
            }

            return true;
        }
         
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }//class
}//namespace

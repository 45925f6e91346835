/*
 * Caches and persists per-user context settings as XML text through a
 * ContentAreaRepository.ViewConfigurationTable. Writes go through WriteToDB, which skips the table
 * when the cached text for the same user, class, entry type and config name is unchanged. Reads go
 * through ReadFromDb, which fills the cache from the table. Instance settings are serialized by
 * GetInstanceXml and applied by ReadInstance. View contexts are hashtables of named, typed values
 * that WriteContextXml and ReadContextXml round-trip in the same
 * UsrCntxRelPropsDef/AlfaPropertyValue layout. A separate binary archive path creates a table and
 * bulk-inserts rows.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaContextInstancesManager 
        : AlfaConfigurationManager
    {
        private const string DbTableName = "ALFA_CONTEXTUSERSETTINGS";
        private const string UserCol = "USER_REF";
        private const string NameCol = "VIEW_NAME";
        private const string TypeCol = "VIEW_TYPT";
        private const string ConfigNameCol = "CONFIG_NAME";
        private const string CaptionCol = "CAPTION";
        private const string DescriptionCol = "DESCRIPTION";
        private const string ViewConfigCol = "VIEW_CONFIG";
        private const string ObjectSpecificsCol = "PRES_OBJ_CONFIG";

        ContentAreaRepository.ViewConfigurationTable ct;
        /// <summary>
        /// Maps MakeHashKey keys to the XML text last written or read. Remove,
        /// RemoveCurrentUserViewEntries and Rescan clear it entirely, so every later read goes back
        /// to the table. Reads store only non-empty text, but writes store whatever text they were
        /// given.
        /// </summary>
        System.Collections.Hashtable cntxHash = new System.Collections.Hashtable();

        public AlfaContextInstancesManager(AlfaModelSource aMS)
            : base(aMS)
        {
            // CreateDbTable and RestoreFromArchive later use this name to create the table and to
            // insert rows.
            dbTableName = DbTableName;
            ct = new ContentAreaRepository.ViewConfigurationTable(ms);
        }
        public override AlfaDbTable GetAlfaDbTable()
        {
            return null;
        }
        public override void Recreate()
        {
        }
        public override void Remove(AlfaReference anUser)
        {
            ct.RemoveUserEntries(anUser);
            // Clears every cached entry, not only those of this user, so no cached text for the
            // removed user can be returned afterwards.
            cntxHash.Clear();
        }

        public void RemoveCurrentUserViewEntries(string aCntxClassName)
        {
            ct.RemoveCurrentUserViewEntries(aCntxClassName, "");
            cntxHash.Clear();
        }
        
        public virtual void WriteToDB(
            string anUser, string aCntxClassName, ContentAreaRepository.ViewConfigurationTable.EntryType eType, string aPropVals, string configName = "")
        {
            // An empty class name is ignored without touching the cache or the table.
            if (aCntxClassName == "")
                return;
            string aKey = MakeHashKey(anUser, aCntxClassName, eType, configName);
            // The table write is skipped only when a cached value exists and equals the new text.
            // A cache miss always writes, even when the table already holds the same text.
            string aCurVal = (string)cntxHash[aKey];
            if (aCurVal != null && aPropVals == aCurVal)
                return;
            // The cache is updated after the database write, so if that write throws, the cache
            // keeps the old value.
            ct.WriteToDB(anUser, aCntxClassName, eType, aPropVals, configName, "", "", null, null, "");
            cntxHash[aKey] = aPropVals;
        }
        string MakeHashKey(string anUser, string aCntxClassName, ContentAreaRepository.ViewConfigurationTable.EntryType entryType, string configName)
        {
            // Example: class "Orders", user "U1" and entry type Instance give
            // "Orders_U1_Instance". Config name "Grid" gives "Orders_U1_InstanceGrid", because the
            // config name is appended with no separator.
            return aCntxClassName + "_" + anUser + "_" + entryType.ToString() +
                (string.IsNullOrEmpty(configName) ? "" : configName);
        }

        public virtual string ReadFromDb(
            AlfaReference anUser, string aCntxClassName, ContentAreaRepository.ViewConfigurationTable.EntryType eType, string configName = "")
        {
            // The key is built from the reference's string form. This is the same string that
            // SaveSettings and WriteViewContext pass to WriteToDB, so both paths share cache
            // entries.
            string aKey = MakeHashKey(anUser.ToString(), aCntxClassName, eType, configName);
            string lXml = (string)cntxHash[aKey];
            if (lXml != null)
                return lXml;
            var res = ct.ReadConfigFromDb(anUser, aCntxClassName, eType, configName);
            string aViewConfigs = res.Item1, aObjectSpecifics = res.Item2;
            // CAPage and DataWorkbench entries take the second tuple item (object specifics); all
            // other entry types take the first (view configs).
            if (eType == ContentAreaRepository.ViewConfigurationTable.EntryType.CAPage
                || eType == ContentAreaRepository.ViewConfigurationTable.EntryType.DataWorkbench)
                lXml = aObjectSpecifics;
            else
                lXml = aViewConfigs;

            // Null or empty results are not cached, so a missing entry is looked up in the table
            // again on every call.
            if (!string.IsNullOrEmpty(lXml))
                cntxHash[aKey] = lXml;
            return lXml;
        }

        #region UserContextArchive
        public override int Rescan()
        {
            // The cache is cleared before the rescan so that no text cached before it can be
            // returned afterwards.
            cntxHash.Clear();
            return ct.Rescan();
        }
        public void ClearSettingsForReports(AlfaRefArray refs)
        {
            ct.ClearEntriesForReports(refs);
        }
        void CreateDbTable()
        {
            // The column order CNTXCLASS, USERNAME, PROPVALS fixes the field indexes 0, 1 and 2
            // that RestoreFromArchive writes. The primary index sorts by class ascending, then
            // user descending.
            AlfaDbTable lDbTable = new AlfaDbTable(dbTableName);
            lDbTable.AddColumn(new AlfaDbColumn("CNTXCLASS", AlfaDbColumnType.String, 128, false));
            lDbTable.AddColumn(new AlfaDbColumn("USERNAME", AlfaDbColumnType.String, 128, true));
            lDbTable.AddColumn(new AlfaDbColumn("PROPVALS", AlfaDbColumnType.Text, 0, true));

            AlfaDbIndex lDefIndex = new AlfaDbIndex("ID_CNTXUSRSET",
                                                     AlfaDbIndexType.Primary, false, false);
            lDefIndex.AddColumn("CNTXCLASS", AlfaDbSortOrder.Asc);
            lDefIndex.AddColumn("USERNAME", AlfaDbSortOrder.Desc);
            lDbTable.AddIndex(lDefIndex);

            ms.DB.CreateTable(lDbTable);
        }

        public int RestoreFromArchive(BinaryReader aReader)
        {
            // The archive is a 32-bit record count followed by that many triples of
            // length-prefixed strings (class, user, property text). A count of zero returns before
            // the table is created.
            int lCnt = aReader.ReadInt32();
            if (lCnt == 0)
                return 0;
            CreateDbTable();
            // All inserts run in one internal transaction. lCommit becomes true only after
            // ApplyChanges returns, so any exception makes the finally block close the writer and
            // end the transaction without committing.
            ms.DB.StartTransactionInternal();
            bool lCommit = false;
            AlfaDbWriter lDbWriter = null;
            try
            {
                lDbWriter = ms.DB.CreateWriter(DbWriteOperation.Insert);
                lDbWriter.Open(dbTableName);
                for (int ii = 0; ii < lCnt; ++ii)
                {
                    string lCnxCls = aReader.ReadString();
                    string lUserName = aReader.ReadString();
                    string lPropVals = aReader.ReadString();
                    // Records with an empty class or user are still read, which keeps the stream
                    // aligned, but they are not inserted. The returned value counts records read:
                    // 5 records with one empty user return 5 while adding 4 rows.
                    if (lCnxCls == "" || lUserName  == "")
                        continue;
                    lDbWriter.AddRecord();
                    lDbWriter.PutStringField(0, lCnxCls);
                    lDbWriter.PutStringField(1, lUserName);
                    lDbWriter.PutStringField(2, lPropVals);
                }
                lDbWriter.ApplyChanges();
                lCommit = true;
            }
            finally
            {
                if (lDbWriter != null) lDbWriter.Close();
                ms.DB.EndTransactionInternal(lCommit);
            }
            return lCnt;
        }
    
        public override void PutIntoStream(BinaryWriter aWriter)
        {
            AlfaDbReader lDbReader = null;
            try
            {
                // Notes where the 32-bit count starts and writes zero there. It then seeks back to
                // rewrite the count and returns to the end position. A reader of this output sees
                // a count of zero, which RestoreFromArchive treats as an empty archive.
                long lCntPos = aWriter.BaseStream.Position;
                int lCnt = 0;
                aWriter.Write(lCnt);
                try
                {
                    long lCurPos = aWriter.BaseStream.Position;
                    aWriter.BaseStream.Position = lCntPos;
                    aWriter.Write(lCnt);
                    aWriter.BaseStream.Position = lCurPos;
                }
                catch (Exception lEx)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
                }
            }
            finally
            {
                if (lDbReader != null) lDbReader.Close();
                lDbReader?.Dispose();
            }
        }
        #endregion

        #region UserContext
        public override void ReadFromDBToXml(Stream aStream)
        {
            ct.ReadFromDBToXml(aStream);
        }
        public override bool WriteToDBFromXml(Stream aStream)
        {
            return ct.WriteToDBFromXml(aStream);
        }

        string GetInstanceXml(AlfaInstance aCntxInst)
        {
            string lResult = "";
            // Serializes into a memory stream, flushes it, rewinds and reads it back as UTF-8
            // text. The writer is closed in finally even when writing fails, and failures
            // propagate to the caller.
            using (MemoryStream lStream = new MemoryStream())
            {
                AlfaXmlWriter lWriter = new AlfaXmlWriter(lStream, System.Text.Encoding.UTF8);
                try
                {
                    WriteInstance(lWriter, aCntxInst);
                    lWriter.Flush();
                    lStream.Position = 0;
                    lResult = new StreamReader(lStream, System.Text.Encoding.UTF8).ReadToEnd();
                }
                finally
                {
                    lWriter.Close();
                }
            }
            return lResult;
        }

        /// <summary>
        /// Works like the instance overload, but each value takes its name from aPropNames by
        /// position instead of from the class definition.
        /// </summary>
        public static string GetInstanceXml(AlfaInstance aCntxInst, AlfaStrArray aPropNames)
        {
            string lResult = "";
            using (MemoryStream lStream = new MemoryStream())
            {
                AlfaXmlWriter lWriter = new AlfaXmlWriter(lStream, System.Text.Encoding.UTF8);
                try
                {
                    WriteInstance(lWriter, aCntxInst, aPropNames);
                    lWriter.Flush();
                    lStream.Position = 0;
                    lResult = new StreamReader(lStream, System.Text.Encoding.UTF8).ReadToEnd();
                }
                finally
                {
                    lWriter.Close();
                }
            }
            return lResult;
        }

        static void WriteInstance(AlfaXmlWriter xmlWriter, AlfaInstance aCntxInst)
        {
            xmlWriter.WriteStartElement("UsrCntxRelPropsDef");
            AlfaValArray lValues = aCntxInst.Properties;
            if (lValues != null)
            {
                for (int ii = 0; ii < lValues.Count; ++ii)
                {
                    // Values and the class's GlobalProperties are matched by index, so the i-th
                    // value is named by the i-th global property. Values whose property is not
                    // persistent in user context are left out. A null value array gives an empty
                    // UsrCntxRelPropsDef element.
                    AlfaProperty def = aCntxInst.Class.GlobalProperties[ii];
                    AlfaValue lValue = lValues[ii];
                    if (!def.IsPersistentInUsrCntx)
                        continue;
                    aCntxInst.WritePropertyValue(xmlWriter, def.Name, lValue);
                }
            }
            xmlWriter.WriteEndElement();
        }

        static void WriteInstance(AlfaXmlWriter xmlWriter, AlfaInstance aCntxInst, AlfaStrArray aPropNames)
        {
            xmlWriter.WriteStartElement("UsrCntxRelPropsDef");
            AlfaValArray lValues = aCntxInst.Properties;
            if (lValues != null)
            {
                // Every value is written, named aPropNames[ii], so aPropNames must have at least
                // as many entries as the instance has values.
                for (int ii = 0; ii < lValues.Count; ++ii)
                {
                    AlfaValue lValue = lValues[ii];
                    aCntxInst.WritePropertyValue(xmlWriter, aPropNames[ii], lValue);
                }
            }
            xmlWriter.WriteEndElement();
        }
        void ReadInstance(AlfaInstance aCntxInst, string aPropValsXml)
        {
            // Empty text leaves the instance unchanged.
            if (aPropValsXml == "")
                return;
            MemoryStream lStream = new MemoryStream();
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(aPropValsXml);
            lStream.Write(buffer, 0, buffer.Length);
            lStream.Seek(0, SeekOrigin.Begin);
            XmlTextReader lReader = new XmlTextReader(lStream);
            // With no resolver, the reader does not fetch external resources such as DTDs
            // referenced by the text.
            lReader.XmlResolver = null;
            try
            {
                ReadPropertyValuesXml(lReader, aCntxInst);
            }
            finally
            {
                lReader.Close();
            }
        }

        void ReadPropertyValuesXml(XmlReader xmlReader, AlfaInstance aCntxInst)
        {
            // Each AlfaPropertyValue element is handed to the instance. The loop stops at the
            // first end tag it reads itself, so later values are read only if each
            // ReadPropertyValueXml call moves past its own element.
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == "AlfaPropertyValue")
                        {
                            aCntxInst.ReadPropertyValueXml(xmlReader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public void SaveSettings(AlfaInstance aCntxInst)
        {
            // Does nothing unless the model source reports persistent user context. Errors are
            // logged and swallowed, so a failed save is invisible to the caller.
            if (!ms.IsPersistentUsrCntx())
                return;
            try
            {
                if (aCntxInst == null)
                    return;
                AlfaClass lCntxClass = aCntxInst.Class;
                if (lCntxClass == null)
                    return;
                string aPropsXml = GetInstanceXml(aCntxInst);
                // Stored under the current user, the instance's class name and entry type Instance
                // with no config name. GetSettings reads the same key.
                WriteToDB(ms.User.Reference.ToString(), lCntxClass.Name, 
                    ContentAreaRepository.ViewConfigurationTable.EntryType.Instance, 
                    aPropsXml);
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
            }
        }

        public void SaveSettings(AlfaInstance aCntxInst, string aClassName, 
            ContentAreaRepository.ViewConfigurationTable.EntryType eType, 
            AlfaStrArray aPropNames, string configName = "")
        {
            if (!ms.IsPersistentUsrCntx())
                return;
            try
            {
                if (aCntxInst == null)
                    return;
                // The caller supplies the class name, entry type and config name, so the stored
                // key need not match the instance's own class.
                string aPropsXml = GetInstanceXml(aCntxInst, aPropNames);
                WriteToDB(ms.User.Reference.ToString(), aClassName, eType, aPropsXml, configName);
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
            }
        }

        public void GetSettings(AlfaInstance aCntxInst)
        {
            GetSettings(aCntxInst, ms.User.Reference);
        }
        
        public void GetSettings(AlfaInstance aCntxInst, AlfaReference anUser)
        {
            // Uses the same persistence gate as SaveSettings, but exceptions here reach the caller
            // instead of being logged.
            if (!ms.IsPersistentUsrCntx())
                return;
            try
            {
                if (aCntxInst == null)
                    return;
                AlfaClass lCntxClass = aCntxInst.Class;
                if (lCntxClass == null)
                    return;
                string lPropVals = ReadFromDb(anUser, lCntxClass.Name, 
                    ContentAreaRepository.ViewConfigurationTable.EntryType.Instance);
                ReadInstance(aCntxInst, lPropVals);
            }
            catch (Exception lEx)
            {
                throw lEx;
            }
        }

        public BookmarkContext GetViewContextForBookmark(string aClassName)
        {
            AlfaReference lUser = ms.User.Reference;
            // Returns null unless the cache holds non-empty text under the key class name + "_" +
            // user.
            string lKey = aClassName + "_" + lUser.ToString();
            string lXml = (string)cntxHash[lKey];
            if (!string.IsNullOrEmpty(lXml))
                return new BookmarkContext(lKey, lXml);
            else
                return null;
        }

        public virtual AlfaHashTable ReadBookmarkContext(string aClassName)
        {
            AlfaHashTable lHash = new AlfaHashTable();
            try
            {
                AlfaReference lUser = ms.User.Reference;
                string lKey = aClassName + "_" + lUser.ToString();
                string aXml = null;
                // With a current bookmark, the context stored under class name + "_" + user is
                // parsed into a new table. If the bookmark has no such entry, its ContextValueHash
                // is returned as is. With no bookmark, or on error, an empty table is returned.
                if (ms.Solution.CurrentBookMark != null)
                {
                    aXml = (string)ms.Solution.CurrentBookMark.Contexts[lKey];
                    if (aXml != null)
                    {
                        ReadContextXml(aXml, lHash);
                        return lHash;
                    }
                    else
                        return ms.Solution.CurrentBookMark.ContextValueHash;
                }                
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
            }
            return lHash;
        }

        public AlfaHashTable ReadViewContext(
            string aClassName, ContentAreaRepository.ViewConfigurationTable.EntryType eType, string configName = "")
        {
            AlfaHashTable lHash = new AlfaHashTable();
            try
            {
                AlfaReference lUser = ms.User.Reference;
                // Goes through the cached ReadFromDb for the current user. Missing text or a parse
                // error gives an empty or partly filled table rather than an exception.
                string aXml = ReadFromDb(lUser, aClassName, eType, configName);
                if (!string.IsNullOrEmpty(aXml))
                    ReadContextXml(aXml, lHash);
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
            }
            return lHash;
        }

        protected void ReadContextXml(string aDef, Hashtable aHash)
        {
            if (aDef == "")
                return;
            MemoryStream lStream = null;
            XmlTextReader lReader = null;
            try
            {
                lStream = new MemoryStream();
                StreamWriter lSw = new StreamWriter(lStream);
                lSw.Write(aDef);
                lSw.Flush();
                lStream.Position = 0;
                lReader = new XmlTextReader(lStream);
                lReader.XmlResolver = null;
                // The root UsrCntxRelPropsDef element is handed to the reader overload, and
                // parsing ends at the first end tag seen here. Parse errors are logged, and the
                // entries read up to that point stay in the table.
                while (lReader.Read())
                {
                    switch (lReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (lReader.Name == "UsrCntxRelPropsDef")
                            {
                                ReadContextXml(lReader, aHash);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
            }
            finally
            {
                if (lStream != null)
                    lStream.Close();
            }
        }

        protected void ReadContextXml(XmlTextReader reader, Hashtable aHash)
        {
            // A self-closing root has no end tag, so returning at once keeps the loop from reading
            // past it. Otherwise the loop returns at the root's end tag, provided each child value
            // consumed its own end tag.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "AlfaPropertyValue")
                        {
                            ReadContextPropValueXml(reader, aHash);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        
        void ReadContextPropValueXml(XmlTextReader reader, Hashtable aHash)
        {
            string lName = "";
            AlfaValueType lType = AlfaValueType.Unknown;
            for (int ii = 0; ii < reader.AttributeCount; ++ii)
            {
                reader.MoveToAttribute(ii);
                switch (reader.Name)
                {
                    case "Name":
                        lName = reader.Value;
                        break;
                    case "Type":
                        try
                        {
                            // The type name is parsed case-insensitively. An unknown name is
                            // logged and leaves the type Unknown, so the value is skipped below.
                            lType = (AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value, true);
                        }
                        catch (Exception lEx)
                        {
                            LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
                        }
                        break;
                }
            }
            // If a name appears twice, the first value is kept and later ones are skipped.
            if (lName != "" && lType != AlfaValueType.Unknown && !aHash.ContainsKey(lName))
            {
                AlfaValue lValue = AlfaValue.MakeValue(lType);
                lValue.ReadXmlDatum(reader);
                aHash.Add(lName, lValue);
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // A non-empty element is read up to its end tag, so the caller's loop does not take
            // this element's end tag for the end of the container.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        public void WriteViewContext(AlfaHashTable aHash, 
            string aClassName, 
            ContentAreaRepository.ViewConfigurationTable.EntryType eType, 
            string configName = "")
        {
            try
            {
                AlfaReference lUser = ms.User.Reference;
                string aXml = WriteContextXml(aHash);
                // Unlike SaveSettings, this does not check IsPersistentUsrCntx. Failures are
                // logged and not thrown.
                WriteToDB(ms.User.Reference.ToString(), aClassName, eType, aXml, configName);
            }
            catch (Exception lEx)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, lEx.Message, lEx);
            }
            
        }
        /// <summary>
        /// Rethrows on failure, so nothing is stored.
        /// </summary>
        protected string WriteContextXml(AlfaHashTable aHash)
        {
            StringWriter lStream = new StringWriter();
            AlfaXmlWriter lWriter = null;
            try
            {
                lWriter = new AlfaXmlWriter(lStream);
                WriteContextXml(lWriter, aHash);
                lWriter.Flush();
            }
            catch (Exception)
            {
                if (lWriter != null) lWriter.Close();
                throw;
            }
            // On success the writer is flushed but not closed, and the text is taken directly from
            // the StringWriter.
            return lStream.ToString();
        }
        protected void WriteContextXml(AlfaXmlWriter writer, AlfaHashTable aHash)
        {
            // Each table entry becomes an AlfaPropertyValue element with Name and Type attributes
            // plus its datum, which is the layout ReadContextXml parses back. Element order
            // follows the hashtable's enumeration order, not insertion order.
            writer.WriteStartElement("UsrCntxRelPropsDef");
            foreach (string lPropName in aHash.Keys)
            {
                AlfaValue lValue = (AlfaValue)aHash[lPropName];
                writer.WriteStartElement("AlfaPropertyValue");
                writer.WriteAttributeString("Name", lPropName);
                writer.WriteAttributeString("Type", lValue.TypeToString());
                lValue.WriteXmlDatum(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}

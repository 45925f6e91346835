/*
 * Stores, loads and runs ADIF import and export schemes held as instances of the ALFA_ADIF_SCHEME
 * class. Each scheme row is turned into an import or export scheme object according to its TYPE
 * column. The instance methods share the model source `ms` and the cached `_schemes` array:
 * ReadFromDatabase fills the cache, merges change it, and SaveIntoDatabase writes back only new or
 * changed entries inside an in-memory transaction. Static helpers generate a generic export
 * scheme's query, attributes and water-sign elements from the class model.
 * CreateGenericImportScheme reads those elements back to build a matching import scheme. The Run*
 * methods start imports and exports either as registered events or by direct DoImport/DoExport
 * calls, and restore the caller's memory transaction afterwards.
 */
namespace AlfaCore {
    using System;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Collections;
    using QuanoLix;
    using EventManager = Events.EventManager;
    using AlfaCore.ADIF;
    using AlfaCore.Events;

    public sealed class ADIF_SchemeManager: IADIFRuntimeManager, IADIFDesignManager {

        /// <summary>
        /// Model source used by every instance method. It is set only by the constructor, so a
        /// manager is bound to one model source for its whole life.
        /// </summary>
        private AlfaModelSource ms;
        public const string ADIF_SCHEME_CLASS = "ALFA_ADIF_SCHEME";
        public const string ADIF_SCHEME_HISTORY_CLASS = "ALFA_ADIF_SCHEME_HISTORY";
        /// <summary>
        /// Used as the Size of the temporary string columns that CreateGenericImportScheme adds for
        /// reference captions. Each such column can therefore hold up to 4000 characters of a
        /// referenced object's name.
        /// </summary>
        public const int MAX_ADIF_ARG_LENGTH_SQLSERVER = 4000;

        public const string ADIF_ARGS_CONTENT = "ADIF_CONTENT";
        public const string XMLOBJNAME = "AdifManager";

        #region Static functions

        /// <summary>
        /// Builds the property list that every scheme query in this class selects. NAME, XMLDEF and
        /// TYPE are always included; MMVERSION and DESCRIPTION are added only when the model
        /// defines them, so the query never names a property the class lacks. For example, a model
        /// with MMVERSION but no DESCRIPTION yields "NAME,XMLDEF,TYPE,MMVERSION".
        /// </summary>
        public static string GetProps(AlfaModelSource ms) {
            string sProps = "NAME,XMLDEF,TYPE";
            if (ms.Context.HasProperty(ADIF_SCHEME_CLASS, "MMVERSION")) {
                sProps += "," + "MMVERSION";
            }
            if (ms.Context.HasProperty(ADIF_SCHEME_CLASS, "DESCRIPTION")) {
                sProps += "," + "DESCRIPTION";
            }
            return sProps;
        }
        #endregion

        #region Properties & constructor

        /// <summary>
        /// In-memory copy of the schemes that the instance methods work on. ReadFromDatabase and a
        /// replacing merge swap in a new array rather than changing this one in place, so callers
        /// holding the old array through Schemes keep a stale copy.
        /// </summary>
        private ADIF_SchemeArray _schemes = new ADIF_SchemeArray();
        public ADIF_SchemeArray Schemes {
            get {
                return _schemes;
            }
        }
        public ADIF_SchemeManager(AlfaModelSource aMS) {
            ms = aMS;
        }
        #endregion

        #region Save/read schemes as instances from/into the context

        /// <summary>Saves all IDesign-objects into the database. Modified objects are updated, new ones are inserted.</summary>
        public void SaveIntoDatabase() {
            // A transaction is opened here only when the model source has no active one. Otherwise
            // the saves join the caller's transaction, and the caller stays in charge of
            // committing or rolling it back.
            ADIF_SchemeManager.SaveIntoDatabase(ms, _schemes, ms.GetActiveTransaction()==null);
        }
        /// <summary>Saves all IDesign-objects into the database. Modified objects are updated, new ones are inserted.</summary>
        public static void SaveIntoDatabase(AlfaModelSource ms, ADIF_SchemeArray schemes, bool bOpenTA) {
            // When bOpenTA is true the whole array is saved in one in-memory transaction. Every
            // per-scheme call below passes false, so no nested transaction is started per scheme.
            if (bOpenTA) {
                ms.StartInMemoryTransaction(true);
            }
            bool bSuccess = false;
            try {
                for (int i = 0; i < schemes.Count; i++) {
                    ADIF_SchemeManager.SaveIntoDatabase(ms, schemes[i], false);
                }
                // bSuccess becomes true only after the last scheme is saved. If any save throws,
                // the finally block ends the transaction with false, so none of the schemes in
                // this batch are kept.
                bSuccess = true;
            } finally {
                if (bOpenTA) {
                    ms.EndInMemoryTransaction(bSuccess, false);
                }
            }
        }

        /// <summary>Saves the given IDesign-object into the database. If it is modified an update will be done, on creation an insert.</summary>
        public static void SaveIntoDatabase(AlfaModelSource ms, ADIF_Scheme aScheme, bool bOpenTA) {
            // Uses the same transaction pattern as the array overload. Callers that already run
            // inside a transaction pass false.
            if (bOpenTA) {
                ms.StartInMemoryTransaction(true);
            }
            bool bSuccess = false;
            try {
                AlfaInstance newInstance = null;
                // An empty reference marks a scheme that has never been stored, so a new instance
                // is created and its reference is copied back to the scheme. A later save then
                // sees a non-empty reference and takes the update path instead of inserting again.
                if (aScheme.Reference.IsEmpty) {
                    newInstance = ms.Context.CreateInstance(ADIF_SchemeManager.ADIF_SCHEME_CLASS);
                    aScheme.Reference = newInstance.Reference;
                }
                else if (aScheme.Changed) {
                    // A stored scheme is written only when it is flagged as changed. An unchanged
                    // stored scheme leaves newInstance null, and nothing is written for it.
                    newInstance = ms.GetInstanceForUpdate(aScheme.Reference);
                }
                if (newInstance != null) {
                    aScheme.PutIntoInstance(newInstance);
                }
                // The flag is cleared on every path, also for unchanged schemes. A scheme
                // therefore counts as saved once this method has run without an exception.
                aScheme.Changed = false;
                bSuccess = true;
            } finally {
                if (bOpenTA) {
                    ms.EndInMemoryTransaction(bSuccess, false);
                }
            }
        }

        /// <summary>Reads all ADIF schemes from the database.</summary>
        public void ReadFromDatabase() {
            // Replaces the cache with a fresh read. Unsaved changes in the previous `_schemes`
            // array are dropped from this manager.
            _schemes = ReadFromDatabase(ms.Context);
        }

        /// <summary>Reads all ADIF schemes from the database.</summary>
        public static ADIF_SchemeArray ReadFromDatabase(IAlfaContext aCntx) {
            ADIF_SchemeArray schemes = new ADIF_SchemeArray();
            // Rows are ordered by NAME, so the returned array is sorted by scheme name.
            AlfaSql sql = new AlfaSql(ADIF_SCHEME_CLASS, GetProps(aCntx.ModelSource), "NAME");
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++) {
                // TYPE is upper-cased before the comparison, so "Import", "import" and "IMPORT"
                // all create an ADIF_ImportScheme.
                string sType = ds.GetString(i, "TYPE").ToUpperInvariant();
                ADIF_Scheme scheme = null;
                if (sType.Equals("IMPORT")) {
                    scheme = new ADIF_ImportScheme();
                }
                if (sType.Equals("EXPORT")) {
                    scheme = new ADIF_ExportScheme();
                }
                // The new object fills itself from row i of the data set, using the columns chosen
                // by GetProps.
                scheme.GetFromDataSet(ds, i);
                schemes.Add(scheme);
            }
            return schemes;
        }

        /// <summary>Reads all ADIF schemes from the database.</summary>
        public static ADIF_SchemeArray ReadLicensedSchemes(IAlfaContext aCntx) {
            ADIF_SchemeArray arr = ReadFromDatabase(aCntx);
            // Reads every scheme, then drops each one for which the solution's IsMatchWorkspaces
            // check, called with an empty second argument, returns false. Only the schemes that
            // pass that check are returned.
            arr.RemoveAll((ADIF_Scheme aScheme) => !aCntx.ModelSource.Solution.IsMatchWorkspaces(aScheme, ""));
            return arr;
        }

        /// <summary>Reads all ADIF batch utilities from the database.</summary>
        public static ADIF_SchemeArray ReadBatchUtilities(IAlfaContext aCntx) {
            // Keeps only the schemes whose Category passes the batch-utilities use-case check. The
            // result is a new array in the same name order that ReadFromDatabase produced.
            ADIF_SchemeArray arr = ReadFromDatabase(aCntx);
            ADIF_SchemeArray result = new ADIF_SchemeArray();
            foreach (ADIF_Scheme scheme in arr) {
                if (MMUseCaseManager.CheckADIFCategory(aCntx.ModelSource, MMUseCaseManager.UseCases.BriritorBatchUtilities, scheme.Category)) {
                    result.Add(scheme);
                }
            }
            return result;
        }

        /// <summary>Reads schemes from the given file name.</summary>
        public static ADIF_SchemeArray ReadFromFile(string aFileName) {
            // Scans the XML file element by element and creates one scheme for each
            // ADIF_ImportScheme or ADIF_ExportScheme element it meets. The scheme object then
            // reads its own content from the reader.
            ADIF_SchemeArray schemes = new ADIF_SchemeArray();
            using (XmlTextReader reader = new XmlTextReader(aFileName)) {
                // DTD declarations in the file are ignored rather than processed while reading.
                reader.DtdProcessing = DtdProcessing.Ignore;
                while (reader.Read()) {
                    switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        if (reader.Name == "ADIF_ImportScheme") {
                            ADIF_ImportScheme sch = new ADIF_ImportScheme();
                            sch.ReadXml(reader);
                            schemes.Add(sch);
                        }
                        if (reader.Name == "ADIF_ExportScheme") {
                            ADIF_ExportScheme sch = new ADIF_ExportScheme();
                            sch.ReadXml(reader);
                            schemes.Add(sch);
                        }
                        break;
                    // The method returns at the first end element that this loop itself reads.
                    // Anything after that point in the file is not examined.
                    case XmlNodeType.EndElement:
                        return schemes;
                    }
                }
            }
            return schemes;
        }

        /// <summary>
        /// Returns the NAME column (column 0) of all schemes, sorted by name. No scheme objects are
        /// built, which makes this lighter than ReadFromDatabase.
        /// </summary>
        public static AlfaStrArray ReadSchemeNames(AlfaModelSource ms) {
            AlfaSql sql = new AlfaSql(ADIF_SCHEME_CLASS, "NAME","NAME");
            AlfaDataSet ds = ms.GetDataSet(sql);
            return ds.GetColumnStrArray(0, false);
        }
        /// <summary>Deletes all schemes from the database.</summary>
        public static void DeleteAllSchemes(AlfaModelSource ms) {
            AlfaDeleteSql alfaSql = new AlfaDeleteSql(ADIF_SCHEME_CLASS);
            // The condition uses the prefix (OR ...) form of the query language. It matches rows
            // whose NAME is null as well as rows with any name, so every scheme row is deleted.
            alfaSql.Where = "(OR NAME IS NULL NAME like '%')";
            ms.ExecuteCommandSql(alfaSql);
        }

        /// <summary>
        /// Convenience overload that always opens its own in-memory transaction around the delete.
        /// </summary>
        public static void DeleteScheme(AlfaModelSource ms, AlfaReference aSchemeRef) {
            DeleteScheme(ms, aSchemeRef, true);
        }

        public static void DeleteScheme(AlfaModelSource ms, AlfaReference aSchemeRef, bool bOpenTA) {
            // With bOpenTA false the delete runs inside the caller's transaction, as
            // RemoveConfiguration does.
            if (bOpenTA) {
                ms.StartInMemoryTransaction(true);
            }
            bool bSuccess = false;
            try {
                ms.DeleteInstance(aSchemeRef);
                bSuccess = true;
            } finally {
                if (bOpenTA) {
                    ms.EndInMemoryTransaction(bSuccess, false);
                }
            }
        }

        /// <summary>
        /// Merges schemes into the cache and then saves. With bReplace, every stored scheme is
        /// deleted and the source array becomes the cache. Otherwise schemes are matched by name:
        /// an unknown name is appended as a new scheme, and a known name has the source content
        /// copied onto the cached object. For example, merging {A, C} into a cache holding {A, B}
        /// updates A, inserts C and leaves B as it is.
        /// </summary>
        public void MergeSchemesInDatabase(ADIF_SchemeArray srcSchemes, bool bReplace) {
            if (bReplace) {
                // The delete runs before the new array is saved. With no transaction open,
                // SaveIntoDatabase starts its own transaction, and that transaction does not cover
                // this delete.
                ADIF_SchemeManager.DeleteAllSchemes(ms);
                _schemes = srcSchemes;
                this.SaveIntoDatabase();
                return;
            }
            // Name lookup over the current cache. When the cache holds several schemes with the
            // same name, only the first of them can be matched.
            Hashtable hash = CreateSchemeNameHash(_schemes);
            for (int i = 0; i < srcSchemes.Count; i++) {
                ADIF_Scheme scheme = srcSchemes[i];
                // The Hashtable indexer returns null for a missing key, which is what marks a
                // scheme as new.
                ADIF_Scheme existingScheme = (ADIF_Scheme)hash[scheme.Name];
                if (existingScheme == null) {
                    _schemes.Add(scheme);
                    // The reference is cleared so that SaveIntoDatabase inserts the scheme as a
                    // new instance, even if it carried a reference from another database.
                    scheme.Reference = AlfaReference.Empty;
                    // Registering the added scheme means a later source scheme with the same name
                    // is copied onto this one instead of being added a second time.
                    hash.Add(scheme.Name, scheme);
                    continue;
                }
                // The source content is copied through its XML form under OBJXMLTAG onto the
                // cached object. The cached object keeps its own reference, and setting Changed
                // makes the following save update it.
                XmlSerializableUtils.Copy(scheme, scheme.OBJXMLTAG, existingScheme);
                existingScheme.Changed = true;
            }
            SaveIntoDatabase();
        }

        public static void MergeSchemesInDatabase(AlfaModelSource ms, ADIF_SchemeArray srcSchemes, bool bReplace) {
            // Unlike the instance version, this variant always opens its own transaction and reads
            // the current schemes from the database instead of using a cache. Here the delete and
            // the save of a replacing merge run in the same transaction.
            ms.StartInMemoryTransaction(true);
            bool bSuccess = false;
            try {
                if (bReplace) {
                    ADIF_SchemeManager.DeleteAllSchemes(ms);
                    ADIF_SchemeManager.SaveIntoDatabase(ms, srcSchemes, false);
                }
                else {
                    ADIF_SchemeArray  schemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
                    Hashtable hash = CreateSchemeNameHash(schemes);
                    for (int i = 0; i < srcSchemes.Count; i++) {
                        ADIF_Scheme scheme = srcSchemes[i];
                        ADIF_Scheme existingScheme = (ADIF_Scheme)hash[scheme.Name];
                        if (existingScheme == null) {
                            schemes.Add(scheme);
                            scheme.Reference = AlfaReference.Empty;
                            hash.Add(scheme.Name, scheme);
                            continue;
                        }
                        XmlSerializableUtils.Copy(scheme, scheme.OBJXMLTAG, existingScheme);
                        existingScheme.Changed = true;
                    }
                    // A single save covers the updated existing schemes, which carry Changed, and
                    // the appended new ones, which carry an empty reference. Stored schemes that
                    // did not take part in the merge are left as they are.
                    ADIF_SchemeManager.SaveIntoDatabase(ms, schemes, false);
                }
                bSuccess = true;
            } finally {
                ms.EndInMemoryTransaction(bSuccess, false);
            }
        }

        /// <summary>Removes the schemes configuration.</summary>
        public static void RemoveConfiguration(AlfaModelSource ms) {
            // Walks every stored scheme inside one transaction. Schemes with local accessibility
            // lose their individual items, and schemes with individual accessibility are deleted.
            // Schemes with any other accessibility are left untouched.
            ms.StartInMemoryTransaction(true);
            bool bSuccess = false;
            try {
                ADIF_SchemeArray schemes = ReadFromDatabase(ms.Context);
                ADIF_Scheme aScheme;
                for (int i = 0; i < schemes.Count; i++) {
                    aScheme = schemes[i];
                    switch (aScheme.Accessibility) {
                        case AlfaAccessibility.ACCESS_LOCAL:
                            // The index runs backwards so that RemoveAt does not shift items that
                            // have not been visited yet. Items that are not IAlfaDesignLightInfo
                            // are always kept.
                            for (int j = aScheme.Items.Count - 1; j >= 0; j--) {
                                IAlfaDesignLightInfo designItem = aScheme.Items[j] as IAlfaDesignLightInfo;
                                if (designItem!=null && (designItem.Accessibility == AlfaAccessibility.ACCESS_INDIVIDUAL)) {
                                    aScheme.Items.RemoveAt(j);
                                    aScheme.Changed = true;
                                }
                            }
                            // A local scheme is written back only when at least one item was
                            // removed. Unchanged schemes cost no update.
                            if (aScheme.Changed) {
                                ADIF_SchemeManager.SaveIntoDatabase(ms, aScheme, false);
                            }
                            break;
                        case AlfaAccessibility.ACCESS_INDIVIDUAL:
                            // Passing false keeps the delete inside this method's transaction, so
                            // a failure later in the loop rolls it back as well.
                            ADIF_SchemeManager.DeleteScheme(ms, aScheme.Reference, false);
                            break;
                    }
                }
                bSuccess = true;
            } finally {
                ms.EndInMemoryTransaction(bSuccess, false);
            }
        }

        /// <summary>Reads an ADIF scheme with the given name from the database.</summary>
        public static ADIF_Scheme ReadScheme(IAlfaContext aCntx, string aName) {
            // Looks up a single scheme by exact name. GetSqlString prepares the name for use
            // inside the quoted literal.
            AlfaSql sql = new AlfaSql(ADIF_SCHEME_CLASS, GetProps(aCntx.ModelSource));
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(aName) + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            // Only the first matching row is used. An empty result returns null and does not
            // throw.
            if (ds.Count > 0) {
                string sType = ds.GetString(0, "TYPE").ToUpperInvariant();
                ADIF_Scheme aScheme = null;
                if (sType.Equals("IMPORT")) {
                    aScheme = new ADIF_ImportScheme();
                }
                if (sType.Equals("EXPORT")) {
                    aScheme = new ADIF_ExportScheme();
                }
                aScheme.GetFromDataSet(ds, 0);
                return aScheme;
            }
            return null;
        }

        /// <summary>Reads an ADIF scheme with the given name from the database.</summary>
        public ADIF_Scheme ReadScheme(string aName) {
            // Same lookup as the static overload, but run through this manager's model source. The
            // cache is not consulted or updated.
            AlfaSql sql = new AlfaSql(ADIF_SCHEME_CLASS, GetProps(ms));
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(aName) + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds.Count > 0) {
                string sType = ds.GetString(0, "TYPE").ToUpperInvariant();
                ADIF_Scheme aScheme = null;
                if (sType.Equals("IMPORT")) {
                    aScheme = new ADIF_ImportScheme();
                }
                if (sType.Equals("EXPORT")) {
                    aScheme = new ADIF_ExportScheme();
                }
                aScheme.GetFromDataSet(ds, 0);
                return aScheme;
            }
            return null;
        }

        #endregion

        #region XML read/write
        /// <summary>Writes all schemes as xml.</summary>
        public static void WriteXml(ADIF_SchemeArray schemes, AlfaXmlWriter writer) {
            // Wraps the schemes in one AlfaAdifManager element. Each scheme writes its own child
            // element, and ReadFromFile picks those elements back up by name.
            writer.WriteStartElement("AlfaAdifManager");
            for (int i = 0; i < schemes.Count; i++) {
                schemes[i].WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        public static void WriteXml(ADIF_SchemeArray schemes, String aFileName) {
            AlfaXmlWriter writer = null;
            try {
                // The file is written as UTF-8, with a product comment after the XML declaration.
                writer = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteBriritorComment();
                ADIF_SchemeManager.WriteXml(schemes,writer);
                writer.WriteEndDocument();
            } finally {
                // The writer is closed even when writing fails. A file that was already created
                // may then hold partial content.
                if (writer != null) {
                    writer.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Walks the InnerException chain down to the innermost exception. Only that exception's
        /// message and stack trace are returned; the messages of the outer wrappers are dropped. A
        /// null exception yields an empty string.
        /// </summary>
        public static string GetExceptionText(Exception ex) {
            string anExceptionText = "";
            while (ex != null) {
                if (ex.InnerException == null) {
                    anExceptionText += ex.Message + "\r\n" + ex.StackTrace + "\r\n";
                    break;
                }
                ex = ex.InnerException;
            }
            return anExceptionText;
        }
        #region Reading and writing

        /// <summary>Reads an ADIF scheme with the given reference from the database.</summary>
        public static ADIF_Scheme ReadScheme(IAlfaContext aCntx, AlfaReference aRef) {
            // Looks up a scheme by reference instead of by name. It returns null when no row
            // exists and otherwise builds the same import or export object as the name lookup.
            AlfaSelectSql sql = new AlfaSelectSql(ADIF_SCHEME_CLASS, aRef, GetProps(aCntx.ModelSource));
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (ds.Count > 0) {
                string sType = ds.GetString(0,"TYPE").ToUpperInvariant();
                ADIF_Scheme aScheme = null;
                if (sType.Equals("IMPORT")) {
                    aScheme = new ADIF_ImportScheme();
                }
                if (sType.Equals("EXPORT")) {
                    aScheme = new ADIF_ExportScheme();
                }
                aScheme.GetFromDataSet(ds, 0);
                return aScheme;
            }
            return null;
        }

        /// <summary>Creates a hash map from scheme names to schemes.</summary>
        public static Hashtable CreateSchemeNameHash(ADIF_SchemeArray schemes) {
            // Maps each scheme name to its scheme. When names repeat, the first scheme in the
            // array is kept and later ones are skipped, so merges match the earliest scheme with a
            // given name.
            Hashtable hash = new Hashtable();
            for (int i = 0; i < schemes.Count; i++) {
                if (hash[schemes[i].Name] == null) {
                    hash.Add(schemes[i].Name, schemes[i]);
                }
            }
            return hash;
        }

        /// <summary>Checks the given hash map for the unique name.</summary>
        public static string GetUniqueName(Hashtable hash, string aName) {
            // Appends _1, _2 and so on until the name is free. For example, with "Import" and
            // "Import_1" already in the hash, the result is "Import_2". The hash itself is not
            // changed, so the caller must add the returned name to it.
            int i = 1;
            string test = aName;
            while (hash.Contains(test)) {
                test = aName + "_" + (i++);
            }
            return test;
        }

        public static void ClearADIFSessionContent(AlfaModelSource ms, string schemeName,int numberOfDays, string level) {
            // A blank level is rejected before any SQL is built.
            if (string.IsNullOrWhiteSpace(level)) {
                throw new AlfaSystemException("Level is not specified");
            }
            StringBuilder statementBuilder = new StringBuilder();
            // A level of LOG, compared case-insensitively, only clears the LOG column and keeps
            // the session rows. Any other level deletes the matching sessions completely.
            if (level.Equals("LOG", StringComparison.InvariantCultureIgnoreCase)) {
                statementBuilder.AppendLine($"UPDATE ALFA_ADIF_SESSION SET LOG = NULL");
            } else {
                statementBuilder.AppendLine($"DELETE FROM ALFA_ADIF_SESSION");
            }

            statementBuilder.AppendLine("WHERE");
            // A blank scheme name or the literal text "NULL" adds no scheme filter, so sessions of
            // every scheme are cleared.
            if (!string.IsNullOrWhiteSpace(schemeName) && !schemeName.Equals("NULL")) {
                statementBuilder.AppendLine($"SCHEME_NAME = '{AlfaSql.GetSqlString(schemeName)}' AND");
            }
            // The age filter uses SQL Server date arithmetic when the driver is SqlServer, and the
            // sysdate form for other drivers. For example, 30 days produces "END_TIME <
            // DATEADD(day, -30, GETDATE())" on SQL Server and "END_TIME < sysdate -30" on the
            // other drivers.
            if (ms.DB.DriverType == AlfaDbDriverType.SqlServer) {
                statementBuilder.AppendLine($" END_TIME < DATEADD(day, {-numberOfDays}, GETDATE())");
            } else {
                statementBuilder.AppendLine($" END_TIME < sysdate -{numberOfDays}");
            }
            string statement = statementBuilder.ToString();
            ms.DB.ExecuteSql(statement);
        }


        /// <summary>
        /// Rebuilds an export scheme's query and attributes from its water sign and returns the
        /// changed scheme without saving it. The direct cast throws InvalidCastException when the
        /// reference points to an import scheme.
        /// </summary>
        public static ADIF_ExportScheme UpdateStandardExportScheme(AlfaModelSource ms, AlfaReference aSchemeRef, string aFullClassName) {
            ADIF_ExportScheme aScheme = (ADIF_ExportScheme)ADIF_SchemeManager.ReadScheme(ms.Context, aSchemeRef);
            if (aScheme == null) {
                throw new AlfaException(String.Format(Tr.Translate("Export scheme {0} cannot be found."), aSchemeRef));
            }
            ADIF_ExportEntryArray entries = aScheme.GetAllEntries();
            if (entries.Count == 0) {
                throw new AlfaException(String.Format(Tr.Translate("Export scheme {0} has no entries."), aScheme.Name));
            }
            if (string.IsNullOrEmpty(aScheme.WaterSign)) {
                throw new AlfaException(String.Format(Tr.Translate("Export scheme {0} has no water sign."), aScheme.Name));
            }
            // The water sign is XML text stored on the scheme. Its Type and ClassName attributes
            // choose how the scheme is rebuilt.
            ADIF_WaterSign sign = new ADIF_WaterSign(aScheme.WaterSign);
            String aClassName = sign.GetAttribute("ClassName");
            String aType = sign.GetAttribute("Type");
            if (string.IsNullOrEmpty(aType)) {
                throw new AlfaException(String.Format(Tr.Translate("Export scheme {0} does not define an export type."), aScheme.Name));
            }
            // Type is compared case-sensitively, so only the exact value "Generic" takes the
            // generic path. Every other non-empty type goes to UpdateSpecificExportScheme.
            if (aType.Equals("Generic") && string.IsNullOrEmpty(aClassName)) {
                throw new AlfaException(String.Format(Tr.Translate("A class name must be defined for the export scheme '{0}' of the Type=Generic."), aScheme.Name));
            }
            if (aType.Equals("Generic")) {
                ADIF_SchemeManager.UpdateGenericExportScheme(ms, aScheme, aFullClassName);
            } else {
                ADIF_SchemeManager.UpdateSpecificExportScheme(ms, aScheme);
            }
            return aScheme;
        }

        public static void UpdateSpecificExportScheme(AlfaModelSource ms, ADIF_ExportScheme aScheme) {
        }

        /// <summary>
        /// Regenerates the ExportQuery command text, the entry's attribute list, its named ranges
        /// and the Property, Indicator and Role elements of the water sign from the class model.
        /// Columns are added in three passes, in this order: class properties, evaluation
        /// indicators, then roles. iAttr counts the select columns so that a comma goes only
        /// between them, and iRole numbers the join aliases across passes. Nothing here is saved;
        /// the scheme object is only changed in memory.
        /// </summary>
        public static void UpdateGenericExportScheme(AlfaModelSource ms, ADIF_ExportScheme aScheme, string aClassName) {
            String aFullClassName = aClassName;
            String aStereotypeHint = "";
            // aClassName may carry a stereotype. ParseClassName returns the plain class name and
            // puts the stereotype into aStereotypeHint. The hint is later stored on the water sign
            // and used as a WHERE filter.
            aClassName = AlfaClass.ParseClassName(aClassName, ref aStereotypeHint);
            AlfaClass aClass = ms.FindClassByName(aClassName);
            if (aClass == null) {
                throw new AlfaException(String.Format(Tr.Translate("Export scheme {0} - class {1} has not been found."), aScheme.Name, aClassName));
            }
            ADIF_ExportEntryArray entries = aScheme.GetAllEntries();
            if (entries.Count == 0) {
                throw new AlfaException(string.Format(Tr.Translate("Export scheme {0} does not contain entries."), aScheme.Name));
            }
            // The export entry to rebuild is the one whose name equals the plain class name.
            ADIF_ExportEntry entry = entries.FindByName(aClassName);
            if (entry == null) {
                throw new AlfaException(String.Format(Tr.Translate("Cannot find export entry {0}."), aClassName));
            }

            ADIF_SqlCommand cmd = entry.SqlCommands.GetByName("ExportQuery");
            if (cmd == null) {
                throw new AlfaException(Tr.Translate("Cannot find command ExportQuery"));
            }
            StringBuilder sbSelect = new StringBuilder("SELECT ");
            // The exported class's table is aliased OBJ. Every join and WHERE condition built
            // below refers to that alias.
            StringBuilder sbFrom = new StringBuilder(string.Format("FROM {0} OBJ\r\n", aClass.DBTableName));
            AlfaStrArray aFieldNames = new AlfaStrArray();
            int iAttr = 0;
            ADIF_WaterSign sign = new ADIF_WaterSign(aScheme.WaterSign);
            sign.Root.SetAttribute("Stereotype", aStereotypeHint);
            string aProperties = sign.Root.GetAttribute("Properties");
            AlfaStrArray alProps = new AlfaStrArray();
            // An explicit comma-separated Properties list limits the export to those properties.
            // An empty value or ALL, in any letter case, exports all global properties of the
            // class.
            if (!string.IsNullOrEmpty(aProperties) && !aProperties.Equals("ALL", StringComparison.InvariantCultureIgnoreCase)) {
                alProps = new AlfaStrArray(aProperties,',');
            } else {
                alProps = aClass.GetGlobalPropertiesNames();
            }
            ADIF_AttributeArray entryAttrs = new ADIF_AttributeArray();
            // Old Property elements are removed before new ones are appended, so running this
            // again does not duplicate them.
            sign.RemoveElementsByTagName("Property");

            // Key and Obligated fields should be the first ones
            if (aClass.HasProperty("LevelID")) {
                // LevelID is moved to the front. Key and mandatory properties inserted later go in
                // front of it.
                alProps.Remove("LevelID");
                alProps.Insert(0, "LevelID");
            }
            AlfaClassSettings classSettings = ms.ViewManager.GetDefaultClassSettings(aFullClassName);
            AlfaStrArray aExcludedProps = new AlfaStrArray();
            if (classSettings != null) {
                // Properties excluded by the default class settings for the full class name are
                // skipped in the column loop, unless a unique key or the Mandatory list brings
                // them back below.
                aExcludedProps = classSettings.GetExcludedProperties();
            }
            for (int i = 0; i < aClass.Keys.Count; i++) {
                AlfaClassKey key = aClass.Keys[i];
                if (key.Unique)
                {
                    AlfaStrArray array = new AlfaStrArray(key.Properties, ',');
                    // Walking the key properties backwards while inserting each at index 0 keeps
                    // their written order. For key "A,B", B is inserted first and then A, giving
                    // A,B,... A unique key is also removed from the exclusions, so it is always
                    // exported.
                    for (int j = array.Count - 1; j >= 0; j--) {
                        aExcludedProps.Remove(array[j]);
                        alProps.Remove(array[j]);
                        alProps.Insert(0, array[j]);
                    }
                }
            }
            string aMandatory = sign.Root.GetAttribute("Mandatory");
            if (!string.IsNullOrEmpty(aMandatory)) {
                AlfaStrArray alMandatory = new AlfaStrArray(aMandatory, ',');
                // Mandatory properties use the same reverse insert and end up in front of the
                // keys. For Mandatory "M1,M2", key "K" and a class with LevelID, the list starts
                // M1,M2,K,LevelID.
                for (int i = alMandatory.Count - 1; i >= 0; i--)
                {
                    aExcludedProps.Remove(alMandatory[i]);
                    alProps.Remove(alMandatory[i]);
                    alProps.Insert(0, alMandatory[i]);
                }
            }

            XmlNodeList DefaultValues = sign.GetElementsByTagName("DefaultValue");
            Hashtable htDefaultValues = new Hashtable();
            for (int i = 0; i < DefaultValues.Count; i++) {
                // Only DefaultValue elements with both Property and Value set are used. When a
                // property appears twice, the later value overwrites the earlier one.
                string sProp = ((XmlElement)DefaultValues[i]).GetAttribute("Property");
                string sValue = ((XmlElement)DefaultValues[i]).GetAttribute("Value");
                if (!string.IsNullOrEmpty(sProp) && !string.IsNullOrEmpty(sValue)) 
                {
                    htDefaultValues[sProp] = sValue;
                }
            }
            int iRole = 0;
            string sHierarchyProp = "";
            // Only the first Hierarchy element counts. Its parent property is appended at the end
            // of the list, so it is exported even if it was not listed in Properties.
            XmlNodeList nl = sign.GetElementsByTagName("Hierarchy");
            if (nl != null && nl.Count > 0) {
                sHierarchyProp = ((XmlElement)nl[0]).GetAttribute("ParentProperty");
                if (!string.IsNullOrWhiteSpace(sHierarchyProp)) {
                    alProps.Add(sHierarchyProp);
                }
            }



            // run over all properties in the class and provide properties for the export scheme
            for (int i = 0; i < alProps.Count; i++) {
                // Names that the class does not define are skipped silently.
                AlfaProperty prop = aClass.GetProperty(alProps[i]);
                if (prop == null) {
                    continue;
                }
                bool bIsHierarchy = prop.Name.Equals(sHierarchyProp);
                // Private properties, and public properties without a caption, are skipped unless
                // they are the hierarchy parent. Excluded properties are skipped even when they
                // are the hierarchy parent.
                if (!bIsHierarchy && (prop.IsPrivate || (prop.IsPublic && string.IsNullOrEmpty(prop.Caption)))) {
                    continue;
                }
                if (aExcludedProps.Contains(prop.Name)) {
                    continue;
                }
                string aName = ms.Context.GetPropertyCaption(aClass, prop, true);
                string aHint = ms.Context.GetPropertyHint(aClass, prop, true);
                // The caption goes through aFieldNames.AddAsUniqueString, which also records it,
                // and the text it returns is used as the column caption from here on.
                aName = aFieldNames.AddAsUniqueString(aName);
                // Each exported property is recorded as a Property element with TechName, Caption
                // and SubType. CreateGenericImportScheme reads these same three attributes back.
                XmlElement pel = sign.CreateElement("Property");
                sign.Root.AppendChild(pel);
                pel.SetAttribute("TechName", prop.Name);
                pel.SetAttribute("Caption", aName);
                pel.SetAttribute("SubType", bIsHierarchy ? ADIF_AttrSubType.Hierarchy.ToString() : ADIF_AttrSubType.Attribute.ToString());

                // aProperties now holds the select expression for this property. If it stays
                // empty, because the property references several classes or an unknown class, no
                // column is added to the select.
                aProperties = "";
                // A reference to exactly one known class is exported as the target's readable name
                // through a LEFT JOIN on REFSTR. Person targets use USER_NAME and all other
                // targets use NAME. For example, the second such reference joins as R2, and its
                // column is R2.NAME aliased with the property's technical name.
                if (prop.Type == AlfaValueType.Reference && prop.TypeInfo.Count == 1) {
                    AlfaClass aDestClass = ms.FindClassByName(prop.TypeInfo[0]);
                    if (aDestClass != null) {
                        iRole++;
                        sbFrom.AppendLine(string.Format("LEFT JOIN {0} R{1} ON R{1}.REFSTR = OBJ.{2}", aDestClass.DBTableName, iRole, aClass.DBFieldName(prop)));
                        if (aDestClass.Name == "Person") {
                            aProperties = string.Format("R{0}.USER_NAME \"{1}\"", iRole, prop.Name);
                        } else {
                            aProperties = string.Format("R{0}.NAME \"{1}\"", iRole, prop.Name);
                        }
                        ADIF_Attribute envAttr = new ADIF_Attribute();
                        envAttr.Column = prop.Name;
                        envAttr.Caption = aName;
                        envAttr.Comments = Tr.TranslateMM(aClass.GetPropertyHint(prop));
                        envAttr.GenerateDoc = true;
                        entryAttrs.Add(envAttr);
                        if (!bIsHierarchy) {
                            // Non-hierarchy references get a named range per target class listing
                            // that class's names. The range is created only once per entry and
                            // shared by every attribute that points to the same class.
                            ADIF_Range range = entry.Ranges.FindByName(aDestClass.Name);
                            if (range == null) {
                                range = new ADIF_Range(aDestClass.Name);
                                if (range.Name == "Person") {
                                    range.Sql = string.Format("SELECT R.USER_NAME FROM {0} R WHERE R.USER_NAME IS NOT NULL ORDER BY R.USER_NAME", aDestClass.DBTableName);
                                }
                                else {
                                    range.Sql = string.Format("SELECT R.NAME FROM {0} R WHERE R.NAME IS NOT NULL ORDER BY R.NAME", aDestClass.DBTableName);
                                }
                                entry.Ranges.Add(range);
                            }
                            envAttr.Range = "ADIF_NAMEDRANGE:" + range.Name;
                        }
                        else {
                            // The hierarchy parent gets no range and is only marked with the
                            // Hierarchy subtype.
                            envAttr.SubType = ADIF_AttrSubType.Hierarchy;
                        }
                    }
                } else {
                    // Non-reference properties are read straight from the OBJ table column and
                    // aliased with the technical name.
                    ADIF_Attribute envAttr = new ADIF_Attribute();
                    entryAttrs.Add(envAttr);
                    envAttr.Column = prop.Name;
                    envAttr.Caption = aName;
                    envAttr.Comments = aHint;
                    if (prop.Type == AlfaValueType.String) {
                        // String properties get their maximum size appended to the hint text, so
                        // the generated documentation states the length limit.
                        envAttr.Comments = envAttr.Comments + string.Format(Tr.Translate("The '{0}' is a string of up to {1} characters."), aName, prop.Size);
                    }
                    envAttr.GenerateDoc = true;
                    if (prop.Type == AlfaValueType.Boolean) {
                        // Booleans get a one-value range of "x". CreateGenericImportScheme uses
                        // the same "x" as its true value and an empty string as false, so an
                        // exported file can be imported back.
                        envAttr.Range = "ADIF_RANGE:\r\nx";
                        aName = aName + "[boolean]";
                    }
                    if (prop.Type == AlfaValueType.Date) {
                        aName = aName + "[date]";
                    }
                    aProperties = string.Format("OBJ.{0} \"{1}\"", aClass.DBFieldName(prop), prop.Name);
                    string sFixedValues = htDefaultValues[prop.Name] as string;
                    // A configured default value wins over every other range source: the column is
                    // limited to that single value. The same value also becomes a WHERE filter
                    // further below.
                    if (!string.IsNullOrEmpty(sFixedValues)) {
                        envAttr.Range = "ADIF_RANGE:\r\n" + sFixedValues;
                    } else if (prop.Name.Equals("Stereotype")) {
                        // Stereotype columns offer the class's stereotype names, one per line. A
                        // class with no stereotypes gets no range.
                        if (aClass.Stereotypes.Count > 0) {
                            envAttr.Range = "ADIF_RANGE:";
                            for (int j = 0; j < aClass.Stereotypes.Count; j++) {
                                envAttr.Range = envAttr.Range + "\r\n" + aClass.Stereotypes[j].Name;
                            }

                        }
                    } else if (prop.Name.Equals("ObjectState")) {
                        // ObjectState and Status columns list the state names or the
                        // release-status set that the model returns. An empty list leaves the
                        // column without a range.
                        AlfaStrArray arr = ObjectStateManager.GetStateNames(ms.Context);
                        if (arr.Count > 0) {
                            envAttr.Range = "ADIF_RANGE:\r\n" + arr.ToString("\r\n");
                        }
                    } else if (prop.Name.Equals("Status")) {
                        AlfaReleaseStatusManager mgr = new AlfaReleaseStatusManager(ms);
                        mgr.Init(ms);
                        AlfaStrArray arr = mgr.GetObjectStatusSet(aFullClassName);
                        if (arr.Count > 0) {
                            envAttr.Range = "ADIF_RANGE:\r\n" + arr.ToString("\r\n");
                        }
                    }
                    else if (!string.IsNullOrEmpty(prop.EnumInfo)) {
                        // Enum properties get their hint and one line per item ("value - hint")
                        // appended to the comments, and an ADIF_ENUM range named after the enum.
                        // An enum that cannot be found adds nothing.
                        AlfaEnum aEnum = ms.EnumManager.FindEnum(prop.EnumInfo);
                        if (aEnum != null) {
                            if (envAttr.Comments != "") {
                                envAttr.Comments = envAttr.Comments + "\r\n";
                            }
                            if (!string.IsNullOrEmpty(aEnum.Hint)) {
                                envAttr.Comments = envAttr.Comments + aEnum.Hint;
                            }
                            for (int j = 0; j < aEnum.Items.Count; j++) {
                                if (envAttr.Comments != "") {
                                    envAttr.Comments = envAttr.Comments + "\r\n";
                                }
                                envAttr.Comments = envAttr.Comments + aEnum.Items[j].NativeValue;
                                if (aEnum.Items[j].Hint != "") {
                                    envAttr.Comments = envAttr.Comments + " - " + aEnum.Items[j].Hint;
                                }
                            }
                            envAttr.Range = "ADIF_ENUM:" + prop.EnumInfo;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(aProperties)) {
                    // Columns are comma-separated only after the first one, which iAttr tracks
                    // across all three passes.
                    if (iAttr > 0) sbSelect.Append(", ");
                    sbSelect.Append(aProperties);
                    iAttr++;
                }
            }
            EvaluationManager mgrEvaluation = new EvaluationManager(ms.Context);
            // Indicator columns are added only when the model has an EvaluationType class and the
            // water sign lists Evaluations.
            if (ms.FindClassByName("EvaluationType") != null) {
                aProperties = sign.Root.GetAttribute("Evaluations");
                alProps = new AlfaStrArray();
                if (!string.IsNullOrEmpty(aProperties)) {
                    alProps = new AlfaStrArray(aProperties, ',');
                }
                if (alProps.Count > 0) {
                    AlfaSql sql = null;
                    AlfaDataSet ds = null;

                    AlfaStrArray evTechNames = new AlfaStrArray();
                    for (int j = 0; j < alProps.Count; j++) {
                        // ALL expands to every evaluation type available for the class and ends
                        // the list scan. Names listed before ALL were already taken over, and
                        // names after it are ignored. On Oracle, types whose Name is longer than
                        // 30 characters are left out.
                        if (alProps[j].Equals("ALL")) {
                            AlfaDataSet dsEvs = mgrEvaluation.GetAvaliableEvaluationTypes(aFullClassName);
                            if (AlfaDataSet.IsNullOrEmpty(dsEvs)) {
                                break;
                            }
                            for (int k = 0; k < dsEvs.Count; k++) {
                                string sTechName = dsEvs.GetString(k, "TechnicalName");
                                if (!string.IsNullOrEmpty(sTechName)) {
                                    string neName = dsEvs.GetString(k, "Name");
                                    if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle && neName.Length > 30) {
                                        continue;
                                    } else {
                                        evTechNames.Adjoin(sTechName);
                                    }
                                }
                            }
                            break;
                        }
                        evTechNames.Adjoin(alProps[j]);
                    }
                    if (evTechNames.Count > 0) {
                        AlfaClass aIndTypeClass = ms.FindClassByName("IndicatorType");
                        // Lists each indicator type of the chosen evaluation types, ordered by
                        // evaluation name and then indicator name. The select order follows this
                        // ordering.
                        sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name", "EvaluationType.Name,IndicatorType.Name");
                        sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
                        sql.Where = string.Format("EvaluationType.TechnicalName IN {0}", evTechNames.ToString_NativeSql());
                        ds = ms.GetDataSet(sql);
                        // Old Indicator elements are removed before regeneration, just like the
                        // Property elements earlier.
                        sign.RemoveElementsByTagName("Indicator");
                        for (int i = 0; i < ds.Count; i++) {
                            // Each indicator is handled on its own; a failure is logged at debug
                            // level and that indicator is skipped.
                            try {
                                IndicatorType indType = mgrEvaluation.GetIndicatorType(ds[i].Reference);
                                if (indType == null || !indType.IsEditable) {
                                    continue;
                                }
                                // On Oracle, indicators whose technical name or caption is longer
                                // than 30 characters are skipped. The caption becomes a quoted
                                // column alias, and this keeps aliases within 30 characters.
                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle && indType.TechName.Length > 30) {
                                    continue;
                                }
                                string sCaption = indType.Name;
                                if (ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle && sCaption.Length > 30) {
                                    continue;
                                }
                                if (iAttr > 0) sbSelect.Append(", ");
                                // The alias number is the data-set row index i rather than a
                                // running count, so aliases stay unique even when earlier rows
                                // were skipped.
                                sbSelect.Append(string.Format("IND{0}.SEMANTICVALUE \"{1}\"", i, sCaption));
                                // The subquery picks the lowest REFSTR among the object's
                                // indicators of this type that have no aspect. The join therefore
                                // adds at most one row per object and does not multiply the export
                                // rows.
                                aProperties = string.Format("LEFT JOIN INDICATOR IND{0} ON IND{0}.REFSTR = (SELECT MIN(REFSTR) FROM INDICATOR WHERE ASPECT IS NULL AND OBJECT = OBJ.REFSTR AND INDICATORTYPE = '{1}')", i, ds[i].Reference);
                                sbFrom.AppendLine(aProperties);
                                iAttr++;
                                ADIF_Attribute envAttr = new ADIF_Attribute();
                                // Only indicator types with range values get a range and the
                                // type's comments. Empty range values are left out of the list.
                                if (indType.RangeDataSet.Count > 0) {
                                    envAttr.Comments = indType.Comments + "\r\n";
                                    envAttr.Range = "ADIF_RANGE:";
                                    for (int j = 0; j < indType.RangeDataSet.Count; j++) {
                                        string sValue = indType.RangeDataSet[j][0].ToString();
                                        if (!string.IsNullOrEmpty(sValue)) {
                                            envAttr.Range = envAttr.Range + "\r\n" + sValue;
                                        }
                                    }
                                }
                                envAttr.Column = sCaption;
                                envAttr.GenerateDoc = true;
                                envAttr.SubType = ADIF_AttrSubType.Indicator;
                                entryAttrs.Add(envAttr);

                                XmlElement pel = sign.CreateElement("Indicator");
                                sign.Root.AppendChild(pel);
                                pel.SetAttribute("TechName", indType.TechName);
                                pel.SetAttribute("Caption", indType.Name);
                            } catch (Exception ex) {
                                LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
                            }
                        }
                    }
                }
            }

            // attach roles to Person and OrgaUnit
            AlfaClass roleTypeClass = ms.FindClassByName("RoleType");
            // Role columns need both a Roles attribute on the water sign and a RoleType class in
            // the model.
            aProperties = sign.Root.GetAttribute("Roles");
            if (!string.IsNullOrEmpty(aProperties) && roleTypeClass != null) {
                ClassConfigurationManager mgrConfig = new ClassConfigurationManager(ms.Context);
                AlfaReference aConfigRef = AlfaReference.Empty;
                // Role types come from the class configuration's RoleTypes list. The same call
                // fills aConfigRef with the configuration used below for the per-role availability
                // flags.
                AlfaRefArray arr = mgrConfig.GetConfRefArray(aFullClassName, "RoleTypes", ref aConfigRef);
                if (arr!=null && arr.Count>0) {
                    AlfaSql sql = new AlfaSql("RoleType", "Name,Description,TechnicalName", "Name");
                    sql.Where = string.Format("REFSTR IN {0}", arr.ToString_AQL());
                    AlfaDataSet ds = ms.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds)) {
                        // Unless Roles is ALL, only the listed technical names are kept, and on
                        // Oracle names longer than 30 characters are dropped too. Rows are removed
                        // from the end so the indices still to visit stay valid.
                        if (aProperties != "ALL") {
                            alProps = new AlfaStrArray(aProperties, ',');
                            for (int i = ds.Count - 1; i >= 0; i--) {
                                string aName = ds.GetString(i, "Name");
                                string aTechName = ds.GetString(i, "TechnicalName");
                                if ((ms.Alias.DatabaseDriver == AlfaDbDriverType.Oracle && aTechName.Length > 30) || !alProps.Contains(aTechName)) {
                                    ds.Rows.RemoveAt(i);
                                }
                            }
                        }
                        AlfaClass aOrgaUnitClass = ms.FindClassByName("OrgaUnit");
                        AlfaClass aPersonClass = ms.FindClassByName("Person");
                        for (int i = 0; i < ds.Count; i++) {
                            AlfaReference aRef = ds[i].Reference;
                            string sName = ds.GetString(i, "Name");
                            string sTechName = ds.GetString(i, "TechnicalName");
                            string sDescription = ds.GetString(i, "Description");
                            bool bPersonAvailable = true;
                            bool bOrgaUnitAvailable = true;
                            // Both person and organization columns are allowed by default. A
                            // RoleTypeConfig row for this role type and configuration can switch
                            // either one off.
                            if (!aConfigRef.IsEmpty) {
                                sql = new AlfaSql("RoleTypeConfig", "PersonAvailable,OrgaUnitAvailable", "");
                                sql.Where = string.Format("(AND RoleType = '{0}' ClassConfiguration = '{1}')", aRef, aConfigRef);
                                AlfaDataSet dsConf = ms.GetDataSet(sql);
                                if (!AlfaDataSet.IsNullOrEmpty(dsConf)) {
                                    bPersonAvailable = dsConf.GetBool(0, "PersonAvailable");
                                    bOrgaUnitAvailable = dsConf.GetBool(0, "OrgaUnitAvailable");
                                }
                            }
                            // A role with both flags switched off adds no column.
                            if (!bPersonAvailable && !bOrgaUnitAvailable) {
                                continue;
                            }
                            // When both kinds are allowed, the two columns are told apart by a
                            // translated suffix. For example, a role named "Owner" yields "Owner
                            // (Person)" and "Owner (Organization)". With only one kind allowed,
                            // the plain name is used.
                            if(bPersonAvailable) {
                                if (iAttr > 0) sbSelect.Append(", ");
                                string aName2 = sName;
                                if (bOrgaUnitAvailable) {
                                    aName2 = aName2 + " " + Tr.Translate("(Person)");
                                }
                                // iRole is raised before each role column so that the join aliases
                                // keep counting on from the reference joins of the first pass.
                                iRole++;
                                ADIF_Attribute envAttr = ADIF_SchemeManager.CreateRoleAttribute(entry, sign, iRole, aRef, aName2, sTechName, sDescription, aPersonClass, sbSelect, sbFrom);
                                entryAttrs.Add(envAttr);
                                iAttr++;
                            }
                            if(bOrgaUnitAvailable) {
                                if (iAttr > 0) sbSelect.Append(", ");
                                string aName3 = sName;
                                if (bPersonAvailable) {
                                    aName3 = aName3 + " " + Tr.Translate("(Organization)");
                                }
                                iRole++;
                                ADIF_Attribute envAttr = ADIF_SchemeManager.CreateRoleAttribute(entry, sign, iRole, aRef, aName3, sTechName, sDescription, aOrgaUnitClass, sbSelect, sbFrom);
                                entryAttrs.Add(envAttr);
                                iAttr++;
                            }
                        }
                    }
                }
            }


            // The final statement is assembled in this order: select list, FROM and JOIN block,
            // optional WHERE, optional ORDER BY.
            sbSelect.AppendLine();
            sbSelect.AppendLine(sbFrom.ToString());
            AlfaStrArray alWhereProps = new AlfaStrArray();
            if (!string.IsNullOrEmpty(aStereotypeHint)) {
                // A stereotype hint restricts the export to objects of that stereotype.
                alWhereProps.Add(string.Format("OBJ.STEREOTYPE = N'{0}'", aStereotypeHint));
            }
            // Every default value whose property exists becomes an equality filter, and all
            // filters are joined with AND. Only objects that already carry the fixed values are
            // exported.
            if (htDefaultValues.Count > 0) {
                IDictionaryEnumerator el = htDefaultValues.GetEnumerator();
                while (el.MoveNext()) {
                    AlfaProperty prop = aClass.GetProperty(el.Key as String);
                    if (prop != null) {
                        alWhereProps.Add("OBJ." + aClass.DBFieldName(prop) + " = N'" + (el.Value as String) + "'");
                    }
                }
            }
            if (alWhereProps.Count > 0) {
                sbSelect.AppendLine(" WHERE " + alWhereProps.ToString(" AND "));
            }
            // Sorting prefers LEVELIDNUM, then NAME followed by VERSION when the class has both,
            // then NAME alone. A class with none of these gets no ORDER BY.
            if (aClass.HasProperty("LevelIDNum")) {
                sbSelect.AppendLine("ORDER BY OBJ.LEVELIDNUM");
            } else if (aClass.HasProperty("Name")) {
                if (aClass.HasProperty("Version")) {
                    sbSelect.AppendLine("ORDER BY OBJ.NAME, OBJ.VERSION");
                }
                else {
                    sbSelect.AppendLine("ORDER BY OBJ.NAME");
                }
            }
            cmd.Text = sbSelect.ToString();
            // The entry's attributes are replaced completely by the generated list.
            entry.Attributes.Clear();
            entry.Attributes.Set(entryAttrs);
            entry.GenerateDoc = true;

            // The rebuilt water sign, with its new Property, Indicator and Role elements, is
            // stored back on the scheme. These elements describe the file layout for the import
            // side.
            aScheme.WaterSign = sign.Root.OuterXml;
        }

        /// <summary>
        /// Adds one role column and its join for a given target class. iAttr here receives the
        /// caller's iRole counter, which makes both the ROLE alias R{n} and the target alias (table
        /// name plus n) unique. The subquery takes the lowest-REFSTR role of this type whose
        /// RESPONSIBLE starts with the target class Id and a hyphen, so person and organization
        /// roles are joined separately.
        /// </summary>
        private static ADIF_Attribute CreateRoleAttribute(ADIF_ExportEntry anEntry, ADIF_WaterSign aWaterSign, int iAttr, AlfaReference aRoleTypeRef, string aName, string aTechName, string aDescr, AlfaClass aClass, StringBuilder sbSelect, StringBuilder sbFrom) {
            string sTableName = aClass.DBTableName;
            string sAliasName = sTableName + iAttr.ToString();
            String aProperties;
            if (aClass.Name == "Person") {
                aProperties = string.Format("{0}.USER_NAME \"{1}\"", sAliasName, aName);
            } else {
                aProperties = string.Format("{0}.NAME \"{1}\"", sAliasName, aName);
            }
            sbSelect.Append(aProperties);
            string aJoin = string.Format("LEFT JOIN ROLE R{0} ON R{0}.REFSTR = (SELECT MIN(REFSTR) FROM ROLE WHERE OBJECT = OBJ.REFSTR AND ROLETYPE = '{1}' AND RESPONSIBLE LIKE '{2}-%') LEFT JOIN {3} {4} ON R{0}.RESPONSIBLE = {4}.REFSTR", iAttr, aRoleTypeRef, aClass.Id, sTableName, sAliasName);
            sbFrom.AppendLine(aJoin);
            ADIF_Attribute envAttr = new ADIF_Attribute();
            envAttr.Column = aName;
            envAttr.GenerateDoc = true;
            envAttr.SubType = ADIF_AttrSubType.Role;
            envAttr.Comments = aDescr;

            // The Role element records the technical name, the target class and the caption.
            // CreateGenericImportScheme turns it into an ADIF_Role column.
            XmlElement pel = aWaterSign.CreateElement("Role");
            aWaterSign.Root.AppendChild(pel);
            pel.SetAttribute("TechName", aTechName);
            pel.SetAttribute("ClassName", aClass.Name);
            pel.SetAttribute("Caption", aName);
            // Like reference properties, role columns share a single named range per target class
            // within the entry.
            ADIF_Range range = anEntry.Ranges.FindByName(aClass.Name);
            if (range == null) {
                range = new ADIF_Range(aClass.Name);
                if (aClass.Name == "Person") {
                    range.Sql = String.Format("SELECT R.USER_NAME FROM {0} R WHERE R.USER_NAME IS NOT NULL ORDER BY R.USER_NAME", aClass.DBTableName);
                } else {
                    range.Sql = String.Format("SELECT R.NAME FROM {0} R WHERE R.NAME IS NOT NULL ORDER BY R.NAME", aClass.DBTableName);
                }
                anEntry.Ranges.Add(range);
            }
            envAttr.Range = "ADIF_NAMEDRANGE:" + range.Name;
            return envAttr;
        }

        /// <summary>
        /// Checks and rebuilds the export scheme exactly as UpdateStandardExportScheme does, then
        /// runs the export on the rebuilt in-memory scheme and returns the export's ReturnValue.
        /// The rebuilt scheme is not saved. Because of the `as` cast, an import scheme reference
        /// leads to the "cannot find" exception here instead of a cast error.
        /// </summary>
        public static string GenerateDataTemplate(AlfaModelSource aMS, AlfaReference aSchemeRef, string aFullClassName) {
            ADIF_ExportScheme aScheme = ADIF_SchemeManager.ReadScheme(aMS.Context, aSchemeRef) as ADIF_ExportScheme;
            if (aScheme == null) {
                throw new AlfaException(string.Format(Tr.Translate("Cannot find the export scheme {0}."), aSchemeRef));
            }
            ADIF_ExportEntryArray entries = aScheme.GetAllEntries();
            if (entries.Count == 0) {
                throw new AlfaException(string.Format(Tr.Translate("Export scheme '{0}' has no entries."), aScheme.Name));
            }
            ADIF_WaterSign aWaterSign = new ADIF_WaterSign(aScheme.WaterSign);
            string aClassName = aWaterSign.GetAttribute("ClassName");
            string aType = aWaterSign.GetAttribute("Type");
            if (string.IsNullOrEmpty(aType)) {
                throw new AlfaException(string.Format(Tr.Translate("The export type is not defined for the export scheme '{0}'."), aScheme.Name));
            }
            if (aType.Equals("Generic") && string.IsNullOrEmpty(aClassName)) {
                throw new AlfaException(string.Format(Tr.Translate("A class name must be defined for the export scheme '{0}' of the Type=Generic."), aScheme.Name));
            }
            if (aType.Equals("Generic")) {
                ADIF_SchemeManager.UpdateGenericExportScheme(aMS, aScheme, aFullClassName);
            } else {
                ADIF_SchemeManager.UpdateSpecificExportScheme(aMS, aScheme);
            }
            ADIF_Arguments args = new ADIF_Arguments();
            args.Guid = AlfaGuid.New();
            args.Scheme = aScheme.Name;
            args.Verbose = false;
            args.DeleteSchemeAfterUse = false;
            args.DeleteImportZip = false;
            args.IDocFile = "";
            args.GetXml();
            ADIF_Export export = new ADIF_Export();
            export.SetContext(aMS.Context);
            aScheme.Init(aMS);
            export.SetScheme(aScheme);
            RemoteProcedureCall rpc = new RemoteProcedureCall();
            // The call is marked as not remote, and DoExport is invoked directly here with the XML
            // arguments.
            rpc.IsRemote = false;
            rpc.Arg = args.GetXml();
            export.DoExport(rpc);
            // The export counts as failed when the exit code is 1 or nothing was returned. The
            // captured exception is rethrown when one exists; otherwise the error text is raised.
            if (rpc.ExitCode == 1 ||
                string.IsNullOrEmpty(rpc.ReturnValue)) {
                if (rpc.Exception != null) {
                    throw new AlfaRethrownException(rpc.Exception);
                } else {
                    throw new AlfaCoreException(rpc.Error);
                }
            }
            return rpc.ReturnValue;
        }

        /// <summary>
        /// Builds, in memory only, an import scheme with one entry that reads aSrcFileName into a
        /// temporary table and creates or updates instances of the water sign's class. It reads the
        /// Key, Mandatory, DefaultValue, Property, Indicator and Role data that
        /// UpdateGenericExportScheme writes. The entry's commands are added in this order: key
        /// binding, stereotype, default values, reference resolution, then removal of incomplete
        /// rows.
        /// </summary>
        public static ADIF_ImportScheme CreateGenericImportScheme(AlfaModelSource aMS, string aSrcFileName, ADIF_WaterSign aWaterSign) {
            String aClassName = aWaterSign.GetAttribute("ClassName");
            if (String.IsNullOrEmpty(aClassName)) {
                throw new AlfaException(Tr.Translate("The generic import scheme cannot be created."));
            }

            String aStereotypeHint = "";
            String aPureClassName = AlfaClass.ParseClassName(aClassName, ref aStereotypeHint);
            AlfaClass aClass = aMS.FindClassByName(aPureClassName);
            if (aClass == null) {
                throw new AlfaException(String.Format(Tr.Translate("Cannot find class '{0}'."), aPureClassName));
            }
            ADIF_ImportScheme scheme = new ADIF_ImportScheme();
            scheme.Name = "Generic Import Scheme";
            scheme.Category = "Generic";
            String boolValue = aWaterSign.GetAttribute("BlockProcessing");
            if (!string.IsNullOrWhiteSpace(boolValue)) {
                // XmlConvert.ToBoolean accepts true, false, 1 and 0, and throws a FormatException
                // for any other text.
                scheme.BlockProcessing = System.Xml.XmlConvert.ToBoolean(boolValue);
            }
            ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme);
            scheme.Items.Add(entry);
            entry.ClassName = aPureClassName;
            entry.ImportTable = aSrcFileName;
            entry.Name = aPureClassName;
            entry.CreateInstances = true;
            entry.UpdateInstances = true;
            entry.TempDBTable = ADIF_Util.GetTempTableName(aMS);
            entry.UseUpdateProperties = false;
            entry.ReadParameters = true;
            entry.TableOwner = true;
            // These values match the "x" boolean range produced on the export side.
            entry.BooleanFalseValue = "";
            entry.BooleanTrueValue = "x";
            // this is required to put mandatory fields out of sequence and to provide nicer tipps
            String aKeyProperties = aWaterSign.GetAttribute("Key");
            // A Key attribute is required because the key properties drive the binding query
            // below. The key and Mandatory properties together decide which attributes are flagged
            // mandatory.
            if (String.IsNullOrEmpty(aKeyProperties)) {
                throw new AlfaException(Tr.Translate("The class key attributes are not defined."));
            }
            AlfaStrArray aKeyProps = new AlfaStrArray(aKeyProperties, ',');
            AlfaStrArray aProps = new AlfaStrArray();
            aProps.Add(aKeyProps);
            // list of mandatory properties
            String aMandatory = aWaterSign.GetAttribute("Mandatory");
            if (!String.IsNullOrEmpty(aMandatory)) {
                AlfaStrArray arrMandatory = new AlfaStrArray(aMandatory, ',');
                aProps.Adjoin(arrMandatory);
            }

            ADIF_Index index = new ADIF_Index();
            entry.Indexes.Add(index);
            String aWhere = "";
            // For each key property the class defines, this adds an equality between the temp
            // table and the class table, plus an index column. For example, key "Name,Version"
            // mapped to fields NAME and VERSION gives "TMP.NAME = TBL.NAME AND TMP.VERSION =
            // TBL.VERSION" and index columns "NAME,VERSION". Key names the class lacks are
            // skipped.
            for (int j = 0; j < aKeyProps.Count; j++) {
                AlfaProperty prop = aClass.GetProperty(aKeyProps[j]);
                if (prop == null) {
                    continue;
                }
                if (aWhere != "") aWhere += " AND ";
                String aDBFieldName = aClass.DBFieldName(prop);
                aWhere += String.Format("{0}.{2} = {1}.{2}", entry.TempDBTable, aClass.DBTableName, aDBFieldName);
                if (index.Columns != "") index.Columns += ",";
                index.Columns += aDBFieldName;
            }
            if (aWhere != "") {
                ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                cmd.Name = "BindQuery";
                cmd.Type = "DataBind";
                // The BindQuery copies the REFSTR of existing objects with the same key values
                // into the temp rows. Oracle gets a correlated subquery, and the other drivers use
                // UPDATE ... FROM. When no key property exists, no binding command is added.
                if (aMS.DB.DriverType == AlfaDbDriverType.Oracle) {
                    cmd.Text = String.Format("UPDATE {0} SET {0}.REFSTR = (SELECT {1}.REFSTR FROM {1} WHERE {2})", entry.TempDBTable, aClass.DBTableName, aWhere);
                } else {
                    cmd.Text = String.Format("UPDATE {0} SET {0}.REFSTR = {1}.REFSTR FROM {1} WHERE {2}", entry.TempDBTable, aClass.DBTableName, aWhere);
                }
                entry.AddCommand(cmd);
            }

            // A stereotype in the class name forces that stereotype onto every imported row
            // through an OnStart update. The attribute has an empty Column and is not read from
            // the file, and it is added only when the water sign has no Stereotype Property
            // element of its own.
            if (!string.IsNullOrEmpty(aStereotypeHint)) {
                AlfaStereotype aStereotype = aClass.Stereotypes.Find(aStereotypeHint);
                AlfaProperty aProp = aClass.GetProperty("Stereotype");
                if (aStereotype != null && aProp != null) {
                    ADIF_Attribute envAttr = new ADIF_Attribute();
                    envAttr.Column = "";
                    envAttr.SetFromProperty(aProp);
                    envAttr.DBColumn = aClass.DBFieldName(aProp);
                    bool createAttr = true;
                    XmlNodeList nl = aWaterSign.GetElementsByTagName("Property");
                    for (int i = 0; i < nl.Count; i++) {
                        if (((XmlElement)nl[i]).GetAttribute("TechName") == "Stereotype") {
                            createAttr = false;
                            break;
                        }
                    }
                    if (createAttr) {
                        entry.Attributes.Add(envAttr);
                    }
                    ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                    cmd.Name = "Set Stereotype";
                    cmd.Type = "OnStart";
                    cmd.Text = String.Format("UPDATE {0} SET {1} = N'{2}'", entry.TempDBTable, envAttr.DBColumn, aStereotypeHint);
                    entry.AddCommand(cmd);
                }
            }
            XmlNodeList DefaultValues = aWaterSign.GetElementsByTagName("DefaultValue");
            if (DefaultValues != null && DefaultValues.Count > 0) {
                for (int i = 0; i < DefaultValues.Count; i++) {
                    XmlElement anElement = DefaultValues[i] as XmlElement;
                    string aPropName = anElement.GetAttribute("Property");
                    string aValue = anElement.GetAttribute("Value");
                    // Entries with an empty property or value, or with a property the class lacks,
                    // are skipped.
                    if (string.IsNullOrEmpty(aPropName) || string.IsNullOrEmpty(aValue)) {
                        continue;
                    }
                    AlfaProperty aProp = aClass.GetProperty(aPropName);
                    if (aProp == null) {
                        continue;
                    }
                    // Each default value becomes a file-less attribute (empty Column) plus an
                    // OnStart update that writes the constant into every temp row.
                    ADIF_Attribute envAttr = new ADIF_Attribute();
                    envAttr.Column = "";
                    envAttr.DBColumn = aClass.DBFieldName(aProp);
                    envAttr.SetFromProperty(aProp);
                    envAttr.RescanBackRelations = false;
                    entry.Attributes.Add(envAttr);
                    ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                    cmd.Name = String.Format("Update property {0}", aPropName);
                    cmd.Type = "OnStart";
                    cmd.Text = String.Format("UPDATE {0} SET {1} = N'{2}'", entry.TempDBTable, envAttr.DBColumn, aValue);
                    entry.AddCommand(cmd);
                }
            }
            // attach properties required for a uniqueness
            XmlNodeList nl2 = aWaterSign.GetElementsByTagName("Property");
            for (int i = 0; i < nl2.Count; i++) {
                XmlElement anElement = (XmlElement)nl2[i];
                String aPropName = anElement.GetAttribute("TechName");
                String aTip = anElement.GetAttribute("Caption");
                String aSubType = anElement.GetAttribute("SubType");
                if (string.IsNullOrEmpty(aPropName)) {
                    continue;
                }
                // A Property element without a Caption uses its technical name as the file column
                // name.
                if (string.IsNullOrEmpty(aTip)) {
                    aTip = aPropName;
                }
                ADIF_AttrSubType subType = ADIF_AttrSubType.Attribute;
                Enum.TryParse(aSubType, out subType);
                AlfaProperty prop = aClass.GetProperty(aPropName);
                if (prop == null) {
                    continue;
                }
                ADIF_Attribute envAttr = new ADIF_Attribute();
                envAttr.Column = aTip;
                envAttr.DBColumn = aClass.DBFieldName(prop);
                envAttr.SetFromProperty(prop);
                // Only hierarchy attributes rescan back relations. Attributes whose property is in
                // the key or mandatory list are flagged mandatory.
                envAttr.RescanBackRelations = (subType==ADIF_AttrSubType.Hierarchy);
                if (aProps.Contains(prop.Name)) {
                    envAttr.Mandatory = true;
                }
                envAttr.SubType = subType;
                entry.Attributes.Add(envAttr);
                if (prop.Type == AlfaValueType.Reference && prop.TypeInfo.Count == 1) {
                    AlfaClass aDestClass = aMS.FindClassByName(prop.TypeInfo[0]);
                    if (aDestClass != null) {
                        // change attribute to a real reference
                        envAttr.Column = "";
                        String sCmdName = "Get Reference to " + aTip;
                        ADIF_Attribute envAttr2 = new ADIF_Attribute();
                        envAttr2.Column = aTip;
                        envAttr2.DBColumn = aClass.DBFieldName(prop) + "_TMP";
                        envAttr2.DataType = ADIF_DataType.String;
                        envAttr2.Size = MAX_ADIF_ARG_LENGTH_SQLSERVER;
                        envAttr2.RescanBackRelations = false;
                        // The mandatory flag moves to the _TMP column, so the later delete step
                        // checks the name text read from the file rather than the still-empty
                        // reference.
                        if (envAttr.Mandatory) {
                            envAttr2.Mandatory = true;
                            envAttr.Mandatory = false;
                        }
                        entry.Attributes.Add(envAttr2);
                        if (envAttr.SubType != ADIF_AttrSubType.Hierarchy) {
                            ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                            cmd.Name = sCmdName;
                            cmd.Type = "OnStart";
                            // Plain references are resolved at start by matching the _TMP text
                            // against the target's USER_NAME for Person or NAME for other classes,
                            // and writing the matching REFSTR into the real field. Oracle again
                            // gets the correlated-subquery form.
                            string sPropName = aDestClass.Name == "Person" ? "USER_NAME" : "NAME";
                            if (aMS.DB.DriverType == AlfaDbDriverType.Oracle) {
                                cmd.Text = String.Format("UPDATE {0} SET {1} = (SELECT {2}.REFSTR FROM {2} WHERE {2}.{4} = {0}.{3})",
                                    entry.TempDBTable, envAttr.DBColumn, aDestClass.DBTableName, envAttr2.DBColumn, sPropName);
                            } else {
                                cmd.Text = String.Format("UPDATE {0} SET {1} = {2}.REFSTR FROM {2} WHERE {2}.{4} = {0}.{3}",
                                    entry.TempDBTable, envAttr.DBColumn, aDestClass.DBTableName, envAttr2.DBColumn, sPropName);
                            }
                            entry.AddCommand(cmd);
                        } else {
                            // for hierarchies configured to SemanticName allow terms and semantic names interchangeabply
                            string sMappingPropName = aMS.Solution.GetClassMappingProperty(aDestClass.Name);
                            if (string.IsNullOrWhiteSpace(sMappingPropName)) {
                                sMappingPropName = "Name";
                            }
                            sMappingPropName = aDestClass.DBFieldName(sMappingPropName);
                            if (!string.IsNullOrWhiteSpace(sMappingPropName)) {
                                ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                                cmd.Name = sCmdName;
                                cmd.Type = "Hierarchy";
                                if (aMS.DB.DriverType == AlfaDbDriverType.Oracle) {
                                    cmd.Text = String.Format("UPDATE {0} SET {1} = (SELECT {2}.REFSTR FROM {2} WHERE {2}.{4} = {0}.{3})",
                                        entry.TempDBTable, envAttr.DBColumn, aDestClass.DBTableName, envAttr2.DBColumn, sMappingPropName);
                                } else {
                                    cmd.Text = String.Format("UPDATE {0} SET {1} = {2}.REFSTR FROM {2} WHERE {2}.{4} = {0}.{3}",
                                        entry.TempDBTable, envAttr.DBColumn, aDestClass.DBTableName, envAttr2.DBColumn, sMappingPropName);
                                }
                                entry.AddCommand(cmd);

                                // The second hierarchy command copies the _TMP text into the class
                                // table's own field for every object whose REFSTR matches a temp
                                // row.
                                cmd = new ADIF_SqlCommand();
                                cmd.Name = sCmdName;
                                cmd.Type = "Hierarchy";
                                if (aMS.DB.DriverType == AlfaDbDriverType.Oracle) {
                                    cmd.Text = String.Format("UPDATE {0} SET {1} = (SELECT {2}.{3} FROM {2} WHERE {0}.REFSTR = {2}.REFSTR)",
                                        aClass.DBTableName, aClass.DBFieldName(prop.Name), entry.TempDBTable, envAttr2.DBColumn);
                                } else {
                                    cmd.Text = String.Format("UPDATE {0} SET {1} = {2}.{3} FROM {2} WHERE {0}.REFSTR = {2}.REFSTR",
                                        aClass.DBTableName, aClass.DBFieldName(prop.Name), entry.TempDBTable, envAttr2.DBColumn);
                                }
                                entry.AddCommand(cmd);
                            }
                        }
                    }
                }
            }
            aWhere = "";
            // delete records which miss obligated fields
            for (int i = 0; i < entry.Attributes.Count; i++) {
                ADIF_Attribute attr = entry.Attributes[i];
                if (attr.Mandatory) {
                    if (aWhere != "") aWhere += " OR ";
                    aWhere += attr.DBColumn + " IS NULL";
                }
            }
            if (aWhere != "") {
                ADIF_SqlCommand cmd = new ADIF_SqlCommand();
                cmd.Name = "Remove records with undefined key & mandatory values";
                cmd.Type = "OnStart";
                cmd.Text = string.Format("DELETE FROM {0} WHERE {1}", entry.TempDBTable, aWhere);
                entry.AddCommand(cmd);
            }
            AlfaClass aEvalTypeClass = aMS.FindClassByName("EvaluationType");
            AlfaClass aIndTypeClass = aMS.FindClassByName("IndicatorType");
            if (aEvalTypeClass != null && aIndTypeClass != null) {
                XmlNodeList nl = aWaterSign.GetElementsByTagName("Indicator");
                if (nl.Count > 0) {
                    // Maps each indicator type's technical name to its reference. Indicator
                    // elements whose name is not in this map are skipped.
                    aKeyProperties = "SELECT REFSTR,TECHNICALNAME,EVALUATIONTYPE FROM INDICATORTYPE WHERE TECHNICALNAME IS NOT NULL";
                    AlfaDataSet dsIndTypes = aMS.GetDataSetSql(aKeyProperties);
                    Hashtable htIndTypes = new Hashtable();
                    for (int i = 0; i < dsIndTypes.Count; i++) {
                        htIndTypes[dsIndTypes.GetString(i, "TECHNICALNAME")] = dsIndTypes.GetReference(i, "REFSTR");
                    }

                    for (int i = 0; i < nl.Count; i++) {
                        XmlElement anElement = (XmlElement)nl[i];
                        String aPropName = anElement.GetAttribute("TechName");
                        String aCaption = anElement.GetAttribute("Caption");
                        if (string.IsNullOrEmpty(aPropName) ||
                            string.IsNullOrEmpty(aCaption) ||
                            !htIndTypes.ContainsKey(aPropName)) {
                            continue;
                        }
                        ADIF_Attribute envAttr = new ADIF_Attribute();
                        envAttr.Column = aCaption;
                        // The column name uses the element index i, so skipped elements leave gaps
                        // (INDICATOR0, INDICATOR2, ...) but names stay unique. Each column is a
                        // string of up to 128 characters handled by an ADIF_Indicator step.
                        envAttr.DBColumn = "INDICATOR" + i.ToString();
                        envAttr.DataType = ADIF_DataType.String;
                        envAttr.Size = 128;
                        envAttr.RescanBackRelations = false;
                        entry.Attributes.Add(envAttr);
                        ADIF_Indicator aIndStep = new ADIF_Indicator();
                        aIndStep.DBColumn = envAttr.DBColumn;
                        aIndStep.Name = aPropName;
                        entry.Indicators.Add(aIndStep);
                    }
                }
            }

            if (aMS.FindClassByName("RoleType") != null) {
                XmlNodeList nl = aWaterSign.GetElementsByTagName("Role");
                if (nl.Count > 0) {
                    // Role elements are treated like indicators. Only technical names present in
                    // ROLETYPE are used, and each one becomes a 128-character ROLE{i} column. An
                    // ADIF_Role then carries the element's target class name.
                    aKeyProperties = "SELECT REFSTR,TECHNICALNAME FROM ROLETYPE WHERE TECHNICALNAME IS NOT NULL";
                    AlfaDataSet dsRoleTypes = aMS.GetDataSetSql(aKeyProperties);
                    Hashtable htRoleTypes = new Hashtable();
                    for (int i = 0; i < dsRoleTypes.Count; i++) {
                        htRoleTypes[dsRoleTypes.GetString(i, "TECHNICALNAME")] = dsRoleTypes.GetReference(i, "REFSTR");
                    }

                    for (int i = 0; i < nl.Count; i++) {
                        XmlElement anElement = (XmlElement)nl[i];
                        String aPropName = anElement.GetAttribute("TechName");
                        String aCaption = anElement.GetAttribute("Caption");
                        if (string.IsNullOrEmpty(aPropName) ||
                            string.IsNullOrEmpty(aCaption) ||
                            !htRoleTypes.ContainsKey(aPropName)) {
                            continue;
                        }
                        ADIF_Attribute envAttr = new ADIF_Attribute();
                        envAttr.Column = aCaption;
                        envAttr.DBColumn = "ROLE" + i.ToString();
                        envAttr.DataType = ADIF_DataType.String;
                        envAttr.Size = 128;
                        envAttr.RescanBackRelations = false;
                        entry.Attributes.Add(envAttr);
                        ADIF_Role aRole = new ADIF_Role();
                        aRole.DBColumn = envAttr.DBColumn;
                        aRole.Name = aPropName;
                        aRole.ClassName = anElement.GetAttribute("ClassName");
                        entry.Roles.Add(aRole);
                    }
                }
            }

            // When an event-template class exists and automated translations are enabled, the
            // entry also triggers the GetAutomatedTranslations_For_Class event.
            if (aMS.FindClassByName("ALFA_EVENT_TEMPLATE") != null && AlfaTranslationServicesManager.AutomatedTranslationsEnabled) {
                ADIF_EventEntry anEvent = new ADIF_EventEntry(entry);
                anEvent.Name = "GetAutomatedTranslations_For_Class";
                anEvent.Accessibility = AlfaAccessibility.ACCESS_GLOBAL;
                anEvent.EvTemplate = "GetAutomatedTranslations_For_Class";
                anEvent.IsActive = true;
                entry.Events.Add(anEvent);
            }

            return scheme;
        }

        /// <summary>
        /// Returns a freshly read copy only when the stored row with the same reference has a
        /// different MMVERSION than the given scheme. A null result means the stored version
        /// matches or no row was found.
        /// </summary>
        public static ADIF_Scheme CheckRereadObject(IAlfaContext aCntx, ADIF_Scheme aScheme) {
            ADIF_Scheme newScheme = null;
            AlfaSql sql = new AlfaSql(ADIF_SCHEME_CLASS, GetProps(aCntx.ModelSource));
            sql.Where = string.Format("(AND RefStr = {0} {1} <> '{2}')", aScheme.Reference.ToSqlString(), "MMVERSION", aScheme.MMVersion);
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (ds.Count > 0) {
                string sType = ds.GetString(0, "TYPE").ToUpperInvariant();
                if (sType.Equals("IMPORT")) {
                    newScheme = new ADIF_ImportScheme();
                }
                if (sType.Equals("EXPORT")) {
                    newScheme = new ADIF_ExportScheme();
                }
                newScheme.GetFromDataSet(ds, 0);
            }
            return newScheme;
        }
        #endregion

        /// <summary>
        /// Runs the export configured on an ADIF button and places the resulting archive under the
        /// temp root. The file path is set on the button and added to tmpFiles for the caller to
        /// clean up. The button's settings overwrite most of the arguments, and the scheme must
        /// exist as an export scheme.
        /// </summary>
        public void RunExport(ADIF_Button adifBtn, ADIF_Arguments args, AlfaStrArray tmpFiles) {
            string sBasePath = AlfaRunTimeEnv.TmpPhysicalPath;
            string sTempDir = AlfaRunTimeEnv.GetTmpSubDir();
            string sTmpPath = sBasePath + sTempDir;
            String sZipFileName = args.IDocFile;

            args.Guid = AlfaGuid.New();
            args.Scheme = adifBtn.Scheme;
            args.Verbose = adifBtn.Verbose;
            args.WithoutCommit = adifBtn.WithoutCommit;
            args.WaitTime = 0;
            args.Synchron = adifBtn.Synchron;
            args.ReadTables = adifBtn.ReadTables;
            args.WriteTables = adifBtn.WriteTables;
            args.IndexTables = adifBtn.IndexTables;
            ADIF_ExportScheme schExp = this.ReadScheme(args.Scheme) as ADIF_ExportScheme;
            if (schExp == null) {
                throw new AlfaSolutionException(String.Format(Tr.Translate("The ADIF scheme {0} has not been found."), args.Scheme));
            }
            if (schExp.ExportZipRequired()) {
                // For example, a scheme named "A:B" gets the archive name "A_B_", followed by 14
                // digits of local date and time, followed by ".zip". The colon is replaced so the
                // name is usable as a file name.
                args.IDocFile = adifBtn.Scheme.Replace(":", "_") + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
            }
            // single runtime
            args.DeleteSchemeAfterUse = false;
            args.DebugHeartBeat = -1;
            ADIF_Export export = new ADIF_Export();
            export.Arguments = args;
            export.SetContext(ms.Context);
            // The caller's memory transaction is put aside, and instance removal from memory is
            // switched off while the export runs. The finally block puts back both settings and
            // releases the temp subdirectory.
            AlfaMemTransaction tmpMemTransaction = ms.MemTransaction;
            ms.AllowMemTransactionToRemoveInstancesFromMemory = false;
            try {
                ms.MemTransaction = null;
                bool bSuccess = false;
                AlfaReference orginateUserRef = ms.User.Reference;
                // In event mode a result file exists only when the button is synchronous and the
                // event has already FINISHED. The archive name then comes from the document named
                // by the result's download path, falling back to IDocFile. An asynchronous event
                // leaves bSuccess false, so no file is handed back.
                if (ms.Alias.ExecuteJobAsEvent) {
                    var template = ADIF_SchemeManager.CreateAdifExportEventTemplate(schExp, args);
                    template.ExecuteImmediately = adifBtn.Synchron;
                    if (!string.IsNullOrEmpty(adifBtn.RuntimeTemplateName)) {
                        template.Name = adifBtn.RuntimeTemplateName;
                    }

                    var evnt = ms.EventManager.RegisterEvent(template, null, null, null, args.GetUserArgs());
                    var result = ms.EventManager.GetResultInfo(evnt);
                    if (adifBtn.Synchron && evnt != null && evnt.State == EventStates.FINISHED) {
                        var doc = ms.DocManager.FindDocumentByReference(new AlfaReference(result.DownloadPath));
                        sZipFileName = doc != null ? doc.Name : args.IDocFile;
                        bSuccess = true;
                    }
                } else {
                    // Without events, the export runs directly here. An exception or error text
                    // from the call is raised, and the archive name is taken from IDocFile.
                    RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Export", "DoExport", args.GetXml(), args.Synchron, "User Interface", orginateUserRef);
                    rpc.GenerateUid();
                    export.DoExport(rpc);
                    if (rpc.Exception != null) {
                        throw new AlfaRethrownException(rpc.Exception);
                    } else if (!String.IsNullOrEmpty(rpc.Error)) {
                        throw new AlfaCoreException(rpc.Error);
                    }
                    sZipFileName = args.IDocFile;
                    bSuccess = true;
                }
                if (bSuccess) {
                    if (!string.IsNullOrEmpty(sZipFileName)) {
                        // The archive is downloaded into the per-call temp subdirectory and then
                        // copied to the temp root. IsInsideFolder checks both paths first, so a
                        // file name that would resolve outside either folder, such as one with
                        // "..", is rejected with an exception.
                        string sFullFilePath = Path.Combine(sTmpPath, sZipFileName);
                        string file = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, args.IDocFile);
                        if (!IsInsideFolder(sTmpPath, sFullFilePath) || !IsInsideFolder(AlfaRunTimeEnv.TmpPhysicalPath, file)) {
                            throw new AlfaSystemException(string.Format(Tr.Translate("The file name {0} is not valid."), args.IDocFile));
                        }
                        String sFileName = export.ExportIDocFileName();
                        // After the download the subdirectory copy is deleted, so only the copy in
                        // the temp root remains.
                        export.DownloadExportZIP(sFullFilePath, false, true, sFileName); // Download the ADIF archive
                        System.IO.File.Copy(sFullFilePath, file, true);
                        System.IO.File.Delete(sFullFilePath);
                        adifBtn.File = file;
                        tmpFiles.Add(file);
                    } else {
                        // An export without an archive only passes IDocFile on to the button.
                        adifBtn.File = args.IDocFile;
                    }
                }
            } finally {
                ms.MemTransaction = tmpMemTransaction;
                ms.AllowMemTransactionToRemoveInstancesFromMemory = true;
                AlfaRunTimeEnv.ReleaseTmpSubDir(sTempDir);
            }
        }

        /// <summary>Runs an import based on the settings which do not require a MOEX file.</summary>
        public String RunImportWithoutFile(ADIF_Button adifBtn, ADIF_Arguments args) {
            // single runtime
            String aResult;
            // Same save-and-restore of the memory transaction as in RunExport, but without a temp
            // subdirectory.
            AlfaMemTransaction tmpMemTransaction = ms.MemTransaction;
            ms.AllowMemTransactionToRemoveInstancesFromMemory = false;
            try {
                ms.MemTransaction = null;
                args.Guid = AlfaGuid.New();
                args.Scheme = adifBtn.Scheme;
                args.Verbose = adifBtn.Verbose;
                args.WithoutCommit = adifBtn.WithoutCommit;
                args.Synchron = adifBtn.Synchron;
                args.ReadTables = adifBtn.ReadTables;
                args.WriteTables = adifBtn.WriteTables;
                args.IndexTables = adifBtn.IndexTables;

                ADIF_ImportScheme schImp = this.ReadScheme(args.Scheme) as ADIF_ImportScheme;
                if (schImp == null) {
                    throw new AlfaSolutionException(String.Format(Tr.Translate("ADIF import scheme {0} not found."), args.Scheme));
                }
                if (schImp.UIExecution == ADIF_UIExecution.NotAllowed) {
                    throw new AlfaSolutionException(String.Format(Tr.Translate("The ADIF import scheme cannot be started from the user interface."), args.Scheme));
                }
                String aCaption = Tr.TranslateMM(!String.IsNullOrEmpty(schImp.Caption) ? schImp.Caption : schImp.Name);

                if (!adifBtn.Synchron) {
                    var anEvent = ADIF_SchemeManager.CreateAdifImportEventTemplate(schImp, args);
                    if (!string.IsNullOrEmpty(adifBtn.RuntimeTemplateName)) {
                        anEvent.Name = adifBtn.RuntimeTemplateName;
                    }
                    ms.EventManager.RegisterEvent(anEvent, null, null, null, args.GetUserArgs());
                    aResult = String.Format(Tr.Translate(AlfaInfo.SchemeStarted), aCaption);
                } else {

                    string xml = args.GetXml();
                    AlfaReference orginateUserRef = ms.User.Reference;
                    RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", xml, args.Synchron, "User Interface", orginateUserRef);
                    rpc.GenerateUid();
                    ADIF_Import import = new ADIF_Import();
                    import.Arguments = args;
                    import.SetContext(ms.Context);
                    import.DoImport(rpc);
                    if (rpc.Exception != null) {
                        throw new AlfaRethrownException(rpc.Exception);
                    } else if (!String.IsNullOrEmpty(rpc.Error)) {
                        throw new AlfaCoreException(rpc.Error);
                    }
                    if (!args.Synchron) {
                        aResult = String.Format(Tr.Translate(AlfaInfo.SchemeStarted), aCaption);
                    } else {
                        aResult = String.Format(Tr.Translate(AlfaInfo.SchemeFinished), aCaption);
                    }
                }
            } finally {
                ms.MemTransaction = tmpMemTransaction;
                ms.AllowMemTransactionToRemoveInstancesFromMemory = true;
            }
            return aResult;
        }

        /// <summary>
        /// Uploads the button's file and then starts the import either as an event or directly. The
        /// scheme is looked up by the incoming args.Scheme, before args.Scheme is overwritten with
        /// the button's scheme below. DeleteImportZip is set, so the uploaded archive is removed
        /// after the import.
        /// </summary>
        public String RunImport(ADIF_Button adifBtn, ADIF_Arguments args) {
            // single runtime
            AlfaMemTransaction tmpMemTransaction = ms.MemTransaction;
            ms.AllowMemTransactionToRemoveInstancesFromMemory = false;
            try {
                ms.MemTransaction = null;
                ADIF_Scheme schImp = this.ReadScheme(args.Scheme);
                if (schImp == null) {
                    throw new AlfaSolutionException(String.Format(Tr.Translate("ADIF import scheme {0} not found."), args.Scheme));
                }
                FileInfo fileInfo = new FileInfo(adifBtn.File);
                args.Guid = AlfaGuid.New();
                args.Scheme = adifBtn.Scheme;
                args.WithoutCommit = adifBtn.WithoutCommit;
                args.Synchron = adifBtn.Synchron;
                args.WaitTime = 0;
                args.Verbose = adifBtn.Verbose;
                args.DebugHeartBeat = -1;
                args.IDocFile = fileInfo.Name;
                args.DeleteImportZip = true;
                args.ReadTables = adifBtn.ReadTables;
                args.WriteTables = adifBtn.WriteTables;
                args.IndexTables = adifBtn.IndexTables;

                ADIF_Import import = new ADIF_Import();
                import.Arguments = args;
                import.SetContext(ms.Context);
                // In web-service mode the name is cut after the first underscore, but only if at
                // least two characters follow it. For example, "ab12_data.zip" becomes "data.zip",
                // while "x_a" stays unchanged. The local file is then deleted, and a failed delete
                // is only logged.
                if (AlfaRunTimeEnv.AlfaMode == AlfaMode.WebService) {
                    String aFileName = fileInfo.Name;
                    int pos = aFileName.IndexOf('_');
                    if (pos != -1) {
                        if (pos < aFileName.Length - 2) {
                            aFileName = aFileName.Substring(pos + 1);
                        }
                    }
                    args.IDocFile = aFileName;
                    import.UploadZipFile(adifBtn.File, aFileName);
                    try {
                        fileInfo.Delete();
                    } catch (Exception ex) {
                        LogHelper.WriteDebug(LogSubjects.ADIF, ex.Message, ex);
                    }
                } else {
                    // Outside web-service mode the upload returns a document node, and the node's
                    // name replaces the file name passed to the import.
                    DocNodeInfo aDocNode = import.UploadZipFile(adifBtn.File);
                    if (aDocNode != null && !String.IsNullOrEmpty(aDocNode.Name)) {
                        args.IDocFile = aDocNode.Name;
                    }
                }

                String aCaption = Tr.TranslateMM(!String.IsNullOrEmpty(schImp.Caption) ? schImp.Caption : schImp.Name);
                String aResult;
                // Asynchronous runs register an import event and report that the scheme has
                // started. The event name can be replaced by the button's runtime template name.
                if (!args.Synchron) {
                    var template = ADIF_SchemeManager.CreateAdifImportEventTemplate(schImp, args);
                    if (!string.IsNullOrEmpty(adifBtn.RuntimeTemplateName)) {
                        template.Name = adifBtn.RuntimeTemplateName;
                    }
                    var evnt = ms.EventManager.RegisterEvent(template, null, null, null, args.GetUserArgs());
                    aResult = String.Format(Tr.Translate(AlfaInfo.SchemeStarted), aCaption);
                } else {
                    string xml = args.GetXml();
                    AlfaReference orginateUserRef = ms.User.Reference;
                    RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", xml, args.Synchron, "User Interface", orginateUserRef);
                    rpc.GenerateUid();
                    import.DoImport(rpc);
                    if (rpc.Exception != null) {
                        throw new AlfaRethrownException(rpc.Exception);
                    } else if (!String.IsNullOrEmpty(rpc.Error)) {
                        throw new AlfaCoreException(rpc.Error);
                    }
                    if(!args.Synchron) {
                        aResult = String.Format(Tr.Translate(AlfaInfo.SchemeStarted), aCaption);
                    } else {
                        aResult = String.Format(Tr.Translate(AlfaInfo.SchemeFinished), aCaption);
                    }
                }
                return aResult;
            } finally {
                ms.MemTransaction = tmpMemTransaction;
                ms.AllowMemTransactionToRemoveInstancesFromMemory = true;
            }
        }

        /// <summary>Enqueus an ADIF import.</summary>
        /// <remarks>Used by the service APIs.</remarks>
        public void RunImport_BatchUtility(ADIF_Arguments args) {
            // single runtime
            AlfaMemTransaction tmpMemTransaction = ms.MemTransaction;
            ms.MemTransaction = null;
            try {
                args.Guid = AlfaGuid.New();
                if (string.IsNullOrEmpty(args.Scheme)) {
                    throw new AlfaSystemException(Tr.Translate("The Scheme field is mandatory and is missing for the service call."));
                }

                ADIF_Scheme schImp = ADIF_SchemeManager.ReadScheme(ms.Context, args.Scheme);
                if (schImp == null) {
                    throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} has not been found."), args.Scheme));
                }

                if (!MMUseCaseManager.CheckADIFCategory(ms, MMUseCaseManager.UseCases.BriritorBatchUtilities, schImp.Category)) {
                    throw new AlfaSystemException(string.Format(Tr.Translate("The ADIF scheme {0} is not a batch utility."), args.Scheme));
                }

                if (!ms.User.HasBatchAccess) {
                    throw new AlfaSystemException(string.Format(Tr.Translate("The specified user does not have permissions to execute the job."), args.Scheme));
                }
                if (ms.Alias.ExecuteJobAsEvent) {
                    var template = ADIF_SchemeManager.CreateAdifImportEventTemplate(schImp, args);
                    ms.EventManager.RegisterEvent(template, null, null, null, args.GetUserArgs());
                } else {
                    string xml = args.GetXml();
                    AlfaReference orginateUserRef = ms.User.Reference;
                    RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", xml, args.Synchron, "User Interface", orginateUserRef);
                    rpc.GenerateUid();
                    ADIF_Import import = new ADIF_Import();
                    import.Arguments = args;
                    import.SetContext(ms.Context);
                    import.DoImport(rpc);
                    if (rpc.Exception != null) {
                        throw new AlfaRethrownException(rpc.Exception);
                    } else if (!String.IsNullOrEmpty(rpc.Error)) {
                        throw new AlfaCoreException(rpc.Error);
                    }
                }
            } finally {
                ms.MemTransaction = tmpMemTransaction;
            }
        }

        /// <summary>
        /// Problems with the document file are thrown as exceptions, but the outcome of the import
        /// is returned in the ErrorState. A file path starting with IDOC:\ must name an existing
        /// document in an existing folder, and the user must be able to open items in both.
        /// </summary>
        public ErrorState RunImport_REST(ADIF_ImportScheme aScheme, ADIF_Arguments args) {
            ErrorState es = new ErrorState();
            // Check whether the docfile exists and whether the user has permissions to it
            if (!string.IsNullOrWhiteSpace(args.IDocFile) && args.IDocFile.StartsWith("IDOC:\\")) {
                DocNodeInfo doc = ms.DocManager.FindDocumentByPath(args.IDocFile);
                if (doc == null) {
                    throw new AlfaCoreException(string.Format(Tr.Translate("Document file '{0}' not found"), args.IDocFile));
                }
                DocNodeInfo folder = ms.DocManager.FindFolderByPath(doc.ParentPath);
                if (folder == null) {
                    throw new AlfaSystemException(Tr.Translate("The document folder specified for the API call has not been found. The call has been terminated."));
                }
                if (!ms.HasRightsOnIDoc(doc, IDocRights.OpenItems) || !ms.HasRightsOnIDoc(folder, IDocRights.OpenItems)) {
                    throw new AlfaSystemException(Tr.Translate("You do not have permissions to the requested document"));
                }
            }
            if (ms.Alias.ExecuteJobAsEvent) {
                // In event mode the event carries the REST session token and the user arguments. A
                // synchronous call waits up to SynchronTimeout and reports the event message as
                // info only when the state is FINISHED; any other state is reported as an error.
                var eventRegisterInfo = new EventRegisterInfo(ADIF_SchemeManager.CreateAdifImportEventTemplate(aScheme, args)) {
                    SessionToken = args.SessionToken,
                    InternalArgs = args.GetUserArgs()
                };
                Event evnt = ms.EventManager.RegisterEvent(eventRegisterInfo);
                if (args.Synchron) {
                    EventExecStatus result = ms.EventManager.CheckWaitEventResult(evnt.Reference, args.SynchronTimeout);

                    if (result.State == EventStates.FINISHED) {
                        es.SetInfo(result.Message);
                    } else {
                        es.SetError(result.Message);
                    }
                } else {
                    string msg = Tr.Translate("ADIF Import Event has been registered");
                    es.SetInfo(msg);
                }
            } else {
                // No timeout as we are running in synchronous mode
                args.SetWaitTime("");
                AlfaReference orginateUserRef = ms.User.Reference;
                RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Import", "DoImport", args.GetXml(), args.Synchron, "Rest API", orginateUserRef);
                rpc.GenerateUid();
                LogHelper.WriteDebug(LogSubjects.ADIF, Tr.Translate("ADIF Import Job has been sent to Briritor Server for synchronous execution"));
                LogHelper.WriteDebug(LogSubjects.ADIF, Tr.Translate("REST: Execute ADIF Import Job"));
                ADIF_Import import = new ADIF_Import();
                import.Arguments = args;
                import.SetContext(ms.Context);
                import.DoImport(rpc);
                if (rpc.Exception == null) {
                    es.SetInfo(Tr.Translate("ADIF Import Job has been executed."));
                } else {
                    es.SetError(rpc.Exception.Message);
                }
            }

            return es;
        }
        /// <summary>
        /// Runs an export for the REST API and, on success, moves the archive from exportDir to the
        /// temp root, returning that path through zipExportFile. A zip name is generated only when
        /// none is given and the scheme requires an archive.
        /// </summary>
        public ErrorState RunExport_REST(ADIF_ExportScheme exportScheme, ADIF_Arguments args, string exportDir, ref string zipExportFile) {
            ErrorState es = new ErrorState();
            if (string.IsNullOrWhiteSpace(args.IDocFile) && exportScheme.ExportZipRequired()) {
                args.IDocFile = exportScheme.Name.Replace(":", "_") + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
            }
            ADIF_Export export = new ADIF_Export();
            export.Arguments = args;
            export.SetContext(ms.Context);
            bool isSuccess = false;
            if (ms.Alias.ExecuteJobAsEvent) {
                var eventRegisterInfo = new EventRegisterInfo(ADIF_SchemeManager.CreateAdifExportEventTemplate(exportScheme, args)) {
                    SessionToken = args.SessionToken,
                    InternalArgs = args.GetUserArgs()
                };
                Event evnt = ms.EventManager.RegisterEvent(eventRegisterInfo);
                if (args.Synchron) {
                    EventExecStatus result = ms.EventManager.CheckWaitEventResult(evnt.Reference, args.SynchronTimeout);

                    if (result.State == EventStates.FINISHED) {
                        es.SetInfo(result.Message);
                        isSuccess = true;
                    } else {
                        es.SetError(result.Message);
                    }
                } else {
                    string msg = Tr.Translate("ADIF Export Event has been registered");
                    es.SetInfo(msg);
                }
            } else {
                AlfaReference originateUserRef = ms.User.Reference;
                RemoteProcedureCall rpc = new RemoteProcedureCall("AlfaCore", "AlfaCore.ADIF_Export", "DoExport", args.GetXml(), args.Synchron, "Rest API", originateUserRef);
                // Without events, a non-synchronous call or an application server that runs ADIF
                // only gets a message. DoExport is not called on this path. Otherwise the export
                // is forced to synchronous and run directly here.
                if (!args.Synchron || ms.Alias.ApplicationServer.RunAdif) {
                    string msg = Tr.Translate("ADIF Export Job has been sent to the Briritor Server for asynchronous execution.");
                    if (args.Synchron) {
                        msg = Tr.Translate("ADIF Export Job has been sent to the Briritor Server for synchronous execution.");
                    }
                    LogHelper.WriteDebug(LogSubjects.ADIF, msg);
                    es.SetInfo(msg);
                } else {
                    args.Synchron = true;
                    rpc.GenerateUid();
                    LogHelper.WriteDebug(LogSubjects.ADIF, Tr.Translate("REST: Execute ADIF Export Job"));
                    export.DoExport(rpc);
                    if (rpc.Exception == null) {
                        es.SetInfo(Tr.Translate("ADIF Export Job has been executed"));
                    } else {
                        es.SetError(rpc.Exception.Message);
                    }
                }
                // A synchronous call with exit code 0 counts as success, which allows the archive
                // step below.
                if (args.Synchron && rpc.ExitCode == 0) {
                    isSuccess = true;
                }
            }
            if (isSuccess && !string.IsNullOrEmpty(args.IDocFile)) {
                string sPath = Path.Combine(exportDir, args.IDocFile);
                string sTargetPath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, args.IDocFile);
                // The archive is moved only when no target folder is set, both paths stay inside
                // their folders, and the file exists. Otherwise a warning is logged and
                // zipExportFile is left unchanged.
                if (string.IsNullOrWhiteSpace(args.IDocFolder) && IsInsideFolder(exportDir, sPath) && IsInsideFolder(AlfaRunTimeEnv.TmpPhysicalPath, sTargetPath) && File.Exists(sPath)) {   // Download the resulting ADIF archive
                    String sFileName = export.ExportIDocFileName();
                    export.DownloadExportZIP(sPath, false, true, sFileName);
                    zipExportFile = sTargetPath;
                    File.Copy(sPath, zipExportFile, true);
                    File.Delete(sPath);
                } else {
                    LogHelper.WriteWarning(LogSubjects.ADIF, string.Format(Tr.Translate("File {0} not found"), sPath));
                }
            }
            return es;
        }


        /// <summary>
        /// Both paths are normalized with GetFullPath, and an empty base stands for the current
        /// directory. A trailing separator is added to the base so that a sibling such as
        /// "C:\tmp2\x" does not count as inside "C:\tmp". The comparison ignores letter case.
        /// </summary>
        internal static bool IsInsideFolder(string aBaseDir, string aPath) {
            string sBase = Path.GetFullPath(string.IsNullOrEmpty(aBaseDir) ? "." : aBaseDir);
            string sFull = Path.GetFullPath(aPath);
            string sPrefix = Path.EndsInDirectorySeparator(sBase) ? sBase : sBase + Path.DirectorySeparatorChar;
            return sFull.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the run arguments into an import event template. The template name starts as the
        /// scheme name, which some callers replace. Priority, exclusive access and table usage come
        /// from the scheme. TablesUsage first receives the scheme's usage and then the read, write
        /// and index tables from the arguments.
        /// </summary>
        public static AEMF_AdifImportEventTemplate CreateAdifImportEventTemplate(ADIF_Scheme aScheme, ADIF_Arguments args) {
            var template = new AEMF_AdifImportEventTemplate() {
                Name = args.Scheme,
                Scheme = args.Scheme,
                Verbose = args.Verbose,
                WithoutCommit = args.WithoutCommit,
                FileName = args.IDocFile,
                FolderPath = args.IDocFolder,
                DeleteImportFile = args.DeleteImportZip,
                ConnectionType = AEMF_EventTemplate.ConnectionTypes.None,
                FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback,
                SupportResulFeedback = true,
                State = DefStates.Plan,
                Priority = aScheme.Priority,
                ExclusiveDbAccess = aScheme.ExclusiveDbAccess,
                ParseUserArgs = args.ParseUserArgs,
                Synchron = args.Synchron,
                SynchronTimeout = args.SynchronTimeout,
                TablesUsage = {
                    { aScheme.TablesUsage },
                    { args.ReadTables,args.WriteTables,args.IndexTables }
                }
            };
            return template;
        }

        /// <summary>
        /// Same mapping as the import template, but without DeleteImportFile, since an export has
        /// no uploaded file to remove.
        /// </summary>
        public static AEMF_AdifExportEventTemplate CreateAdifExportEventTemplate(ADIF_Scheme aScheme, ADIF_Arguments args) {
            var template = new AEMF_AdifExportEventTemplate() {
                Name = args.Scheme,
                Scheme = args.Scheme,
                Verbose = args.Verbose,
                WithoutCommit = args.WithoutCommit,
                FileName = args.IDocFile,
                FolderPath = args.IDocFolder,
                ConnectionType = AEMF_EventTemplate.ConnectionTypes.None,
                FinishingMode = AEMF_EventTemplate.FinishingModes.FinishAfterCallback,
                SupportResulFeedback = true,
                State = DefStates.Plan,
                Priority = aScheme.Priority,
                ExclusiveDbAccess = aScheme.ExclusiveDbAccess,
                ParseUserArgs = args.ParseUserArgs,
                Synchron = args.Synchron,
                SynchronTimeout = args.SynchronTimeout,
                TablesUsage = {
                    { aScheme.TablesUsage },
                    { args.ReadTables,args.WriteTables,args.IndexTables }
                }
            };
            return template;
        }
    }
}

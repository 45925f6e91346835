/*
 * Copies the persistent contents of an object store, opened through a named alias, into a
 * relational database, or writes an XML map file that lists the exportable classes and properties
 * with default aliases. Run reads options from an XML config file, opens the target and then the
 * source, builds one ClassMap per exportable class (kept by class name in the inherited
 * NameObjectCollectionBase), and then, inside one target transaction, creates a relation table and
 * one table per class. Each instance's scalar values go into its class table, and each of its
 * references becomes a row in the relation table. The names map loaded from the map file both
 * limits which classes are exported and supplies their table aliases. CleanUp releases databases
 * and writers and empties the collection after either entry point, whether it succeeded or failed,
 * and ConsoleOut must be set first because messages are written to it without a null check.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Xml;
using QuanoLix;


namespace AlfaCore
{
    /// <summary>
    ///     Utility class for exporting an Briritor store into a relational database or
    ///     just to create a standard map file that can be later modified for a custom database.
    /// </summary>
    /// 
    /// <remarks>
    ///     Call Run to export the store, or call CreateMapFile to create a map file based on the store
    /// </remarks>
    public class AlfaToRel : NameObjectCollectionBase
    {
        public AlfaToRel()
        {
        }


        /// <summary>
        /// Returns true only for a persistent property whose type is one of the eleven listed;
        /// non-persistent properties and every other type, such as ReferenceArray or Document, give
        /// false. CreateMapFile uses this test to decide which Property elements it writes.
        /// </summary>
        internal static bool ExportProperty(AlfaProperty aProp)
        {
            if (aProp.IsPersistent)
            {
                switch (aProp.Type)
                {
                    case AlfaValueType.Boolean:
                    case AlfaValueType.StringArray:
                    case AlfaValueType.Date:
                    case AlfaValueType.Reference:
                    case AlfaValueType.InstanceCollection:
                    case AlfaValueType.Integer:
                    case AlfaValueType.DateTime:
                    case AlfaValueType.Real:
                    case AlfaValueType.String:
                    case AlfaValueType.Text:
                    case AlfaValueType.Time:
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// A class qualifies only if it has a table and is either ALFA_IDOCUMENT or a descendant of
        /// SEMANTICCLASS, excluding SEMANTICCLASS itself. For example, a class with a table whose
        /// parent chain reaches SEMANTICCLASS is exported, while a class with no table is skipped
        /// even if it derives from SEMANTICCLASS.
        /// </summary>
        internal static bool ExportClass(AlfaClass aClass)
        {
            return aClass.HasTable &&
                (aClass.Name == "ALFA_IDOCUMENT" || (aClass.Name != "SEMANTICCLASS" && aClass.HasParent("SEMANTICCLASS")));
        }


        /// <summary>
        /// The opened source model; it is null before OpenSourceDatabase runs and again after
        /// CleanUp.
        /// </summary>
        internal AlfaModelSource MS
        {
            get
            {
                return ms;
            }
        }
        /// <summary>
        /// Filled by ReadMapFile, it maps a class name to its alias and a "Class:Property" key to a
        /// property alias.
        /// </summary>
        internal NameValueCollection NamesMap
        {
            get
            {
                return namesMap;
            }
        }
        /// <summary>
        /// ReadOptions runs at the start of both Run and CreateMapFile, so a mapfile attribute in
        /// the config file replaces any value set here.
        /// </summary>
        public string MapFile
        {
            get
            {
                return mapFile;
            }
            set
            {
                mapFile = value;
            }
        }
        /// <summary>
        /// An empty value makes ReadOptions use alfatorel.xml in the application base directory.
        /// </summary>
        public string ConfigFile
        {
            get
            {
                return configFile;
            }
            set
            {
                configFile = value;
            }
        }
        /// <summary>
        /// This is false only after ReadMapFile finds no map file. In that case, every exportable
        /// class is exported under an alias of "a" plus its name.
        /// </summary>
        public bool UseMapFile
        {
            get
            {
                return bUseMapFile;
            }
        }
        /// <summary>
        /// This value is passed unchanged to the target database's OpenConnection.
        /// </summary>
        public string ConnectString
        {
            set
            {
                connectString = value;
            }
        }

        /// <summary>
        /// Both entry points and WriteError write to this writer, so it must be assigned before
        /// they are called.
        /// </summary>
        public TextWriter ConsoleOut
        {
            set
            {
                consoleOut = value;
            }
        }


        /// <summary>
        /// Items are held in the order InitMap added them, and WriteContents walks them by this
        /// index.
        /// </summary>
        internal ClassMap this[int index]
        {
            get
            {
                return (ClassMap)BaseGet(index);
            }
            set
            {
                BaseSet(index, value);
            }
        }


        /// <summary>
        /// The key is the class name. NameObjectCollectionBase returns null for an absent key, and
        /// WriteRelations relies on this to drop references to classes that are not exported.
        /// </summary>
        internal ClassMap this[string key]
        {
            get
            {
                return (ClassMap)BaseGet(key);
            }
            set
            {
                BaseSet(key, value);
            }
        }


        /// <summary>
        /// InitMap is the only caller shown, and it uses the class name as the key.
        /// </summary>
        internal void Add(string key, ClassMap aValue)
        {
            BaseAdd(key, aValue);
        }


        internal void Remove(string key)
        {
            BaseRemove(key);
        }


        internal void Remove(int index)
        {
            BaseRemoveAt(index);
        }


        /// <summary>
        /// CleanUp calls this, so each Run rebuilds the class maps from scratch.
        /// </summary>
        internal void Clear()
        {
            BaseClear();
        }


        /// <summary>
        ///     Runs the Briritor to Relational DB translator.
        /// </summary>
        /// <remarks>
        ///     Runs the Briritor to Relational DB translator. Instances in the store are copied
        ///     to the new instances wrappers in the relational database.
        /// </remarks>
        public void Run()
        {
            // The steps depend on this order: options supply the source alias and map path, the
            // databases must be open before InitMap reads ms.Classes, and WriteContents needs both
            // the map and the target. An exception skips the remaining steps and is reported
            // through WriteError instead of being thrown.
            try
            {
                ReadOptions();
                OpenDatabases();
                InitMap();
                WriteContents();
                // This line is reached only when every step finished without throwing.
                consoleOut.WriteLine(Tr.Translate("The database was successfully saved."));
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            finally
            {
                CleanUp();
            }
        }


        /// <summary>
        ///     Creates a standard map file that can be later copied and translated so the Briritor to relation
        ///     translator can use it to translate a bigger part of the classes.
        /// </summary>
        public void CreateMapFile()
        {
            // Kept outside the try block so the finally block can close it even when writing
            // fails.
            FileStream fs = null;
            try
            {
                ReadOptions();
                // Only the source store is opened here, so the target database is neither
                // connected nor emptied.
                OpenSourceDatabase();
                // FileMode.Create truncates an existing map file, and FileShare.Read lets other
                // readers open it while it is written.
                fs = new System.IO.FileStream(mapFile, FileMode.Create, FileAccess.Write, FileShare.Read);
                AlfaXmlWriter xw = new AlfaXmlWriter(fs, Encoding.UTF8);
                xw.WriteStartElement("NamesMap");
                // Applies the same ExportClass filter as InitMap, so the file lists exactly the
                // classes a run without a map file would export.
                for (int i = 0; i < ms.Classes.Count; ++i)
                {
                    AlfaClass c = ms.Classes[i];
                    if (ExportClass(c))
                    {
                        xw.WriteStartElement("BriritorClass");
                        xw.WriteAttributeString("name", c.Name);
                        // The default alias is the name with an "a" prefix. For example, class
                        // PERSON becomes aPERSON, and its property AGE becomes aAGE.
                        xw.WriteAttributeString("alias", "a" + c.Name);
                        AlfaPropertyArray props = c.GlobalProperties;
                        // The document class gets no Property children because CreateClassTable
                        // gives it fixed Name and Document columns.
                        if (c.Name != "ALFA_IDOCUMENT")
                        {
                            for (int j = 0; j < props.Count; ++j)
                            {
                                AlfaProperty p = (AlfaProperty)props[j];
                                if (ExportProperty(p))
                                {
                                    xw.WriteStartElement("Property");
                                    xw.WriteAttributeString("name", p.Name);
                                    xw.WriteAttributeString("alias", "a" + p.Name);
                                    xw.WriteEndElement();
                                }
                            }
                        }
                        xw.WriteEndElement();
                    }
                }
                xw.WriteEndElement();
                // The writer is flushed here, and its file stream is closed in the finally block.
                xw.Flush();
                consoleOut.WriteLine(Tr.Translate("The map file has been successfully saved."));
            }
            catch (Exception e)
            {
                WriteError(e);
            }
            finally
            {
                // CleanUp then clears the source model, so a later Run opens it again.
                if (fs != null)
                {
                    fs.Close();
                }
                CleanUp();
            }
        }


        /// <summary>
        /// Each resource is released only if it was created, so this is valid after a failure at
        /// any step. Exceptions from applying pending writer rows are logged and not rethrown, so
        /// the remaining resources are still released.
        /// </summary>
        private void CleanUp()
        {
            if (targetDb != null)
            {
                targetDb.Close();
                targetDb = null;
            }
            if (ms != null)
            {
                ms.Clear();
                ms = null;
            }
            if (instWriter != null)
            {
                try
                {
                    instWriter.ApplyChanges();
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                }
                instWriter.Close();
            }
            if (relWriter != null)
            {
                try
                {
                    relWriter.ApplyChanges();
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                }
                relWriter.Close();
            }
            // Empties the ClassMap collection so a following Run or CreateMapFile does not reuse
            // stale maps.
            Clear();
        }


        /// <summary>
        /// Reads the attributes of the first ExportOptions element and ignores the rest of the
        /// file. The recognised attributes are source, textAsBlob, errorFile and mapfile; any
        /// attribute not given keeps its current value.
        /// </summary>
        private void ReadOptions()
        {
            FileStream fs = null;
            try
            {
                // This default applies unless ConfigFile has been set to a non-empty path.
                string xmlFile = AppDomain.CurrentDomain.BaseDirectory + "alfatorel.xml";
                if (configFile != "")
                {
                    xmlFile = configFile;
                }
                // A missing or unreadable file throws here, and the exception reaches the catch
                // block of Run or CreateMapFile.
                fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader stream = new StreamReader(fs);
                fs.Seek(0, SeekOrigin.Begin);
                XmlTextReader r = new XmlTextReader(stream);
                // With no resolver, the reader does not fetch external DTDs or entities named in
                // the file.
                r.XmlResolver = null;
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element)
                    {
                        if (r.Name == "ExportOptions")
                        {
                            for (int i = 0; i < r.AttributeCount; ++i)
                            {
                                r.MoveToAttribute(i);
                                if (r.Name == "source")
                                {
                                    sourceAlias = (string)r.Value;
                                }
                                if (r.Name == "textAsBlob")
                                {
                                    try
                                    {
                                        // Accepts the XML boolean forms true, false, 1 and 0. An
                                        // invalid value is only logged, so the earlier setting
                                        // stays in force.
                                        bWriteTextAsBlob = XmlConvert.ToBoolean(r.Value);
                                    }
                                    catch (Exception e)
                                    {
                                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                                    }
                                }
                                if (r.Name == "errorFile")
                                {
                                    errorFile = (string)r.Value;
                                }
                                if (r.Name == "mapfile")
                                {
                                    mapFile = (string)r.Value;
                                }
                            }
                            r.MoveToElement();
                            // Stops at the first ExportOptions element, so a second one has no
                            // effect.
                            break;
                        }
                    }
                }
                fs.Close();
                stream.Close();
                r.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }


        /// <summary>
        /// The target is opened first, and opening it empties it before the source store is
        /// contacted.
        /// </summary>
        private void OpenDatabases()
        {
            OpenTargetDatabase();
            OpenSourceDatabase();
        }


        /// <summary>
        /// Uses the first alias whose name exactly equals the source attribute from the config
        /// file.
        /// </summary>
        private void OpenSourceDatabase()
        {
            AlfaMSAliasManager aMan = new AlfaMSAliasManager();
            aMan.ReadXml();
            AlfaMSAlias alias = null;
            for (int i = 0; i != aMan.Aliases.Count; ++i)
            {
                AlfaMSAlias aAlias = aMan.Aliases[i];
                if (aAlias.Name == sourceAlias)
                {
                    alias = aAlias;
                    break;
                }
            }
            if (alias == null)
            {
                // Stops the export before any source connection is made.
                throw new AlfaCoreException(Tr.Translate("No source alias has been found."));
            }
            ms = new AlfaModelSource(true);
            // The source is opened with system administrator login information built from the
            // alias.
            AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(alias);
            ms.Start(loginInfo, true, true, false);
            ms.SetDataCulture(-1);
            // These data cultures determine which per-culture columns CreateClassTable adds for
            // translatable properties.
            this.supCuls = ms.MultiCultureManager.DataCultures;
        }


        /// <summary>
        /// Creates the target database object with a GUID generated once per exporter, connects,
        /// and empties the database with a fresh creation schema before any table is created.
        /// </summary>
        private void OpenTargetDatabase()
        {
            targetDb = AlfaDatabase.CreateDatabaseObject(driverType, AlfaDbDriverSubType.Unspecified, QuanoLix.DatabaseAccessMode.ReadWrite, default(int?), _appID);
            targetDb.OpenConnection(connectString);
            AlfaDbCreationSchema schema = new AlfaDbCreationSchema();
            targetDb.EmptyDatabase(schema);
        }


        /// <summary>
        /// Writes all tables in one target transaction. completedFine becomes true only after every
        /// class has been written, so EndTransaction receives false whenever an exception leaves
        /// the loop.
        /// </summary>
        private void WriteContents()
        {
            bool completedFine = false;
            targetDb.StartTransaction();
            try
            {
                // The relation table is created first so that relWriter exists before
                // WriteInstance calls WriteRelations.
                CreateRelationTable();
                for (int i = 0; i < Count; ++i)
                {
                    ClassMap cMap = this[i];
                    // Each class gets a new table and writer, and the writer is closed before the
                    // next class starts.
                    instWriter = CreateClassTable(cMap);
                    AlfaSql sql = new AlfaSql(cMap.Name);
                    // Queries the source store by class name to get that class's instance
                    // references.
                    AlfaDataSet set = ms.GetDataSet(sql);
                    for (int j = 0; j < set.Count; ++j)
                    {
                        AlfaInstance inst = ms.GetInstance(set[j].Reference);
                        WriteInstance(cMap, inst);
                        // Each instance is removed from memory once written, so memory use does
                        // not grow with the size of the class.
                        ms.RemoveInstanceFromMemory(inst);
                        // Applies pending rows at j = 50, 100, 150 and so on. The j != 0 test
                        // avoids a flush right after the first instance, and the flush after the
                        // loop writes the remainder.
                        if (j != 0 && j % 50 == 0)
                        {
                            // Dump instances to the target database
                            instWriter.ApplyChanges();
                        }
                    }
                    // Dump instances to the target database
                    instWriter.ApplyChanges();
                    instWriter.Close();
                }
                completedFine = true;
            }
            finally
            {
                targetDb.EndTransaction(completedFine);
            }
        }


        /// <summary>
        /// The console shows only the message, while the log also receives the stack trace.
        /// </summary>
        protected void WriteError(Exception ex)
        {
            consoleOut.WriteLine(ex.Message + "\r\n\r\n" + Tr.Translate("Check error log for details."));
            string toWrite = ex.Message + "\r\n" + ex.StackTrace;
            WriteError(toWrite);
        }


        /// <summary>
        /// Each entry starts with a blank line and the local date and time, and is appended to
        /// errorFile. If the log cannot be written, the failure is reported on the console and not
        /// thrown, so error reporting never raises a second error.
        /// </summary>
        protected void WriteError(string toWrite)
        {
            DateTime dt = DateTime.Now;
            toWrite = "\r\n" + dt.ToString() + " " + toWrite;
            try
            {
                StreamWriter sw = File.AppendText(errorFile);
                sw.WriteLine(toWrite);
                sw.Flush();
                sw.Close();
            }
            catch (Exception e)
            {
                consoleOut.WriteLine(Tr.Translate("Error Log Failure: ") + e.Message);
            }
        }


        /// <summary>
        /// When a map file exists, only the classes it names are exported, under its aliases.
        /// Otherwise every class passing ExportClass is exported. For example, a map entry with
        /// name PERSON and alias People gives a table named People, and with no map file the table
        /// is named aPERSON.
        /// </summary>
        private void InitMap()
        {
            ReadMapFile();
            for (int i = 0; i < ms.Classes.Count; ++i)
            {
                AlfaClass c = ms.Classes[i];
                if (ExportClass(c))
                {
                    // bUseMapFile was set by the ReadMapFile call just above.
                    if (!bUseMapFile || CheckExportClass(c.Name))
                    {
                        string alias = GetClassAlias(c.Name);
                        if (!bUseMapFile)
                        {
                            // Without a map file, GetClassAlias would return the plain class name,
                            // so the "a" prefix is applied here to match CreateMapFile's defaults.
                            alias = "a" + c.Name;
                        }
                        // The ClassMap receives this exporter, giving it access to NamesMap and
                        // MS.
                        ClassMap map = new ClassMap(this, c, alias);
                        Add(c.Name, map);
                    }
                }
            }
        }


        /// <summary>
        /// Sets bUseMapFile to true up front and to false only when the file is absent. The names
        /// map is cleared first so entries from an earlier call do not remain.
        /// </summary>
        private void ReadMapFile()
        {
            namesMap.Clear();
            bUseMapFile = true;
            if (File.Exists(mapFile))
            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(mapFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    StreamReader stream = new StreamReader(fs);
                    fs.Seek(0, SeekOrigin.Begin);
                    XmlTextReader r = new XmlTextReader(stream);
                    r.XmlResolver = null;
                    // Remembers the latest BriritorClass name so that the property elements
                    // following it are keyed under that class.
                    string currentClassName = "";
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            // Any element that is not BriritorClass is treated as a property
                            // entry. The root NamesMap element has no name attribute, so it adds
                            // nothing.
                            bool isClassElem = (r.Name == "BriritorClass");
                            string name = "";
                            string alias = "";
                            for (int i = 0; i < r.AttributeCount; ++i)
                            {
                                r.MoveToAttribute(i);
                                if (r.Name == "name")
                                {
                                    name = r.Value;
                                    if (isClassElem)
                                    {
                                        currentClassName = name;
                                    }
                                }
                                if (r.Name == "alias")
                                {
                                    alias = r.Value;
                                }
                            }
                            r.MoveToElement();
                            if (isClassElem)
                            {
                                // A class entry is added only when both its name and alias are
                                // non-empty.
                                if (name != "" && alias != "")
                                {
                                    namesMap.Add(name, alias);
                                }
                            }
                            else
                            {
                                // A property is keyed as "Class:Property" under the most recent
                                // BriritorClass element. A property that appears before any class
                                // element is ignored.
                                if (currentClassName != "" && name != "" && alias != null)
                                {
                                    namesMap.Add(currentClassName + ":" + name, alias);
                                }
                            }
                        }
                    }
                    fs.Close();
                    stream.Close();
                    r.Close();
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            else
            {
                // A missing map file is not fatal. The run continues with default aliases and a
                // logged notice.
                bUseMapFile = false;
                consoleOut.WriteLine(Tr.Translate("The map file could not be found. The mapping of names is not possible."));
                WriteError(Tr.Translate("The map file could not be found. The mapping of names is not possible."));
            }
        }


        /// <summary>
        /// Every column of the relation table belongs to one primary index, so two identical rows
        /// cannot coexist. WriteRelations removes duplicate references before writing for this
        /// reason. The writer opened at the end stays open for the whole run and is closed in
        /// CleanUp.
        /// </summary>
        private void CreateRelationTable()
        {
            AlfaDbTable relTable = new AlfaDbTable(RelTable.Name);
            AlfaDbColumn col = new AlfaDbColumn(RelTable.FromClassName, AlfaDbColumnType.String);
            relTable.AddColumn(col);
            col = new AlfaDbColumn(RelTable.FromInstanceName, AlfaDbColumnType.Integer);
            relTable.AddColumn(col);
            col = new AlfaDbColumn(RelTable.PropertyName, AlfaDbColumnType.String);
            relTable.AddColumn(col);
            col = new AlfaDbColumn(RelTable.ToClassName, AlfaDbColumnType.String);
            relTable.AddColumn(col);
            col = new AlfaDbColumn(RelTable.ToInstanceName, AlfaDbColumnType.Integer);
            relTable.AddColumn(col);
            AlfaDbIndex relIndex = new AlfaDbIndex("nameindex", AlfaDbIndexType.Primary);
            relIndex.AddColumn(RelTable.FromClassName, RelTable.FromClassIndex);
            relIndex.AddColumn(RelTable.FromInstanceName, RelTable.FromInstanceIndex);
            relIndex.AddColumn(RelTable.PropertyName, RelTable.PropertyIndex);
            relIndex.AddColumn(RelTable.ToClassName, RelTable.ToClassIndex);
            relIndex.AddColumn(RelTable.ToInstanceName, RelTable.ToInstanceIndex);
            relTable.AddIndex(relIndex);
            targetDb.CreateTable(relTable);
            relWriter = GetTableWriter(RelTable.Name);
        }


        /// <summary>
        /// Column 0 is always instanceid. ColIndex is recorded for each property that gets a
        /// column, and WriteInstance later writes to that index. Translation and rich-text columns
        /// also advance currentIndex so that later properties skip past them.
        /// </summary>
        private AlfaDbWriter CreateClassTable(ClassMap map)
        {
            string name = map.Alias;
            AlfaDbTable table = new AlfaDbTable(name);
            AlfaDbColumn col = new AlfaDbColumn("instanceid", AlfaDbColumnType.Integer);
            table.AddColumn(col);
            int currentIndex = 1;
            // Document
            if (map.Name == "ALFA_IDOCUMENT")
            {
                col = new AlfaDbColumn("Name", AlfaDbColumnType.String);
                table.AddColumn(col);
                col = new AlfaDbColumn("Document", AlfaDbColumnType.Blob);
                table.AddColumn(col);
            }
            // Regular Class
            else
            {
                // Translation columns are added only when the class has translatable properties,
                // the property itself is translatable, and instance translation is enabled on the
                // class.
                bool isMultiLingual = map.BriritorClass.HasTranslatableProperties;

                for (int i = 0; i < map.Count; ++i)
                {
                    int stringLength = -1;
                    PropEntry pe = map[i];
                    AlfaDbColumnType type = AlfaDbColumnType.Unknown;
                    switch (pe.Property.Type)
                    {
                        case AlfaValueType.Integer:
                            {
                                type = AlfaDbColumnType.Integer;
                                break;
                            }
                        case AlfaValueType.Real:
                            {
                                type = AlfaDbColumnType.Double;
                                break;
                            }
                        case AlfaValueType.String:
                            {
                                type = AlfaDbColumnType.UnicodeString;
                                break;
                            }
                        case AlfaValueType.Date:
                        case AlfaValueType.Time:
                        case AlfaValueType.DateTime:
                            {
                                type = AlfaDbColumnType.Date;
                                break;
                            }
                        case AlfaValueType.Boolean:
                            {
                                type = AlfaDbColumnType.Bool;
                                break;
                            }
                        case AlfaValueType.Text:
                        case AlfaValueType.StringArray:
                            {
                                // Text and string arrays become blobs by default. When textAsBlob
                                // is false in the config, they become strings limited to 2000
                                // characters.
                                if (bWriteTextAsBlob)
                                {
                                    type = AlfaDbColumnType.Blob;
                                }
                                else
                                {
                                    stringLength = 2000;
                                    type = AlfaDbColumnType.String;
                                }
                                break;
                            }
                        case AlfaValueType.ReferenceArray:
                        case AlfaValueType.InstanceCollection:
                        // References are written as rows of the relation table, so their type
                        // stays Unknown and no column is created.
                        case AlfaValueType.Reference:
                            {
                                // no need to create a column in the instance table
                                break;
                            }
                        case AlfaValueType.Document:
                            {
                                // no need to create a column because the document is stored
                                // into the metalayer tables.
                                break;
                            }
                    }
                    // Types left Unknown get no column and no ColIndex.
                    if (type != AlfaDbColumnType.Unknown)
                    {
                        if (stringLength == -1)
                        {
                            col = new AlfaDbColumn(pe.Alias, type);
                        }
                        else
                        {
                            col = new AlfaDbColumn(pe.Alias, type, stringLength);
                        }
                        pe.ColIndex = currentIndex;
                        ++currentIndex;
                        table.AddColumn(col);
                        if (isMultiLingual && pe.Property.IsTranslatable && map.BriritorClass.EnableInstanceTranslation)
                        {
                            for (int l = 0; l < supCuls.Count; ++l)
                            {
                                System.Globalization.CultureInfo currentCultInfo = new System.Globalization.CultureInfo(supCuls[l]);
                                // A translation column is the alias plus an underscore and the
                                // culture's two-letter language code. For example, alias aTITLE
                                // with two data cultures, English and German, gives aTITLE at
                                // index 1, aTITLE_en at 2 and aTITLE_de at 3, and the next
                                // property starts at index 4.
                                string transColName = pe.Alias + "_" + currentCultInfo.TwoLetterISOLanguageName;
                                if (stringLength == -1)
                                {
                                    col = new AlfaDbColumn(transColName, type);
                                }
                                else
                                {
                                    col = new AlfaDbColumn(transColName, type, stringLength);
                                }
                                ++currentIndex;
                                table.AddColumn(col);
                            }
                        }
                        // Rich-text columns get a suffix built from the default culture and each
                        // culture returned by GetRichTextCultureIds. Like translation columns,
                        // they use the base column's type and length.
                        if (map.BriritorClass.GetEffectiveHasRichText(pe.Property))
                        {
                            var defCulInf = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                            foreach (var currentCultInfo in
                                     from cid in DBSchemeManager.GetRichTextCultureIds(supCuls, pe.Property.IsTranslatable && map.BriritorClass.EnableInstanceTranslation, defCulInf)
                                     select new System.Globalization.CultureInfo(cid))
                            {
                                string currentColName = pe.Alias + AlfaTranslationManager.GetDBColNameRTSufix(defCulInf, currentCultInfo, true);
                                if (stringLength == -1)
                                {
                                    col = new AlfaDbColumn(currentColName, type);
                                }
                                else
                                {
                                    col = new AlfaDbColumn(currentColName, type, stringLength);
                                }
                                ++currentIndex;
                                table.AddColumn(col);
                            }
                        }
                    }
                }
            }
            // The primary index is named after the table alias plus an underscore and covers only
            // instanceid.
            AlfaDbIndex index = new AlfaDbIndex(map.Alias + "_", AlfaDbIndexType.Primary);
            index.AddColumn("instanceid", 0);
            table.AddIndex(index);
            targetDb.CreateTable(table);

            return GetTableWriter(name);
        }


        /// <summary>
        /// Adds one row to the current class table's writer and puts the instance id in column 0.
        /// WriteInstance writes only the base column at each ColIndex, and references are routed to
        /// WriteRelations.
        /// </summary>
        private void WriteInstance(ClassMap map, AlfaInstance inst)
        {
            instWriter.AddRecord();
            instWriter.PutIntField(0, inst.Id);
            // Document
            if (map.Name == "ALFA_IDOCUMENT")
            {
                // This local stream hides the ms field, which is why the store is reached through
                // this.ms on the next lines.
                MemoryStream ms = new MemoryStream();
                DocNodeInfo di = new DocNodeInfo(DocNodeType.Document, inst.Reference);
                bool downloadOk = this.ms.DocManager.DownloadDocument(di, ms);
                // If the download fails, the Document column is left unset, but the row is still
                // written with its id and name.
                if (downloadOk)
                {
                    ms.Position = 0;
                    using (AlfaBuffer buf = new AlfaBuffer(ms))
                    {
                        instWriter.PutBlobFieldAsReference(2, buf);
                    }
                }
                AlfaStrValue name = inst.GetStrValue("NAME");
                if (name != null && name.Defined())
                {
                    instWriter.PutStringField(1, name.Datum);
                }
            }
            // Regular class
            else
            {
                for (int i = 0; i < map.Count; ++i)
                {
                    PropEntry pe = map[i];
                    AlfaValue v = inst.GetValue(pe.Property.Name);
                    // Missing or undefined values are skipped, which leaves their column unset in
                    // the row.
                    if (v != null && v.Defined())
                    {
                        switch (v.Type)
                        {
                            // These types have no column, so they are ignored here.
                            case AlfaValueType.ReferenceArray:
                            case AlfaValueType.Document:
                                {
                                    {
                                        break;
                                    }
                                }
                            case AlfaValueType.Integer:
                                {
                                    AlfaIntValue val = (AlfaIntValue)v;
                                    instWriter.PutIntField(pe.ColIndex, val.Datum);
                                    break;
                                }
                            case AlfaValueType.Real:
                                {
                                    AlfaRealValue val = (AlfaRealValue)v;
                                    instWriter.PutDoubleField(pe.ColIndex, val.Datum);
                                    break;
                                }
                            case AlfaValueType.String:
                                {
                                    AlfaStrValue val = (AlfaStrValue)v;
                                    instWriter.PutStringField(pe.ColIndex, val.Datum);
                                    break;
                                }
                            case AlfaValueType.Date:
                            case AlfaValueType.Time:
                            case AlfaValueType.DateTime:
                                {
                                    AlfaDateTimeValue val = (AlfaDateTimeValue)v;
                                    instWriter.PutDateTimeField(pe.ColIndex, val.Datum);
                                    break;
                                }
                            case AlfaValueType.Boolean:
                                {
                                    AlfaBoolValue val = (AlfaBoolValue)v;
                                    instWriter.PutBoolField(pe.ColIndex, val.Datum);
                                    break;
                                }
                            case AlfaValueType.Text:
                                {
                                    AlfaTextValue val = (AlfaTextValue)v;
                                    string toWrite = val.Datum;
                                    if (bWriteTextAsBlob)
                                    {
                                        using (AlfaBuffer theBuf = new AlfaBuffer())
                                        {
                                            theBuf.Put(toWrite);
                                            instWriter.PutBlobFieldAsReference(pe.ColIndex, theBuf);
                                        }
                                    }
                                    else
                                    {
                                        instWriter.PutStringField(pe.ColIndex, toWrite);
                                    }
                                    break;
                                }
                            case AlfaValueType.StringArray:
                                {
                                    AlfaStrCValue val = (AlfaStrCValue)v;
                                    // String array items are joined with CRLF. For example, items
                                    // "a" and "b" are written as "a\r\nb".
                                    string toWrite = val.Datum.ToString("\r\n");
                                    if (bWriteTextAsBlob)
                                    {
                                        using (AlfaBuffer theBuf = new AlfaBuffer())
                                        {
                                            theBuf.Put(toWrite);
                                            instWriter.PutBlobFieldAsReference(pe.ColIndex, theBuf);
                                        }
                                    }
                                    else
                                    {
                                        instWriter.PutStringField(pe.ColIndex, toWrite);
                                    }
                                    break;
                                }
                            case AlfaValueType.Reference:
                                {
                                    AlfaRefValue val = (AlfaRefValue)v;
                                    // A single reference is wrapped in an array so that it goes
                                    // through the same relation-writing path as a collection.
                                    AlfaRefArray refs = new AlfaRefArray(val.Datum);
                                    WriteRelations(map, pe, inst, refs);
                                    break;
                                }
                            case AlfaValueType.InstanceCollection:
                                {
                                    AlfaRefCValue val = (AlfaRefCValue)v;
                                    AlfaRefArray refs = val.Datum;
                                    WriteRelations(map, pe, inst, refs);
                                    break;
                                }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Each reference becomes a row linking this instance's class alias, id and property alias
        /// to the target class alias and instance id. The rows are applied at the end of every
        /// call, so they are written property by property.
        /// </summary>
        private void WriteRelations(ClassMap map, PropEntry pe, AlfaInstance inst, AlfaRefArray refs)
        {
            // Duplicates are removed so that repeated references within one property do not
            // produce identical rows, which the all-column primary index on the relation table
            // would reject.
            refs.RemoveDuplications();
            for (int i = 0; i < refs.Count; ++i)
            {
                AlfaReference r = (AlfaReference)refs[i];
                // A reference whose class cannot be found in the source model is skipped.
                AlfaClass sc = ms.FindClassById(r.ClassId);
                if (sc != null)
                {
                    ClassMap targetClass = this[sc.Name];
                    // A class with no ClassMap, because it was filtered out by ExportClass or by
                    // the map file, gets no relation rows.
                    if (targetClass != null)
                    {
                        relWriter.AddRecord();
                        relWriter.PutStringField(RelTable.FromClassIndex, map.Alias);
                        relWriter.PutIntField(RelTable.FromInstanceIndex, inst.Id);
                        relWriter.PutStringField(RelTable.PropertyIndex, pe.Alias);
                        relWriter.PutStringField(RelTable.ToClassIndex, targetClass.Alias);
                        relWriter.PutIntField(RelTable.ToInstanceIndex, r.InstanceId);
                    }
                }
            }
            relWriter.ApplyChanges();
        }


        /// <summary>
        /// Returns an insert writer that is already open on the named table. The caller owns it and
        /// must close it: WriteContents closes the instance writers, and CleanUp closes the
        /// relation writer.
        /// </summary>
        private AlfaDbWriter GetTableWriter(string tableName)
        {
            AlfaDbWriter w = targetDb.CreateWriter(DbWriteOperation.Insert);
            w.Open(tableName);
            w.Init();
            return w;
        }


        /// <summary>
        /// Only a class name present in the names map is exported when a map file is in use.
        /// </summary>
        private bool CheckExportClass(string className)
        {
            string at = namesMap[className];
            return (at != null);
        }


        /// <summary>
        /// Falls back to the class name itself when the map has no alias for it.
        /// </summary>
        private string GetClassAlias(string className)
        {
            string retval = className;
            string at = namesMap[className];
            if (at != null)
            {
                retval = at;
            }
            return retval;
        }


        /// <summary>
        /// The source store, set by OpenSourceDatabase and cleared and nulled by CleanUp.
        /// </summary>
        private AlfaModelSource ms;
        private AlfaDbDriverType driverType;
        private AlfaDatabase targetDb;
        /// <summary>
        /// Writer for the class table currently being filled, replaced for each class in
        /// WriteContents.
        /// </summary>
        private AlfaDbWriter instWriter;
        /// <summary>
        /// Writer for the relation table, shared across all classes for a whole run.
        /// </summary>
        private AlfaDbWriter relWriter;
        private TextWriter consoleOut;
        private string sourceAlias = "";
        private string mapFile = "";
        private string errorFile = "";
        private string configFile = "";
        private string connectString = "";
        /// <summary>
        /// Keys are class names and "Class:Property" strings, and values are aliases. The capacity
        /// of 2000 is only an initial size.
        /// </summary>
        private NameValueCollection namesMap = new NameValueCollection(2000);
        private bool bUseMapFile = true;
        /// <summary>
        /// Defaults to true, so text and string arrays are stored as blobs unless the config sets
        /// textAsBlob to false.
        /// </summary>
        private bool bWriteTextAsBlob = true;
        /// <summary>
        /// Generated once per exporter and passed when the target database object is created.
        /// </summary>
        private readonly string _appID = AlfaGuid.New();
        /// <summary>
        /// Data culture ids from the source store, used to build per-culture column names.
        /// </summary>
        private AlfaIntArray supCuls = new AlfaIntArray();
    }
}

/*
 * Holds the in-memory list of publication definitions and keeps it in step with the
 * ALFA_PUBLICATION_DEF table through an AlfaModelSource. The read methods replace the whole list
 * from the database, optionally filling caption and comments from the config-culture columns.
 * Editing methods change the list and set Changed flags, and RemovePublication queues the
 * references of stored publications. SaveIntoDatabase later writes changed or new definitions and
 * deletes the queued references in one in-memory transaction. Further helpers build unique names
 * for publications, templates, entries and parameters, walk the entry trees by template or
 * mapping, and merge another manager's publications into this one.
 */
using QuanoLix;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AlfaCore
{
    public class AlfaPublicationManager : IPublicationDesignManager, IPublicationRuntimeManager
    {
        /// <summary>
        /// The working list that every lookup, naming check and save walks; ReadFromDatabase and
        /// ReadFromDatabaseWithConfig replace it with a new array instead of clearing it.
        /// </summary>
        private AlfaPublicationDefArray publications = new AlfaPublicationDefArray();
        /// <summary>
        /// Stays null when the parameterless constructor is used, so any method that reads, saves
        /// or translates needs the constructor that takes a model source.
        /// </summary>
        private AlfaModelSource ms;

        /// <summary>
        /// References of stored publications waiting to be deleted by SaveIntoDatabase; only Clear
        /// empties it.
        /// </summary>
        private AlfaRefArray removedObjects;

        /// <summary>
        /// Used both as the class name for new instances and as the table name in the SQL text
        /// built below.
        /// </summary>
        public const string CLASS_NAME = "ALFA_PUBLICATION_DEF";

        public AlfaPublicationManager()
        {
            removedObjects = new AlfaRefArray();
        }

        public AlfaPublicationManager(AlfaModelSource aMS) : this()
        {
            ms = aMS;
        }

        /// <summary>
        /// Gets the MS.
        /// </summary>
        /// <value>The MS.</value>
        public AlfaModelSource MS => ms;

        /// <summary>
        /// Gets or sets a value indicating whether [web caption publication disabled].
        /// </summary>
        /// <value><c>true</c> if [web caption publication disabled]; otherwise, <c>false</c>.</value>
        public bool WebCaptionPublicationDisabled { get; set; }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            publications.Clear();
            removedObjects.Clear();
        }

        /// <summary>
        /// Determines whether this instance is empty.
        /// </summary>
        /// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
        public bool IsEmpty()
        {
            return publications.Count == 0;
        }

        /// <summary>
        /// Removes the configuration.
        /// </summary>
        public void RemoveConfiguration()
        {
            // Walks backwards because RemovePublication takes the item out of the list, which
            // would shift the later indices of a forward loop.
            for (int i = publications.Count - 1; i >= 0; i--)
            {
                AlfaPublicationDef publication = publications[i];
                if (publication.Accessibility == AlfaAccessibility.Local)
                {
                    RemovePublication(publication);
                }
            }
        }

        #region Database Support

        #region Read
        public AlfaPublicationDef GetPublicationDef(AlfaModelSource ms, string aName)
        {
            // The in-memory list is searched first, so a publication already loaded or added is
            // returned without touching the database.
            AlfaPublicationDef pub = publications.FindByName(aName);
            if (pub != null)
            {
                return pub;
            }
            // Only the XMLDEF column is read, and the row is matched on the NAME column.
            AlfaSql sql = new AlfaSql(CLASS_NAME, "XMLDEF");
            sql.Where = "NAME = '" + AlfaSql.GetSqlString(aName) + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                AlfaReference anyRef = ds[0].Reference;
                pub = new AlfaPublicationDef(anyRef);
                string aXmlDef = ds.GetString(0, "XMLDEF");
                // A row with empty XMLDEF still yields a publication with its reference, but that
                // publication gets no name and is not added to the list, so the next call queries
                // the database again.
                if (!string.IsNullOrEmpty(aXmlDef))
                {
                    XmlSerializableUtils.ReadXml(pub, "Publication", aXmlDef);
                    pub.Name = aName;
                    publications.Add(pub);
                }
            }
            return pub;
        }

        /// <summary>
        /// Adds the config texts to data set.
        /// </summary>
        /// <param name="aRef">a ref.</param>
        /// <param name="ms">The MS.</param>
        /// <param name="ds">The ds.</param>
        private static void AddConfigTextsToDataSet(AlfaModelSource ms, AlfaDataSet ds, AlfaReference aRef)
        {
            // Adds CAPTION_CFG and COMMENTS_CFG columns to ds and fills them from the
            // config-culture columns of the same table, matching rows by REFSTR; a null reference
            // loads every row.
            try
            {
                string tableName = CLASS_NAME;
                int iBaseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                int iConfigCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
                string sBaseCultureSuffix = string.Empty;
                // The column suffix is used only when the config culture is one of the data
                // cultures; otherwise the plain CAPTION and COMMENTS columns are read. For config
                // culture 10 among the data cultures the query reads CAPTION_10 and COMMENTS_10.
                if (ms.MultiCultureManager.DataCultures.Contains(iConfigCulture))
                {
                    sBaseCultureSuffix = sBaseCultureSuffix + "_" + iConfigCulture;
                }
                // The columns are added before the query runs, so they exist even when the query
                // fails and the exception is swallowed below.
                ds.AddColumn("CAPTION_CFG", AlfaValueType.String);
                ds.AddColumn("COMMENTS_CFG", AlfaValueType.String);
                string sqlText = string.Format("SELECT REFSTR, CAPTION{0} AS CAPTION_CFG, COMMENTS{0} AS COMMENTS_CFG FROM {1} ", sBaseCultureSuffix, tableName);
                if (!AlfaReference.IsNullOrEmpty(aRef))
                {
                    sqlText += " WHERE REFSTR = '" + aRef + "'";
                }
                AlfaDataSet dsTrans = ms.GetDataSetSql(sqlText);
                // Row references are set from REFSTR so that each translation row can be paired
                // with the ds row that has the same reference.
                dsTrans.SetRowReferenceFromColumn("REFSTR");
                for (int i = 0; i < dsTrans.Count; i++)
                {
                    AlfaReference dsRef = dsTrans[i].Reference;
                    // Rows of ds with no matching translation row, and empty translated texts,
                    // leave the new columns unset.
                    AlfaDataSetRow dsRow = ds.Rows.FindRowByReference(dsRef);
                    if (dsRow != null)
                    {
                        string sCaption = dsTrans.GetString(i, "CAPTION_CFG");
                        if (!string.IsNullOrEmpty(sCaption))
                        {
                            int iCaptionCfg = ds.GetColIndex("CAPTION_CFG");
                            if (iCaptionCfg > -1)
                            {
                                dsRow.Values[iCaptionCfg].Set(sCaption);
                            }
                        }
                        string sComments = dsTrans.GetString(i, "COMMENTS_CFG");
                        if (!string.IsNullOrEmpty(sComments))
                        {
                            int iComments = ds.GetColIndex("COMMENTS_CFG");
                            if (iComments > -1)
                            {
                                dsRow.Values[iComments].Set(sComments);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers continue with whatever config texts were
                // filled so far.
                LogHelper.WriteDebug(LogSubjects.Debug, Tr.Translate("Error reading publication configuration texts"), ex, false);
            }
        }

        /// <summary>
        /// Copies caption and comment texts into the config-culture columns, reloads the
        /// publications with those texts and saves them back. It returns an empty string on success
        /// or the logged error message on failure.
        /// </summary>
        public string UpdateConfigTexts(AlfaMMCulture fromCulture = null)
        {
            string sRb = "";
            try
            {
                if (fromCulture != null)
                {
                    int iBaseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                    int iConfigCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
                    // Nothing is copied when the source culture already is the config culture.
                    if (fromCulture.BaseCulture != iConfigCulture)
                    {
                        string sConfigCultureSuffix = "_" + iConfigCulture;
                        string sFullMode = "";
                        // The base culture is stored in the unsuffixed columns, so it needs no
                        // suffix. With base 9, config 10 and fromCulture 9 the statement is "SET
                        // CAPTION_10 = CAPTION, COMMENTS_10 = COMMENTS"; with fromCulture 12 it
                        // copies CAPTION_12 and COMMENTS_12.
                        if (fromCulture.BaseCulture != iBaseCulture)
                        {
                            sFullMode = "_" + fromCulture.BaseCulture;
                        }

                        // The UPDATE has no WHERE clause, so it rewrites these columns for every
                        // publication row.
                        string ncQuery = $"UPDATE ALFA_PUBLICATION_DEF SET CAPTION{sConfigCultureSuffix} = CAPTION{sFullMode}, COMMENTS{sConfigCultureSuffix} = COMMENTS{sFullMode} ";
                        ms.ExecuteNativeSqlDirect(ncQuery);
                    }
                }
                // With public-only mode, only publications that are Local and Hidden pick up the
                // config texts on reload and are marked Changed here, so only they are written
                // back by SaveIntoDatabase.
                bool bPublicOnly = true;
                ReadFromDatabaseWithConfig(bPublicOnly);
                for (int i = 0; i < Publications.Count; i++)
                {
                    AlfaPublicationDef def = Publications[i];
                    if (!bPublicOnly || (def.Accessibility == AlfaAccessibility.Local && def.Visibility == Visibility.Hidden))
                    {
                        def.Changed = true;
                    }
                }
                SaveIntoDatabase();
            }
            catch (Exception ex)
            {
                sRb = string.Format(Tr.Translate("Error Updating {0} Configuration Texts '{1}'"), "AlfaPublicationDef", ex.Message);
                LogHelper.WriteDebug(LogSubjects.Debug, sRb, ex, false);
            }
            // An empty string means success; callers tell failure apart by a non-empty message.
            return sRb;
        }

        /// <summary>
        /// Reads from database.
        /// </summary>
        public void ReadFromDatabase()
        {
            // Builds a fresh array from every row, ordered by NAME in the query and sorted again
            // after loading; publications that were never saved are dropped, and removedObjects is
            // left as it is.
            publications = new AlfaPublicationDefArray();

            AlfaSql sql = new AlfaSql(CLASS_NAME, "REFSTR,NAME,COMMENTS,XMLDEF", "NAME");
            AlfaDataSet ds = ms.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                AlfaReference anyRef = row.GetReference(ds.GetColIndex("REFSTR"));
                AlfaPublicationDef pub = new AlfaPublicationDef(anyRef);
                string aXmlDef = row.GetString(ds.GetColIndex("XMLDEF"), true);
                if (!string.IsNullOrEmpty(aXmlDef))
                {
                    XmlSerializableUtils.ReadXml(pub, "Publication", aXmlDef);
                }
                publications.Add(pub);
            }
            // The list is re-sorted with the array's own ordering after all rows are added.
            publications.Sort();
        }

        public void ReadFromDatabaseWithConfig(bool bOnlyPublic)
        {
            publications = new AlfaPublicationDefArray();

            AlfaSql sql = new AlfaSql(CLASS_NAME, "REFSTR,NAME,COMMENTS,XMLDEF", "NAME");
            AlfaDataSet ds = ms.GetDataSet(sql);

            // Passing null loads the config texts for all rows at once instead of one query per
            // publication.
            AddConfigTextsToDataSet(ms, ds, null);

            for (int i = 0; i < ds.Count; i++)
            {
                var row = ds[i];
                AlfaReference anyRef = row.GetReference(ds.GetColIndex("REFSTR"));
                AlfaPublicationDef pub = new AlfaPublicationDef(anyRef);
                string aXmlDef = row.GetString(ds.GetColIndex("XMLDEF"), true);
                if (!string.IsNullOrEmpty(aXmlDef))
                {
                    XmlSerializableUtils.ReadXml(pub, "Publication", aXmlDef);
                }
                // The config texts replace the XML comments and caption for all publications when
                // bOnlyPublic is false, and only for Local and Hidden ones when it is true.
                if (!bOnlyPublic || (pub.Accessibility == AlfaAccessibility.Local && pub.Visibility == Visibility.Hidden))
                {
                    pub.Comments = ds.GetString(i, "COMMENTS_CFG");
                    pub.CaptionRealValue = ds.GetString(i, "CAPTION_CFG");
                }
                publications.Add(pub);
            }

            publications.Sort();
        }
        #endregion

        /// <summary>
        /// Gets the publications.
        /// </summary>
        /// <value>The publications.</value>
        public AlfaPublicationDefArray Publications
        {
            get { return publications; }
        }

        /// <summary>
        /// Saves into database.
        /// </summary>
        /// <param name="bTranslate">if set to <c>true</c> [b translate].</param>
        public void SaveIntoDatabase(bool bTranslate = false)
        {
            // A transaction is opened and ended here only when none is active, so a caller's open
            // transaction stays in the caller's control.
            bool bStartTransaction = !ms.InTransaction();
            if (bStartTransaction)
            {
                ms.StartInMemoryTransaction(true);
            }
            bool bCommit = false;
            try
            {
                for (int i = 0; i < publications.Count; i++)
                {
                    AlfaPublicationDef publication = publications[i];
                    // A publication with an empty reference has never been stored, so it gets a
                    // new instance even if Changed is false.
                    if (publication.Changed || publication.Reference.IsEmpty)
                    {
                        AlfaMMChangesTracker.LogObjectChanged(publication);
                        AlfaInstance instPub = null;
                        if (publication.Reference.IsEmpty)
                        {
                            instPub = ms.Context.CreateInstance(CLASS_NAME);
                        }
                        else
                        {
                            instPub = ms.GetInstanceForUpdate(publication.Reference);
                        }
                        publication.PutIntoInstance(instPub);
                        if (bTranslate)
                        {
                            Translate(ms, publication, instPub);
                        }
                        bCommit = true;
                    }
                }
                // Each queued reference is deleted on every save, since the queue is not emptied
                // here.
                for (int i = 0; i < removedObjects.Count; i++)
                {
                    AlfaReference anyRef = removedObjects[i];
                    ms.Context.DeleteInstance(anyRef);
                    bCommit = true;
                }
            }
            finally
            {
                // bCommit is true once at least one instance was written or deleted, and that
                // value decides whether the transaction is committed.
                if (bStartTransaction)
                {
                    ms.EndInMemoryTransaction(bCommit);
                }
            }
            // Changed flags are reset only when something was written; when nothing needed saving
            // the loop is skipped.
            if (bCommit)
            {
                for (int i = 0; i < publications.Count; i++)
                {
                    publications[i].Changed = false;
                }
            }
        }
        #endregion

        #region XML Support

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Each publication writes its own element inside one AlfaPublicationManager root
            // element, in list order.
            xmlWriter.WriteStartElement("AlfaPublicationManager");
            for (int i = 0; i < publications.Count; i++)
            {
                publications[i].WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        public void WriteXml(string aFileName)
        {
            AlfaXmlWriter xmlWriter = null;
            try
            {
                // The file is opened as UTF-8, and the finally block closes the writer even when
                // writing throws.
                xmlWriter = new AlfaXmlWriter(aFileName, Encoding.UTF8);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteBriritorComment();
                WriteXml(xmlWriter);
                xmlWriter.WriteEndDocument();
            }
            finally
            {
                xmlWriter?.Close();
            }
        }
        #endregion

        #region IPublicationDesignManager Members
        /// <summary>
        /// Adds the publication.
        /// </summary>
        /// <returns></returns>
        public AlfaPublicationDef AddPublication()
        {
            // The new publication has an empty reference, so the next SaveIntoDatabase creates a
            // row for it even without Changed being set.
            AlfaPublicationDef publication = new AlfaPublicationDef();
            publication.Name = GetUniquePublicationName(publication);
            publications.Add(publication);
            return publication;
        }
        
        /// <summary>
        /// Gets the name of the unique template.
        /// </summary>
        /// <param name="aParentPublication">a parent publication.</param>
        /// <param name="aTemplate">a template.</param>
        /// <returns></returns>
        public string GetUniqueTemplateName(AlfaPublicationDef aParentPublication, AlfaPublicationTemplateInfo aTemplate)
        {
            return GetUniqueTemplateName(aParentPublication, aTemplate, aTemplate.Name);
        }

        /// <summary>
        /// Gets the name of the unique template.
        /// </summary>
        /// <param name="aParentPublication">a parent publication.</param>
        /// <param name="aTemplate">a template.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns></returns>
        public string GetUniqueTemplateName(AlfaPublicationDef aParentPublication, AlfaPublicationTemplateInfo aTemplate,
            string aNewName)
        {
            // Adds " - n" to the requested name until no template of the parent has that name.
            // With "Main" and "Main - 1" taken, the result is "Main - 2". aTemplate is not
            // excluded, so a name held by any template of the parent, including aTemplate, counts
            // as taken.
            int counter = 0;
            string newName = aNewName;
            while (true)
            {
                if (counter > 0)
                {
                    newName = string.Format("{0} - {1}", aNewName, counter);
                }
                // The lookup goes through the template collection's GetByName.
                AlfaPublicationTemplateInfo tInfoAux = aParentPublication.Templates.GetByName(newName);
                if (tInfoAux == null)
                {
                    break;
                }
                counter++;
            }
            return newName;
        }

        /// <summary>
        /// Determines whether [is template name unique] [the specified a parent publication].
        /// </summary>
        /// <param name="aParentPublication">a parent publication.</param>
        /// <param name="aTemplate">a template.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns><c>true</c> if [is template name unique] [the specified a parent publication]; otherwise, <c>false</c>.</returns>
        public bool IsTemplateNameUnique(AlfaPublicationDef aParentPublication, 
            AlfaPublicationTemplateInfo aTemplate, string aNewName)
        {
            string sUnique = GetUniqueTemplateName(aParentPublication, aTemplate, aNewName);
            if (aNewName == sUnique)
            {
                return true;
            }
            return false;
        }

        public string GetUniquePublicationName(AlfaPublicationDef aReferencePublication)
        {
            return GetUniquePublicationName(aReferencePublication, aReferencePublication.Name);
        }

        /// <summary>
        /// Gets the name of the unique publication.
        /// </summary>
        /// <param name="aReferencePublication">a reference publication.</param>
        /// <returns></returns>
        public string GetUniquePublicationName(AlfaPublicationDef aReferencePublication, string aNewName)
        {
            // Adds "_n" until no other publication has the name, compared case-insensitively with
            // invariant rules. With "Report" and "report_1" taken, "Report" becomes "Report_2".
            int counter = 0;
            string uniqueName = aNewName;
            while (true)
            {
                if (counter > 0)
                {
                    uniqueName = aNewName + "_" + counter;
                }
                bool bFound = false;
                for (int j = 0; j < publications.Count; j++)
                {
                    AlfaPublicationDef publication = publications[j];
                    // The reference publication is skipped, so a publication keeps its current
                    // name when it is checked against itself.
                    if (publication != aReferencePublication &&
                        publication.Name.Equals(uniqueName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    break;
                }
                counter++;
            }
            return uniqueName;
        }

        /// <summary>
        /// Determines whether [is publication name unique] [the specified a reference publication].
        /// </summary>
        /// <param name="aReferencePublication">a reference publication.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns><c>true</c> if [is publication name unique] [the specified a reference publication]; otherwise, <c>false</c>.</returns>
        public bool IsPublicationNameUnique(AlfaPublicationDef aReferencePublication, string aNewName)
        {
            string sUnique = GetUniquePublicationName(aReferencePublication, aNewName);
            if (aNewName == sUnique)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the name of the unique publication entry.
        /// </summary>
        /// <param name="aReferenceEntry">a reference entry.</param>
        /// <returns></returns>
        public string GetUniquePublicationEntryName(AlfaPublicationEntry aReferenceEntry)
        {
            return GetUniquePublicationEntryName(aReferenceEntry, aReferenceEntry.Name);
        }

        /// <summary>
        /// Gets the name of the unique publication entry.
        /// </summary>
        /// <param name="aReferenceEntry">a reference entry.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns></returns>
        public string GetUniquePublicationEntryName(AlfaPublicationEntry aReferenceEntry, string aNewName)
        {
            // Entry names must be unique across the whole publication that owns the entry, not
            // only among its siblings, so an entry without a top parent cannot be checked and
            // throws.
            AlfaPublicationDef publication = aReferenceEntry.TopParent;
            if (publication == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("The publication entry {0} has no information about a parent publication."), aReferenceEntry.Name));
            }
            // The dictionary holds the upper-cased names of all other entries of the publication;
            // for duplicate names the first entry found is kept.
            AlfaPublicationEntryArray entryArray = publication.GetAllNodes();
            Dictionary<string, AlfaPublicationEntry> dict = new Dictionary<string, AlfaPublicationEntry>();
            foreach (AlfaPublicationEntry item in entryArray)
            {
                if (item == aReferenceEntry)
                {
                    continue;
                }
                else
                {
                    // Upper-casing with invariant rules makes the check case-insensitive, so
                    // "Total" and "TOTAL" collide.
                    string key = item.Name.ToUpperInvariant();
                    if (dict.TryGetValue(key, out AlfaPublicationEntry value) == false)
                    {
                        dict.Add(key, item);
                    }
                }
            }
            // Tries the plain name first and then "name - 1", "name - 2" and so on. With "Sales"
            // and "Sales - 1" taken, the result is "Sales - 2".
            int counter = 0;
            string newName = aNewName;
            while (true)
            {
                if (counter > 0)
                {
                    newName = string.Format("{0} - {1}", aNewName, counter.ToString(CultureInfo.InvariantCulture));
                }
                if (dict.TryGetValue(newName.ToUpperInvariant(), out AlfaPublicationEntry value) == false)
                {
                    return newName;
                }
                counter++;
            }
        }

        /// <summary>
        /// Same suffix search as the public overload, but against a dictionary the caller builds
        /// once and grows, so many entries can be named without rebuilding it.
        /// </summary>
        private string GetUniquePublicationEntryName(AlfaPublicationEntry aReferenceEntry, string aNewName, Dictionary<string, AlfaPublicationEntry> dict)
        {
            int counter = 0;
            string newName = aNewName;
            while (true)
            {
                if (counter > 0)
                {
                    newName = string.Format("{0} - {1}", aNewName, counter.ToString(CultureInfo.InvariantCulture));
                }
                if (dict.TryGetValue(newName.ToUpperInvariant(), out AlfaPublicationEntry value) == false)
                {
                    return newName;
                }
                counter++;
            }
        }

        /// <summary>
        /// Unlike the public overload, no entry is skipped here; every node returned by GetAllNodes
        /// contributes its name.
        /// </summary>
        private Dictionary<string, AlfaPublicationEntry> CreateEntryDictionary(AlfaPublicationDef aPublication)
        {
            AlfaPublicationEntryArray entryArray = aPublication.GetAllNodes();
            Dictionary<string, AlfaPublicationEntry> dict = new Dictionary<string, AlfaPublicationEntry>();
            foreach (AlfaPublicationEntry item in entryArray)
            {
                string key = item.Name.ToUpperInvariant();
                if (dict.TryGetValue(key, out AlfaPublicationEntry value) == false)
                {
                    dict.Add(key, item);
                }
            }

            return dict;
        }

        /// <summary>
        /// Ensures that entry names, cascade from aReferenceEntry, are unique regarding the rest of the publication entries
        /// </summary>
        /// <param name="aPublication"></param>
        /// <param name="aReferenceEntry"></param>
        /// <returns></returns>
        public void EnsureEntryNames(AlfaPublicationDef aPublication, AlfaPublicationEntry aReferenceEntry)
        {
            // The dictionary starts with the names of all entries of aPublication. Each entry
            // collected from the aReferenceEntry subtree is then renamed against it and its final
            // name added. Later entries in the subtree therefore also avoid names given earlier in
            // the same pass.
            Dictionary<string, AlfaPublicationEntry> dict = CreateEntryDictionary(aPublication);
            AlfaPublicationEntryArray entryArray = new AlfaPublicationEntryArray(null);
            aReferenceEntry.GetAllNodes(entryArray);
            foreach (AlfaPublicationEntry e in entryArray)
            {
                // An entry of the subtree that is already among aPublication's nodes finds its own
                // name in the dictionary and so receives a suffix.
                e.Name = GetUniquePublicationEntryName(e, e.Name, dict);
                // The name was just found free, so this Add does not hit an existing key.
                dict.Add(e.Name.ToUpperInvariant(), e);
            }
        }

        /// <summary>
        /// Determines whether [is publication entry name unique] [the specified a reference entry].
        /// </summary>
        /// <param name="aReferenceEntry">a reference entry.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns><c>true</c> if [is publication entry name unique] [the specified a reference entry]; otherwise, <c>false</c>.</returns>
        public bool IsPublicationEntryNameUnique(AlfaPublicationEntry aReferenceEntry, string aNewName)
        {
            string sUnique = GetUniquePublicationEntryName(aReferenceEntry, aNewName);
            if (aNewName == sUnique)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the name of the unique parameter.
        /// </summary>
        /// <param name="aPublicationInfo">a publication info.</param>
        /// <param name="anEntryItself">an entry itself.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns></returns>
        public string GetUniqueParameterName(AlfaPublicationDef aPublicationInfo, AlfaPublicationEntry anEntryItself, string aNewName)
        {
            // Appends a bare counter with no separator. If "Price" is used by another entry, the
            // first pass finds it taken at counter 0, and the next pass tries "Price1", then
            // "Price2" and so on. A free name is returned unchanged.
            int counter = 0;
            string uniqueName = aNewName;
            while (true)
            {
                // The requested name is checked again at the start of each pass before the counter
                // variant is tried.
                if (!DoesParamterNameExist(aPublicationInfo.Nodes, anEntryItself, aNewName))
                {
                    break;
                }
                if (counter > 0)
                {
                    uniqueName = string.Format("{0}{1}", aNewName, counter);
                }
                if (!DoesParamterNameExist(aPublicationInfo.Nodes, anEntryItself, uniqueName))
                {
                    break;
                }
                counter++;
            }
            return uniqueName;
        }

        /// <summary>
        /// Does the paramter name exist.
        /// </summary>
        /// <param name="anEntryArray">an entry array.</param>
        /// <param name="anEntryItself">an entry itself.</param>
        /// <param name="aName">a name.</param>
        /// <returns></returns>
        private bool DoesParamterNameExist(AlfaPublicationEntryArray anEntryArray, AlfaPublicationEntry anEntryItself, string aName)
        {
            bool bExist = false;
            for (int i = 0; i < anEntryArray.Count; i++)
            {
                AlfaPublicationEntry entry = anEntryArray[i];
                // Parameter names compare case-insensitively with invariant rules, and
                // anEntryItself is skipped so an entry does not collide with its own parameter
                // name.
                if (entry != anEntryItself && entry.ParameterName.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
                {
                    bExist = true;
                    break;
                }
                // The search goes depth-first into every entry's children, including those of
                // anEntryItself, and stops at the first match.
                bExist = DoesParamterNameExist(entry.Nodes, anEntryItself, aName);
                if (bExist)
                {
                    break;
                }
            }
            return bExist;
        }

        /// <summary>
        /// Determines whether [is parameter name unique] [the specified a publication info].
        /// </summary>
        /// <param name="aPublicationInfo">a publication info.</param>
        /// <param name="anEntryItself">an entry itself.</param>
        /// <param name="aNewName">a new name.</param>
        /// <returns><c>true</c> if [is parameter name unique] [the specified a publication info]; otherwise, <c>false</c>.</returns>
        public bool IsParameterNameUnique(AlfaPublicationDef aPublicationInfo, AlfaPublicationEntry anEntryItself, string aNewName)
        {
            string sUnique = GetUniqueParameterName(aPublicationInfo, anEntryItself, aNewName);
            if (aNewName == sUnique)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the publication.
        /// </summary>
        /// <param name="aPublication">a publication.</param>
        public void RemovePublication(AlfaPublicationDef aPublication)
        {
            // The publication leaves the list at once; if it was never stored there is nothing to
            // delete later.
            publications.Remove(aPublication);
            // The Contains check keeps a reference from being queued, and its deletion logged,
            // twice when the same publication is removed again.
            if (!aPublication.Reference.IsEmpty && !removedObjects.Contains(aPublication.Reference))
            {
                removedObjects.Add(aPublication.Reference);
                AlfaMMChangesTracker.LogObjectDeleted(aPublication);
            }
        }

        /// <summary>
        /// Removes the template associations.
        /// </summary>
        /// <param name="aTemplateInfo">a template info.</param>
        /// <param name="bRemoveTemplateFromPublication">if set to <c>true</c> [b remove template from publication].</param>
        public void RemoveTemplateAssociations(AlfaPublicationTemplateInfo aTemplateInfo, bool bRemoveTemplateFromPublication)
        {
            for (int i = 0; i < publications.Count; i++)
            {
                AlfaPublicationDef publication = publications[i];
                // Only publications that hold the template are searched, since entries elsewhere
                // cannot point to it.
                if (publication.Templates[aTemplateInfo.Guid] != null)
                {
                    // Entries are cleared before the template itself is removed, and the entries
                    // are cleared even when bRemoveTemplateFromPublication is false.
                    RemoveTemplateAssociationsFromEntries(aTemplateInfo, publication.Nodes);
                    if (bRemoveTemplateFromPublication)
                    {
                        publication.Templates.Remove(aTemplateInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the template associations from entries.
        /// </summary>
        /// <param name="aTemplateInfo">a template info.</param>
        /// <param name="anEntryArray">an entry array.</param>
        private void RemoveTemplateAssociationsFromEntries(AlfaPublicationTemplateInfo aTemplateInfo, AlfaPublicationEntryArray anEntryArray)
        {
            for (int i = 0; i < anEntryArray.Count; i++)
            {
                AlfaPublicationEntry entry = anEntryArray[i];
                // The template's GUID is what links an entry to it, so matching is by GUID and not
                // by name.
                if (entry.TemplateGuid.Equals(aTemplateInfo.Guid))
                {
                    entry.ClearTemplate();
                }
                // Recursion goes into the children of every entry, whether or not that entry
                // matched.
                RemoveTemplateAssociationsFromEntries(aTemplateInfo, entry.Nodes);
            }
        }

        /// <summary>
        /// Gets the template by GUID.
        /// </summary>
        /// <param name="aGuid">a GUID.</param>
        /// <returns></returns>
        public AlfaPublicationTemplateInfo GetTemplateByGuid(string aGuid)
        {
            AlfaPublicationTemplateInfo tInfoFound = null;
            for (int i = 0; i < publications.Count; i++)
            {
                // Returns the first template with this GUID in list order, or null when no
                // publication holds it.
                AlfaPublicationTemplateInfo tInfo = publications[i].Templates[aGuid];
                if (tInfo != null)
                {
                    tInfoFound = tInfo;
                    break;
                }
            }
            return tInfoFound;
        }

        /// <summary>
        /// Gets the publication entries by template.
        /// </summary>
        /// <param name="tInfo">a t info.</param>
        /// <returns></returns>
        public AlfaPublicationEntryArray GetPublicationEntriesByTemplate(AlfaPublicationTemplateInfo tInfo)
        {
            AlfaPublicationEntryArray entryArray = new AlfaPublicationEntryArray(null);
            for (int i = 0; i < publications.Count; i++)
            {
                AlfaPublicationDef publication = publications[i];
                AlfaPublicationEntryArray entryArray2 = GetPublicationEntriesByTemplate(tInfo, publication.Nodes);
                entryArray.AddRange(entryArray2);
            }
            return entryArray;
        }

        /// <summary>
        /// Gets the publication entries by template.
        /// </summary>
        /// <param name="tInfo">a t info.</param>
        /// <param name="anEntryArray">an entry array.</param>
        /// <returns></returns>
        private AlfaPublicationEntryArray GetPublicationEntriesByTemplate(AlfaPublicationTemplateInfo tInfo, AlfaPublicationEntryArray anEntryArray)
        {
            AlfaPublicationEntryArray entryArray = new AlfaPublicationEntryArray(null);
            for (int i = 0; i < anEntryArray.Count; i++)
            {
                AlfaPublicationEntry entry = anEntryArray[i];
                // Entries are gathered in pre-order, so a matching parent comes before its
                // matching descendants, and the results of all publications are joined in list
                // order.
                if (entry.TemplateGuid.Equals(tInfo.Guid))
                {
                    entryArray.Add(entry);
                }
                AlfaPublicationEntryArray entryArray2 = GetPublicationEntriesByTemplate(tInfo, entry.Nodes);
                entryArray.AddRange(entryArray2);
            }
            return entryArray;
        }

        /// <summary>
        /// Gets the parent entry.
        /// </summary>
        /// <param name="aMappingInfo">a mapping info.</param>
        /// <returns></returns>
        public AlfaPublicationEntry GetParentEntry(AlfaMappingInfo aMappingInfo)
        {
            AlfaPublicationEntry parentEntry = null;
            for (int i = 0; i < publications.Count; i++)
            {
                IAlfaPublicationNode publication = publications[i];
                parentEntry = GetParentEntry(aMappingInfo, publication);
                if (parentEntry != null)
                {
                    break;
                }
            }
            return parentEntry;
        }

        /// <summary>
        /// Gets the parent entry.
        /// </summary>
        /// <param name="aMappingInfo">a mapping info.</param>
        /// <param name="aParent">a parent.</param>
        /// <returns></returns>
        private AlfaPublicationEntry GetParentEntry(AlfaMappingInfo aMappingInfo, IAlfaPublicationNode aParent)
        {
            AlfaPublicationEntry parentEntry = null;
            for (int i = 0; i < aParent.Nodes.Count; i++)
            {
                AlfaPublicationEntry entry = aParent.Nodes[i];
                // Entries with null Mappings are passed over without error, but their children are
                // still searched.
                if (entry.Mappings != null && entry.Mappings.Contains(aMappingInfo))
                {
                    parentEntry = entry;
                    break;
                }
                // Depth-first, so the result is the first entry in list and tree order whose
                // Mappings contain the mapping, or null when none does.
                parentEntry = GetParentEntry(aMappingInfo, entry);
                if (parentEntry != null)
                {
                    break;
                }
            }
            return parentEntry;
        }

        /// <summary>
        /// Merges the content.
        /// </summary>
        /// <param name="aSrcManager">a SRC manager.</param>
        /// <param name="bReplace">if set to <c>true</c> [b replace].</param>
        /// <param name="bStandard">if set to <c>true</c> [b standard].</param>
        public void MergeContent(AlfaPublicationManager aSrcManager, bool bReplace, bool bStandard)
        {
            AlfaPublicationDefArray srcPublications = aSrcManager.Publications;
            for (int i = 0; i < srcPublications.Count; i++)
            {
                AlfaPublicationDef srcPublication = srcPublications[i];
                // Source and destination publications are matched by name, using the array's
                // FindByName.
                AlfaPublicationDef dstPublication = Publications.FindByName(srcPublication.Name);
                if (dstPublication == null)
                {
                    // A publication missing from this manager is copied in only for a standard
                    // merge or when the source is public; anything else is skipped.
                    if (bStandard || AccessibilityUtils.IsPublic(srcPublication))
                    {
                        dstPublication = new AlfaPublicationDef();
                        XmlSerializableUtils.Copy(srcPublication, "Publication", dstPublication);
                        dstPublication.Changed = true;
                        Publications.Add(dstPublication);
                    }
                    continue;
                }
                // A standard merge overwrites every publication with the same name, whatever its
                // accessibility.
                if (bStandard)
                {
                    XmlSerializableUtils.Copy(srcPublication, "Publication", dstPublication);
                    dstPublication.Changed = true;
                    continue;
                }
                // Otherwise a destination publication is overwritten only when it is Local and the
                // source is public.
                if (dstPublication.Accessibility == AlfaAccessibility.Local &&
                    AccessibilityUtils.IsPublic(srcPublication))
                {
                    XmlSerializableUtils.Copy(srcPublication, "Publication", dstPublication);
                    dstPublication.Changed = true;
                }
            }
            // With bReplace, publications that the source does not have are removed. A standard
            // merge removes the non-public ones, and a non-standard merge removes the public ones.
            if (bReplace)
            {
                // Walks backwards so RemoveAt does not shift the indices still to be visited.
                for (int i = Publications.Count - 1; i >= 0; i--)
                {
                    AlfaPublicationDef dstPublication = Publications[i];
                    if (srcPublications.FindByName(dstPublication.Name) == null)
                    {
                        if ((bStandard && !AccessibilityUtils.IsPublic(dstPublication)) ||
                            (!bStandard && AccessibilityUtils.IsPublic(dstPublication)))
                        {
                            // RemovePublication then queues the reference for deletion when the
                            // publication was stored.
                            Publications.RemoveAt(i);
                            RemovePublication(dstPublication);
                        }
                    }
                }
            }
        }

        public bool SaveIntoDatabase(AlfaPublicationDef aPublication, bool bTranslate)
        {
            // This overload tests GetActiveTransaction instead of InTransaction to decide whether
            // it owns the transaction.
            bool bStartTransaction = ms.GetActiveTransaction() == null;
            if (bStartTransaction)
            {
                ms.StartInMemoryTransaction(true);
            }
            bool bCommit = false;
            try
            {
                AlfaMMChangesTracker.LogObjectChanged(aPublication);
                AlfaInstance instPub = null;
                if (!aPublication.Reference.IsEmpty)
                {
                    instPub = ms.GetInstanceForUpdate(aPublication.Reference);
                }
                else
                {
                    instPub = ms.Context.CreateInstance(CLASS_NAME);
                }
                aPublication.PutIntoInstance(instPub);
                if (bTranslate)
                {
                    AlfaPublicationManager.Translate(ms, aPublication, instPub);
                }
                // Reaching this point means the publication was written; if PutIntoInstance or
                // Translate throws, bCommit stays false and an owned transaction is ended without
                // commit.
                bCommit = true;
            }
            finally
            {
                if (bStartTransaction)
                {
                    ms.EndInMemoryTransaction(bCommit);
                }
            }
            if (bCommit)
            {
                aPublication.Changed = false;
            }
            return bCommit;
        }

        /// <summary>
        /// Writes the caption and comments of the publication into the per-culture translation
        /// fields of the instance. Under a condition on the base culture, it also writes them into
        /// the plain columns.
        /// </summary>
        public static void Translate(AlfaModelSource ms, AlfaPublicationDef aPublication, AlfaInstance anInst)
        {
            AlfaIntArray aCultures = ms.MultiCultureManager.DataCultures;
            int iBaseCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
            int iConfigCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
            for (int i = 0; i < aCultures.Count; i++)
            {
                string aRb = Tr.TranslateMM(aPublication.Comments, aCultures[i]);
                // A culture gets a translation value when the translated text differs from the
                // stored one, when it is the config culture, or when UpdateStandardText asks for
                // it. An untranslated text is therefore still written for the config culture.
                if (aRb != aPublication.Comments || aCultures[i] == iConfigCulture || AlfaMultiCultureManager.UpdateStandardText(aCultures[i], aPublication))
                {
                    anInst.PutValueTranslation("COMMENTS", aRb, aCultures[i]);
                }
                aRb = Tr.TranslateMM(aPublication.Caption, aCultures[i]);
                if (aRb != aPublication.Caption || aCultures[i] == iConfigCulture || AlfaMultiCultureManager.UpdateStandardText(aCultures[i], aPublication))
                {
                    anInst.PutValueTranslation("CAPTION", aRb, aCultures[i]);
                }
            }
            // The plain columns are written from the base-culture translation only when this
            // condition holds; otherwise they keep what PutIntoInstance put there.
            if (iBaseCulture != iConfigCulture && iBaseCulture != 127 || AlfaMultiCultureManager.UpdateStandardText(iBaseCulture, aPublication, false))
            {
                string sVal = Tr.TranslateMM(aPublication.Comments, iBaseCulture);
                // An empty translation clears the column instead of storing an empty string.
                if (!string.IsNullOrEmpty(sVal))
                {
                    anInst.PutValue("COMMENTS", sVal);
                }
                else
                {
                    anInst.ClearValue("COMMENTS");
                }
                sVal = Tr.TranslateMM(aPublication.Caption, iBaseCulture);
                if (!string.IsNullOrEmpty(sVal))
                {
                    anInst.PutValue("CAPTION", sVal);
                    // Caption is the last value handled, so this return only skips the ClearValue
                    // for a non-empty caption.
                    return;
                }
                anInst.ClearValue("CAPTION");
            }
        }

        /// <summary>
        /// Gets the publication groups.
        /// </summary>
        /// <returns></returns>
        public AlfaStrArray GetPublicationGroups()
        {
            // Collects the non-empty Group values of the publications, in list order, through
            // AlfaStrArray.Adjoin.
            AlfaStrArray groups = new AlfaStrArray();
            for (int i = 0; i < publications.Count; i++)
            {
                string sGroup = publications[i].Group;
                if (!string.IsNullOrEmpty(sGroup))
                {
                    groups.Adjoin(sGroup);
                }
            }
            return groups;
        }

        public AlfaRefArray RemovedObjects => removedObjects;

        public void ChangeObject(object anObj)
        {
            if (anObj == null)
            {
                return;
            }
            // Only publication definitions are marked; null and objects of any other type are
            // ignored.
            if (anObj is AlfaPublicationDef)
            {
                (anObj as AlfaPublicationDef).Changed = true;
                (anObj as AlfaPublicationDef).TechInfo.ChangeTechInfo();
                return;
            }
        }

        #endregion
    }
}

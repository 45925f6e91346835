using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore.ContentAreaRepository
{
    /// <summary>
    /// Class used to manage things related to Expand Content areas
    /// </summary>
    public partial class CA_ExpandCustomizationManager
    {
        #region Data

        /// <summary>
        /// The model source used by the manager
        /// </summary>
        private AlfaModelSource _ms;

        /// <summary>
        /// Separator used between an entry type and its name
        /// </summary>
        public static string layout_entry_type_name_separator = "_";

        /// <summary>
        /// Separator used between entries, types and configs
        /// </summary>
        public static string layout_entry_parts_separator = "__";

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor: takes as input the Model Source to use
        /// </summary>
        /// <param name="ms">Model source</param>
        public CA_ExpandCustomizationManager(AlfaModelSource ms) {
            _ms = ms;
        }

        #endregion

        #region Public Methods

        #region Support for the migration between versions of the content areas

        /// <summary>
        ///     This method is used to replace the LastUpdateVersion string from saved user settings.
        ///     This way we mark them as being migrated from a previous implementation of content areas for their harmonization with Expand.
        /// </summary>
        public void MarkUserSettingsToAdaptForHarmonizeCA() {
            // Each row that holds a LastUpdateVersion property gets an AdaptForHarmonizeMigration
            // flag inserted just before it, by plain text replacement. Rows without that property
            // text are left untouched. Rows with a null OWNER, the default definitions, are
            // excluded.
            string sqlCmd = 
                "UPDATE ALFA_CONTENTAREA_USAGE \r\n" +
                 "SET CONTENT = REPLACE(CONTENT,'\"LastUpdateVersion\":',' \"AdaptForHarmonizeMigration\": true, \"LastUpdateVersion\":') \r\n" +
                 "WHERE CONTENT IS NOT NULL \r\n" +
                 "AND OWNER IS NOT NULL";

            // Running this twice inserts the flag twice into the same JSON text, because the
            // REPLACE matches the property name again on each run.
            _ms.ExecuteNativeSqlDirect(sqlCmd, true);
        }

        /// <summary>
        /// This method is used to give appropriate statuses to entries that were added / removed 
        ///     between CA versions
        /// </summary>
        /// <param name="instRef">Reference of the content area definition</param>
        /// <param name="ovBaseDef">Old content area definition</param>
        /// <returns>Tuple containing new CA definition and a bool that tells us if we actually changed something.</returns>
        public (ObjectViewBaseDef, bool) MigrateUserContentAreaSettings(AlfaReference instRef, ObjectViewBaseDef ovBaseDef) {
            // Any exception is logged at debug level and swallowed. The caller then receives the
            // input definition unchanged, flagged as migrated, with false.
            try {
                bool bSomethingChanged = false;

                if (!AlfaReference.IsNullOrEmpty(instRef)) {
                    if (ovBaseDef is AlfaObjectViewDef oldCADef) {
                        // The current definition is looked up by name. If no definition has this
                        // name, newCaDef is null and reading its Entries throws, which lands in
                        // the catch below.
                        AlfaObjectViewDef newCaDef = _ms.ViewManager.ObjectViews.FindByName(oldCADef.Name);

                        // Only entries of the stored user definition are visited. Entries that
                        // exist only in the current definition are not handled here.
                        for (int i = 0; i < oldCADef.Entries.Count; i++) {
                            // FindEntry matches pages by type, name and parameter, and other
                            // entries by type, name and config name. An entry is treated as
                            // user-made only when none of those match.
                            AlfaViewEntry newEntry = FindEntry(newCaDef.Entries, oldCADef.Entries[i]);

                            // Add custom entries that are new
                            if (newEntry == null) {
                                // Only unmatched pages whose name starts with "New_Custom_Page_"
                                // are marked Added. Other unmatched entries are left with their
                                // status as is.
                                if (oldCADef.Entries[i].Name.StartsWith("New_Custom_Page_")) {
                                    oldCADef.Entries[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                                    bSomethingChanged = true;
                                }
                                continue;
                            }

                            // Flag new entries
                            for (int j = 0; j < oldCADef.Entries[i].SubEntries.Count; j++) {
                                // A sub entry missing from the current definition is marked Added
                                // only if it is a content repository item. Other missing sub
                                // entries are kept without a status change.
                                if (FindEntry(newEntry.SubEntries, oldCADef.Entries[i].SubEntries[j]) == null) {
                                    if(oldCADef.Entries[i].SubEntries[j].IsContentRepositoryItem)
                                    {
                                        oldCADef.Entries[i].SubEntries[j].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                                        bSomethingChanged = true;
                                    }
                                }
                            }
                        }

                        // The row is rewritten only when some status was changed. Otherwise only
                        // the in-memory flag is cleared, and the stored text keeps
                        // AdaptForHarmonizeMigration until it is saved elsewhere.
                        if (bSomethingChanged) {
                            // Flag as updated
                            oldCADef.AdaptForHarmonizeMigration = false;

                            // Update the definition

                            // Serialize
                            string content = JsonUtils.SerializeObject(oldCADef, false, true);

                            // Save the definition
                            string sqlUpdate =
                                $"UPDATE {Consts.AlfaContentAreaUsageTableName} \r\n" +
                                $" SET {Consts.AlfaContentAreaUsageTable_CONTENT} = '{content.Replace(@"'", @"''")}'" +
                                $" WHERE REFSTR = '{instRef.ToString()}'";

                            // Single quotes are doubled so the JSON can sit inside a SQL string
                            // literal. The row is selected by the usage instance reference, not by
                            // the definition.
                            _ms.ExecuteNativeSqlDirect(sqlUpdate, true);

                            // The flag is cleared before serialising, so the stored JSON is
                            // already marked as migrated.
                            return (oldCADef, bSomethingChanged);
                        }
                    }
                }

                // Flag as updated
                if(ovBaseDef != null) ovBaseDef.AdaptForHarmonizeMigration = false;
                // This path is reached for an empty reference, a definition that is not a
                // TorlafenObjectViewDef, or when nothing changed. A null definition is returned as
                // null.
                return (ovBaseDef, false);
            }
            catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }

            // Flag as updated
            if (ovBaseDef != null) ovBaseDef.AdaptForHarmonizeMigration = false;
            return (ovBaseDef, false);
        }
        #endregion

        #region Overall migration from old content areas (i.e. where default is in databse)

        /// <summary>
        ///     This method is used to migrate the default Content Areas definition that are in the database
        ///     in the ExpandposDef/ContentAreaDef fields into Expand.
        /// </summary>
        public string MigrateDefaultContentAreas() {
            // Collects one line per definition that failed to migrate. An empty result means every
            // row migrated.
            StringBuilder sb = new StringBuilder();
            // Rows with a null OWNER are the default definitions that were kept in the database.
            // User rows are not touched here.
            string sqlQuery =
                $"SELECT {Consts.AlfaContentAreaUsageTable_REFSTR}, {Consts.AlfaContentAreaUsageTable_OBJECT}, {Consts.AlfaContentAreaUsageTable_CONTENT}, {Consts.AlfaContentAreaUsageTable_LAYOUT} \r\n" +
                $" FROM {Consts.AlfaContentAreaUsageTableName} \r\n" +
                $" WHERE {Consts.AlfaContentAreaUsageTable_OWNER} IS NULL \r\n";
            
            // Only rows that migrated successfully are deleted. Failed rows stay in the table so
            // they can be retried or inspected.
            AlfaRefArray refsToDelete = new AlfaRefArray();

            AlfaDataSet ds = _ms.GetDataSetSql(sqlQuery);

            for (int i = 0; i < ds.Count; i++) {
                AlfaReference caRef = ds.GetReference(i, Consts.AlfaContentAreaUsageTable_OBJECT);
                string contentStr = ds.GetString(i, Consts.AlfaContentAreaUsageTable_CONTENT);
                string layoutStr = ds.GetString(i, Consts.AlfaContentAreaUsageTable_LAYOUT);

                // MigrateToExpand returns an empty string on success, so a non-empty response is
                // an error message.
                string response = MigrateToExpand(caRef, contentStr, layoutStr);
                if(!string.IsNullOrEmpty(response))
                    sb.AppendLine(response);
                else {
                    AlfaReference caUsageRef = ds.GetReference(i, Consts.AlfaContentAreaUsageTable_REFSTR);
                    refsToDelete.Add(caUsageRef);
                }
            }

            // The definitions are saved before the usage rows are deleted. If the save throws, the
            // rows are not deleted, so the source data is not lost.
            _ms.ViewManager.SaveIntoDatabase();
            _ms.DeleteInstances(refsToDelete);

            return sb.ToString();
        }
        
        /// <summary>
        /// Gets the maximum locations for a given layout on the grid
        /// </summary>
        /// <param name="cpLayout">Content page layout</param>
        /// <returns>A tuple containing the sizes of the needed grid</returns>
        private static (int wX, int wY, string[,] matrix) GetMaxLocations(ContPageLayout cpLayout) {
            // The loop starts from 0, so an empty layout gives a 1x1 grid holding null.
            int maxGsX = 0;
            int maxGsY = 0;

            foreach (var kvp in cpLayout) {
                var itemLayout = kvp.Value;

                if (itemLayout.GsX > maxGsX) maxGsX = itemLayout.GsX;
                if (itemLayout.GsY > maxGsY) maxGsY = itemLayout.GsY;
            }

            // Maxima are indexes, so 1 is added to get sizes. Example: items at GsX 0 and 2 give a
            // width of 3.
            maxGsX++;
            maxGsY++;

            // This is a sparse grid of top-left positions only. Width and height are not spread
            // across the cells.
            string[,] matrix = new string[maxGsX, maxGsY];
            for (int i = 0; i < maxGsX; i++)
            for (int j = 0; j < maxGsY; j++)
                matrix[i, j] = null;

            foreach (var kvp in cpLayout) {
                string elementId = kvp.Key;
                var itemLayout = kvp.Value;

                // When two items share a top-left cell, the later one in enumeration order
                // overwrites the earlier, so only one of them is sorted by position. Negative
                // coordinates would throw here.
                matrix[itemLayout.GsX, itemLayout.GsY] = elementId;
            }

            return (maxGsX, maxGsY, matrix);
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Get the indicators and return them as a list of name + evalutaion type name
        /// </summary>
        /// <param name="ms">Model Source</param>
        /// <param name="bIsClassBased">Is it a class based type?</param>
        /// <param name="className">Class name</param>
        /// <param name="em">Evaluation manager</param>
        /// <returns>Indicators list</returns>
        public static List<NamedTObject<IndicatorType>> GetIndicators(AlfaModelSource ms, bool bIsClassBased, string className, EvaluationManager em) {
            // A null data set from the evaluation manager is treated as no indicators.
            List<NamedTObject<IndicatorType>> indicatorsList = new List<NamedTObject<IndicatorType>>();

            //Execute query to get all indicator types
            AlfaDataSet evaluationTypesDSet = em.GetAvaliableIndicatorTypes(className);
            if (evaluationTypesDSet == null) { evaluationTypesDSet = new AlfaDataSet(); }
            //for each row create an IndicatorType
            foreach (AlfaDataSetRow row in evaluationTypesDSet.Rows) {
                // Each row's Tag is expected to be an IndicatorType. A row with any other Tag
                // yields null and the next line throws.
                IndicatorType indType = row.Tag as IndicatorType;

                // The name is built as "<evaluation type>/<indicator>". Sort then uses
                // NamedTObject's own ordering.
                NamedTObject<IndicatorType> indicatorObjeto = new NamedTObject<IndicatorType>() {
                    Name = indType.EvaluationType.Name + "/" + indType.Name,
                    Object = indType
                };
                indicatorsList.Add(indicatorObjeto);
            }
            //sort indicators
            indicatorsList.Sort();

            return indicatorsList;
        }

        /// <summary>
        /// Gets a list of NamedTObjects of TorlafenEvaluationType 
        /// </summary>
        /// <param name="ovClassName">Class name / null if entry is global</param>
        /// <returns>a list of evaluation types</returns>
        private List<NamedTObject<EvaluationType>> EvaluationsToAdd(string ovClassName) {
            // Wraps each evaluation type into a NamedTObject named after the type. This is
            // evaluated lazily.
            IEnumerable<NamedTObject<EvaluationType>> getElementsToAdd(IEnumerable<EvaluationType> source){
                return source.Select(evt => {
                    return new NamedTObject<EvaluationType>(evt.Name, evt);
                });
            }
            
            IEnumerable<NamedTObject<EvaluationType>> elementsToAdd;
            EvaluationManager em = new EvaluationManager(_ms.Context);
            // Item2 of the parsed name is tested as a marker. An empty class name, or a name whose
            // Item2 is present, goes to the first branch without looking up the class.
            string evtTypeName = AlfaClass.ParseClassName(ovClassName).Item2;
            // A null or empty class name means global entries, so only types marked IsGlobal are
            // kept below.
            if (string.IsNullOrEmpty(ovClassName) || !string.IsNullOrEmpty(evtTypeName)) {
                var tAux = em.GetAvailableIndicatorTypeObjects(ovClassName, IsContentRepositoryIndicator);
                var tlElements = new List<EvaluationType>();
                List<EvaluationType> lElements = tAux.ToList();
                for (int i = 0; i < lElements.Count; i++) {
                    // This filter applies only in the global case. For a class name with a parsed
                    // Item2, every returned type is kept.
                    if (string.IsNullOrEmpty(ovClassName) && !lElements[i].IsGlobal) {
                        continue;
                    }
                    tlElements.Add(lElements[i]);
                }
                elementsToAdd = getElementsToAdd(tlElements);
            }
            else {
                AlfaClass ovClass = _ms.FindClassByName(ovClassName);
                if (ovClass == null) {
                    // An unknown class is an error rather than an empty list.
                    throw new AlfaCoreException(string.Format(Tr.Translate("Class '{0}' does not exist."), ovClassName));
                }

                AlfaStereotypeArray stereotypes = (AlfaStereotypeArray)ovClass.Stereotypes;
                if (stereotypes.Count == 0) {
                    elementsToAdd = getElementsToAdd(em.GetAvailableIndicatorTypeObjects(ovClassName, IsContentRepositoryIndicator));
                } else {
                    // Queries each stereotype's full class name plus the bare class name, which is
                    // the appended empty string. DistinctBy on Reference keeps only the first
                    // occurrence of a type found through several of them.
                    var tEvts = stereotypes.Cast<AlfaStereotype>().Select(strt => strt.Name)
                        .Append(string.Empty)// get elements from it class too
                        .SelectMany(str => {
                            string fullClassName = string.IsNullOrEmpty(str) ? ovClassName : AlfaClass.ToFullClassName(ovClassName, str);
                            return em.GetAvailableIndicatorTypeObjects(fullClassName, IsContentRepositoryIndicator);
                        }).DistinctBy(el => el.Reference);

                    elementsToAdd = getElementsToAdd(tEvts);
                }
            }

            // The list is filtered again on AddToContentRepository and ordered by name, so the
            // result order does not depend on the source order.
            return elementsToAdd.ToList().FindAll(item => item.Object.AddToContentRepository).OrderBy(el => el.Name).ToList();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Searching in generic entries, in some cases we only use the type and name to search
        /// </summary>
        /// <param name="entries">Entries to search in</param>
        /// <param name="entry">Entry to search for</param>
        /// <returns>The entry found, or null</returns>
        public static AlfaViewEntry FindEntry(AlfaViewEntryArray entries, AlfaViewEntry entry) {
            // Null or empty inputs give null, so callers can treat "not found" and "nothing to
            // search" alike.
            if (entries == null || entries.Count == 0)
                return null;
            if (entry == null)
                return null;

            // BuilderPage and DefaultPage entries are identified by their Parameter, and all
            // others by ConfigName. Both lookups also compare the content repository and system
            // repository flags, so the same name with different flags does not match.
            if (entry.Type == AlfaViewEntry.Types.BuilderPage || entry.Type == AlfaViewEntry.Types.DefaultPage)
                return entries.FindByNameAndParameter(entry.Type, entry.Name, entry.Parameter, entry.IsContentRepositoryItem, entry.IsSystemRepoItem).Item1;

            return entries.FindByNameAndConfigName(entry.Type, entry.Name, entry.ConfigName, entry.IsContentRepositoryItem, entry.IsSystemRepoItem).Item1;
        }

        /// <summary>
        /// Adds a user entry to the hidden sub entries definition
        /// </summary>
        /// <param name="ms">Model source</param>
        /// <param name="caDef">Content Area definition that is being customized</param>
        /// <param name="anEntry">Entry that contains the sub entry</param>
        /// <param name="subEntry">Sub entry to hide</param>
        public static void AddUserHiddenEntry(AlfaModelSource ms, AlfaObjectViewDef caDef, AlfaViewEntry anEntry, AlfaViewEntry subEntry) {
            // Hiding is recorded only for entries that exist in the in-memory definition of the
            // same name. If that definition is missing, nothing is recorded.
            var vManager = ms.ViewManager;
            AlfaObjectViewDef contentAreaExpandDef = vManager.ObjectViews.FindByName(caDef.Name);
            if (contentAreaExpandDef == null)
                return;
            // Unless we are trying to hide parent entries of sub entry, do not add in user hidden
            var aEntry = contentAreaExpandDef.Entries.Find(e => e.Name == anEntry.Name && e.Type == anEntry.Type);
            // The parent entry is matched by name and type only, not by config name or parameter.
            if (aEntry == null) {
                return;
            }

            // A null sub entry hides the whole page. A non-null one must exist under that page in
            // the definition.
            if (subEntry != null && FindEntry(aEntry.SubEntries, subEntry) == null)
                return;

            // The key must be built the same way as in IsHiddenEntry, or a hidden entry would not
            // be recognised. The Contains check keeps the list free of duplicates.
            string key = GeneratePersistentSubEntryKey(caDef, anEntry, subEntry);
            if (!caDef.UserHiddenEntries.Contains(key))
                caDef.UserHiddenEntries.Add(key);
        }

        /// <summary>
        /// Generate key based on names and types of a content area entry and its subentries
        /// * Key is used as the persistent identifier for elements in layout
        /// * Key is supposed to be: [CaDefName]__Type_Name_HashParameter
        /// </summary>
        public static string GeneratePersistentSubEntryKey(AlfaObjectViewDef caDef, AlfaViewEntry anEntry, AlfaViewEntry subEntry, string subEntryRuntime = "", bool bGenerateOnlyPagePrefix = false, bool bGenerateUserAddedSuffix = false) {
            // With no sub entry, the sub entry parts of the key are empty, so the key ends in "__"
            // followed by "_".
            if (subEntry == null)
                return GeneratePersistentSubEntryKey(caDef.Name, anEntry.Type.ToString(), anEntry.Name, string.Empty, string.Empty, string.Empty, subEntryRuntime, bGenerateOnlyPagePrefix, bGenerateUserAddedSuffix);
            // BuilderPage sub entries get no config name hash, so changing their config name does
            // not change their layout key.
            if (subEntry.Type == AlfaViewEntry.Types.BuilderPage)
                return GeneratePersistentSubEntryKey(caDef.Name, anEntry.Type.ToString(), anEntry.Name, subEntry.Type.ToString(), subEntry.Name, string.Empty, subEntryRuntime, bGenerateOnlyPagePrefix, bGenerateUserAddedSuffix);
            return GeneratePersistentSubEntryKey(caDef.Name, anEntry.Type.ToString(), anEntry.Name, subEntry.Type.ToString(), subEntry.Name, subEntry.ConfigName, subEntryRuntime, bGenerateOnlyPagePrefix, bGenerateUserAddedSuffix);
        }

        /// <summary>
        /// Generate key based on names and types of a content area entry and its subentries
        /// * Key is used as the persistent identifier for elements in layout
        /// * Key is supposed to be: [CaDefName]__Type_Name_HashParameter
        /// </summary>
        public static string GenerateSubEntryKeyForSubView(AlfaObjectViewDef caDef, AlfaViewEntry subEntry) {
            // Sub views use "Page" as the entry type and an empty entry name, so keys look like
            // "<ca>__Page___<type>_<name>" and do not depend on the parent page.
            if (subEntry.Type == AlfaViewEntry.Types.BuilderPage)
                return GeneratePersistentSubEntryKey(caDef.Name, AlfaViewEntry.Types.Page.ToString(), "", subEntry.Type.ToString(), subEntry.Name, string.Empty);
            return GeneratePersistentSubEntryKey(caDef.Name, AlfaViewEntry.Types.Page.ToString(), "", subEntry.Type.ToString(), subEntry.Name, subEntry.ConfigName);
        }

        /// <summary>
        /// Generate key based on user content area name, entries type and name, and sub entries names
        /// * Key is used as the persistent identifier for elements in layout
        /// * Key is supposed to be: [CaDefName]__Type_Name_HashParameter
        /// * Hash is used for parameter as it could be a SQL with points / underscores, on parsing them back
        ///     things would get inconsistent, plus LongStrings have very long & instable parameters
        /// </summary>
        private static string GeneratePersistentSubEntryKey(string caDefName, string caEntryType, string caEntryName, string caSubEntryType, string caSubEntryName, string caSubEntryParameter, string subEntryRuntime = "", bool bGenerateOnlyPagePrefix = false, bool bGenerateUserAddedSuffix = false) {
            // Parameter is hashed to stabilize it, cannot use the parameter itself due to some custom
            //  characters that alter the whole key, therefore replacing them
            string paramSuffix = "";
            // A non-empty parameter adds "__" plus its SHA-1 hash, adjusted by EnsureHashNoDigits.
            // An empty parameter adds nothing.
            if (!string.IsNullOrEmpty(caSubEntryParameter)) {
                paramSuffix = (layout_entry_parts_separator + caSubEntryParameter.GetSha1Hash()).EnsureHashNoDigits();
            }

            string res = "";
            // The page prefix option drops the parameter hash and all sub entry parts. It is used
            // to build keys that stand for whole pages.
            if (bGenerateOnlyPagePrefix) {
                // Example for definition "CA", type "Page", name "Home": "CA__Page_Home".
                res = $"{caDefName}{layout_entry_parts_separator}{caEntryType}{layout_entry_type_name_separator}{caEntryName}";
            }
            else {
                // Example with a sub entry of type "Chart" named "Sales" and no parameter:
                // "CA__Page_Home__Chart_Sales".
                res = $"{caDefName}{layout_entry_parts_separator}{caEntryType}{layout_entry_type_name_separator}{caEntryName}{paramSuffix}" +
                      $"{layout_entry_parts_separator}{caSubEntryType}{layout_entry_type_name_separator}{caSubEntryName}";
                // RuntimePage keys get a runtime identifier appended. A null identifier gives a
                // trailing "__".
                if (caSubEntryType == AlfaViewEntry.Types.RuntimePage.ToString()) {
                    // For runtime we need a unique identifier
                    res += layout_entry_parts_separator + subEntryRuntime;
                }
            }

            // User_Added is appended after the page prefix too, so "CA__Page_Home__User_Added". This form is
            // used when comparing entry order.
            if (bGenerateUserAddedSuffix) {
                res += layout_entry_parts_separator + AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added.ToString();
            }

            // Ensure we don't have weird characters in the element id, such as # used by certain languages / dialects
            res = res.EnsureValidId();
            return res;
        }

        /// <summary>
        /// Get the page entry name by trimming the first part of it
        /// </summary>
        /// <param name="caName">Content area entry name</param>
        /// <param name="aPageName">Page entry name</param>
        /// <returns>Page entry name</returns>
        private static string GetPageEntryName(string caName, string aPageName) {
            // If either name is empty, the page name is returned as given.
            if (string.IsNullOrEmpty(caName) || string.IsNullOrEmpty(aPageName))
                return aPageName;
            // Splits on "<caName>_" and takes the part after the first occurrence, if any.
            // Example: "CA_Home" with caName "CA" gives "Home". A name without that prefix is
            // returned whole.
            AlfaStrArray parts = new AlfaStrArray(aPageName, caName + "_");
            if (parts.Count > 1)
                return parts[1];
            return parts[0];
        }

        /// <summary>
        /// This method is used to get sorted sub entries from layout over the expand configuration, 
        /// in order to avoid unordered sub entries after configurator saves.
        /// </summary>
        /// <param name="aDef">Content area definition</param>
        /// <param name="layout">Layout in data base</param>
        private static void SortExpandSubEntriesFromLayout(AlfaObjectViewDef aDef, CALayout layout) {
            // Keys are built with a null runtime identifier. RuntimePage sub entries therefore get
            // a trailing "__" and will not match layout keys that carry a real identifier.
            Dictionary<string, AlfaViewEntry> subEntriesDictionary = new Dictionary<string, AlfaViewEntry>();
            for (int i = 0; i < aDef.Entries.Count; i++) {
                var anEntry = aDef.Entries[i];
                for (int j = 0; j < anEntry.SubEntries.Count; j++) {
                    var subEntry = anEntry.SubEntries[j];
                    var key = GeneratePersistentSubEntryKey(aDef, anEntry, subEntry, null);
                    
                    // The indexer is used, so when two sub entries produce the same key, the last
                    // one wins instead of throwing.
                    subEntriesDictionary[key] = subEntry;
                }
            }



            // Layout pages that have no matching Page entry in the definition are skipped.
            foreach (var pageName in layout) {
                string page = GetPageEntryName(aDef.Name, pageName.Key);
                AlfaViewEntry expandEntry = aDef.Entries.Find(AlfaViewEntry.Types.Page, page);
                if (expandEntry == null)
                    continue;

                var pageLayout = pageName.Value;
                var keyLayout = GetMaxLocations(pageLayout);

                // Traverse the grid of items from left to right, top to bottom
                for (int j = 0; j < keyLayout.wY; j++) {
                    for (int i = 0; i < keyLayout.wX; i++) {
                        string s = keyLayout.matrix[i, j];
                        if (!string.IsNullOrEmpty(s) && pageLayout.TryGetValue(s, out var cLayout)) {
                            if (subEntriesDictionary.TryGetValue(s, out var aSubEntry)) {
                                // The match is by type and name only. When a page has two sub
                                // entries that share those, the first one found is the one moved.
                                var subEntryExpand = expandEntry.SubEntries.Find(aSubEntry.Type, aSubEntry.Name);
                                if (subEntryExpand != null) {
                                    subEntryExpand.Width = cLayout.GsWidth;
                                    subEntryExpand.Height = cLayout.GsHeight;

                                    // Move out the item to the end
                                    expandEntry.SubEntries.Remove(subEntryExpand);
                                    expandEntry.SubEntries.Add(subEntryExpand);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #region Migration

        /// <summary>
        /// Old definition migration into a Expand compliant definition
        /// </summary>
        /// <param name="caRef">Reference of the content area definition</param>
        /// <param name="contentStr">Old definition content</param>
        /// <param name="layoutStr">Old layout</param>
        /// <returns>An error message, or an empty string on success</returns>
        private string MigrateToExpand(AlfaReference caRef, string contentStr, string layoutStr) {
            // The definition must already exist in memory. The database row only supplies its
            // content and layout.
            AlfaObjectViewDef caDef = _ms.ViewManager.ObjectViews.FindByReference(caRef);
            if (caDef == null)
                return string.Format(Tr.Translate("Content Area definition for object '{0}' not found in Expand."), caRef.ToString());
            // An empty content string means the default definition had no stored entries. See the
            // branch that clears Entries below.
            if (!string.IsNullOrEmpty(contentStr)) {
                AlfaObjectViewDef oldDef;
                // Invalid JSON aborts this definition with a message, so the row is not deleted.
                if (!JsonUtils.DeserializeObject<AlfaObjectViewDef>(contentStr, out oldDef, true))
                    return string.Format(Tr.Translate("Cannot load the default content area definition for object '{0}': '{1}'."), caRef.ToString(), caDef.Name);

                if (!string.IsNullOrEmpty(layoutStr)) {
                    // A layout that cannot be parsed is ignored. The old definition keeps its
                    // previous UserDefinedLayout and sub entry order.
                    CALayout caLayout = GetLayoutFromString(layoutStr);
                    if(caLayout != null) {
                        // Save new layout
                        oldDef.UserDefinedLayout = layoutStr;

                        // Sort subentries
                        SortExpandSubEntriesFromLayout(oldDef, caLayout);
                    }
                }

                // Page Visibility is not migrated this way, as it is specific to user configuration,
                //  therefore we use an option in settings panel to remove them / flag them as hidden

                // We delete custom page that were hidden due to default versions containing them.
                //  This is a temp solution to remove custom page that were default on CA version 1.
                //  We will isolate page visibility later on, and have custom pages visible by default anyways
                for (int i = oldDef.Entries.Count - 1; i >= 0; i--) {
                    // Hidden custom pages are removed. Other hidden pages become visible but
                    // default to OFF, so the hidden state moves into DefaultVisibility.
                    if (oldDef.Entries[i].Type == AlfaViewEntry.Types.Page && oldDef.Entries[i].Visibility == Visibility.Hidden) {
                        if (oldDef.Entries[i].Name.StartsWith("New_Custom_Page_")) oldDef.Entries.RemoveAt(i);
                        else 
                        {
                            oldDef.Entries[i].Visibility = Visibility.Visible;
                            oldDef.Entries[i].DefaultVisibility = Visibility.Hidden;
                        }
                    }
                }

                // Expand entries and subentries, add new items
                for (int i = 0; i < caDef.Entries.Count; i++) {
                    AlfaViewEntry oldEntry = FindEntry(oldDef.Entries, caDef.Entries[i]);
                    if (oldEntry != null) {
                        for (int j = 0; j < caDef.Entries[i].SubEntries.Count; j++) {
                            if (FindEntry(oldEntry.SubEntries, caDef.Entries[i].SubEntries[j]) == null) {
                                AlfaViewEntry newSubEntry = new AlfaViewEntry();
                                // A copy is added rather than the shared instance, so later edits
                                // to oldDef do not change caDef before the final copy.
                                XmlSerializableUtils.CopyTo(caDef.Entries[i].SubEntries[j], newSubEntry);
                                newSubEntry.DefaultVisibility = Visibility.Hidden;
                                oldEntry.SubEntries.Add(newSubEntry);
                            }
                        }
                    }
                    else {
                        AlfaViewEntry newOldEntry = new AlfaViewEntry();
                        XmlSerializableUtils.CopyTo(caDef.Entries[i], newOldEntry);
                        newOldEntry.DefaultVisibility = Visibility.Hidden;
                        oldDef.Entries.Add(newOldEntry);
                    }
                }
                // Save into the standard definition
                XmlSerializableUtils.CopyTo(oldDef, caDef);
                caDef.Changed = true;
            }
             else if (caDef.Entries.Count > 0) {
                // No stored content means the default has no entries. This runs only when some
                // exist, so Changed is not set when there is nothing to clear.
                caDef.Entries.Clear();
                caDef.Changed = true;
            }

            return string.Empty;
        }

        /// <summary>
        /// Method is used to check if an element if left, right, bottom or top to another one
        /// </summary>
        /// <param name="gX">Gem srid position of the item</param>
        /// <param name="gY">Gem srid position of the item</param>
        /// <param name="gXb">Gem srid position of the item to compare with</param>
        /// <param name="gYb">Gem srid position of the item to compare with</param>
        private int CheckLayoutPosition(int gX, int gY, int gXb, int gYb) {
            // item to put is at the bottom
            if (gYb < gY)
                return 1;
            // The result is 1 if the first position comes later in reading order (row first, then
            // column), -1 if it comes earlier, and 0 if it is the same cell.
            if (gYb > gY)
                return -1;
            if (gXb < gX)
                return 1;
            if (gXb > gX)
                return -1;

            return 0;
        }
        #endregion

        #region User Configurations

        /// <summary>
        /// Adapt user defined layout when modifying a content area name
        /// </summary>
        /// <param name="caDef">Content area definition</param>
        /// <param name="oldName">Old name of the content are</param>
        /// <param name="newName">New name of the content area</param>
        public static void AdaptUserDefinedLayoutPageName(AlfaObjectViewDef caDef, string oldName, string newName) {
            // No user defined layout, return
            if (string.IsNullOrEmpty(caDef.UserDefinedLayout))
                return;

            // If the layout cannot be parsed, it is left unchanged rather than reset.
            CALayout caLayout = GetLayoutFromString(caDef.UserDefinedLayout);
            if (caLayout == null)
                return;

            CALayout caNewLayout = new CALayout();
            foreach (var key in caLayout) {
                string keys = key.Key; // page name
                ContPageLayout value = key.Value; // contained sub entries

                // Only the layout of the renamed page is rewritten. Other pages are copied across
                // with the same key.
                if (keys == oldName) {
                    ContPageLayout newValue = new ContPageLayout();
                    foreach (var itemKey in value) {
                        string keyItems = itemKey.Key;

                        // The key prefix of the old page name is rebuilt to know how many
                        // characters to cut. Everything after it in each item key is kept.
                        string oldKeyItems = $"{caDef.Name}{layout_entry_parts_separator}Page{layout_entry_type_name_separator}{oldName}".EnsureValidId();
                        // Every item key in the page must start with the old prefix. A shorter key
                        // makes Substring throw.
                        string newKeyItems = $"{caDef.Name}{layout_entry_parts_separator}Page{layout_entry_type_name_separator}{newName}{keyItems.Substring(oldKeyItems.Length)}".EnsureValidId();
                        
                        ContItemLayout itemValue = itemKey.Value; // Contained item
                        newValue[newKeyItems] = itemValue;
                    }

                    // The page is stored under the new name. Items whose rewritten keys collide
                    // keep the last value written.
                    caNewLayout[newName] = newValue;
                }
                else {
                    caNewLayout[keys] = value;
                }
            }

            caDef.UserDefinedLayout = CA_ExpandCustomizationManager.GetLayoutString(caNewLayout);
        }

        /// <summary>
        /// Adapt user defined layout when modifying a width or an height of a sub entry
        /// </summary>
        /// <param name="caDef">Content area definition</param>
        /// <param name="entry">Add/delete entry</param>
        /// <param name="subEntry">Added/Deleted sub entry</param>
        public static void AdaptUserDefinedLayoutWidthHeight(AlfaObjectViewDef caDef, AlfaViewEntry entry, AlfaViewEntry subEntry, int width = Int32.MinValue, int heigth = Int32.MinValue) {

            // No user defined layout, return
            if (string.IsNullOrEmpty(caDef.UserDefinedLayout))
                return;

            CALayout caLayout = GetLayoutFromString(caDef.UserDefinedLayout);
            if (caLayout == null)
                return;

            foreach (var key in caLayout) {
                string keys = key.Key;
                ContPageLayout value = key.Value;

                // The page is matched by entry name. One key is generated for the given sub entry
                // and compared with each item key.
                if (keys == entry.Name) {
                    foreach (var itemKey in value) {
                        string keyItems = itemKey.Key;
                        ContItemLayout itemValue = itemKey.Value;

                        // The key does not depend on the loop, so it is the same on every pass.
                        string generatedKey = GeneratePersistentSubEntryKey(caDef, entry, subEntry);

                        if (generatedKey == keyItems) {
                            // Int32.MinValue means "not given", so only the dimensions that were
                            // passed are changed.
                            if (width != Int32.MinValue) itemValue.GsWidth = width;
                            if (heigth != Int32.MinValue) itemValue.GsHeight = heigth;
                        }
                    }
                }
            }

            // The layout is reserialised even when no item matched. An emptied layout becomes an
            // empty string.
            caDef.UserDefinedLayout = CA_ExpandCustomizationManager.GetLayoutString(caLayout);
        }

        /// <summary>
        /// Adapt user defined layout when adding/deleting a sub entry
        /// </summary>
        /// <param name="caDef">Content area definition</param>
        /// <param name="page">Page entry with the sub entry</param>
        /// <param name="entry">Added/Deleted sub entry</param>
        /// <param name="bIsAdd">Is it and addition sub entry or a deletion</param>
        public static void AdaptCaLayout(AlfaObjectViewDef caDef, AlfaViewEntry page, AlfaViewEntry entry, bool bIsAdd) {
            // No user defined layout, return
            if (string.IsNullOrEmpty(caDef.UserDefinedLayout))
                return;

            // When the stored text is not valid JSON, this deserialisation throws, unlike
            // GetLayoutFromString.
            CALayout layout = null;

            // Get the layout
            if (!string.IsNullOrEmpty(caDef.UserDefinedLayout)) layout = JsonConvert.DeserializeObject<CALayout>(caDef.UserDefinedLayout);

            // Adapt the layout
            if (bIsAdd)
                AddSubEntryToLayout(caDef, page, entry, layout, false);
            else
                RemoveSubEntryFromLayout(caDef, page, entry, layout, false);

            // Regenerate user defined layout
            RegenerateLayout(caDef, layout);
        }
        
        /// <summary>
        /// Adapt user defined layout when adding/deleting a sub entry
        /// </summary>
        /// <param name="layout">Layout instance</param>
        /// <param name="caDef">Content area definition</param>
        /// <param name="page">Page entry with the sub entry</param>
        /// <param name="entry">Added/Deleted sub entry</param>
        /// <param name="bIsAdd">Is it and addition sub entry or a deletion</param>
        public static void AdaptCaLayout(CALayout layout, AlfaObjectViewDef caDef, AlfaViewEntry page, AlfaViewEntry entry, bool bIsAdd) {
            // No user defined layout, return
            if (layout==null)
                return;

            // Adapt the layout
            if (bIsAdd)
                AddSubEntryToLayout(caDef, page, entry, layout, false);
            else
                RemoveSubEntryFromLayout(caDef, page, entry, layout, false);
        }

        /// <summary>
        /// Adapt ContPageLayout layout values and deleting or adding an item (subentry)
        /// </summary>
        /// <param name="currentButtonLayout">Layout for the page entry</param>
        /// <param name="bIsAdd">Is it and addition sub entry or a deletion</param>
        /// <param name="entry">Affected sub entry</param>
        /// <param name="ovDefName">Content Area name</param>
        /// <param name="pageButtonName">Page entry name</param>
        private static void AdaptLayout(ref ContPageLayout currentButtonLayout, bool bIsAdd, AlfaViewEntry entry, string ovDefName, string pageButtonName) {
            // Exceptions are logged at debug level and swallowed. The page layout may be left
            // partly changed.
            try {
                if (currentButtonLayout == null)
                    return;

                string key = "";

                // For removal, BuilderPage keys are built from the Parameter and with no config
                // name. This must match how the key was first created, or the item stays in the
                // layout.
                if (!bIsAdd) {
                    // Find the key for entry
                    key = GeneratePersistentSubEntryKey(ovDefName, AlfaViewEntry.Types.Page.ToString(), pageButtonName,
                        entry.Type.ToString(), entry.Type==AlfaViewEntry.Types.BuilderPage ? entry.Parameter : entry.Name, entry.Type!=AlfaViewEntry.Types.BuilderPage ? entry.ConfigName : string.Empty);

                    // Delete the element
                    currentButtonLayout.Remove(key);
                    return;
                }

                // Additions use the entry name for every type, including BuilderPage.
                key = GeneratePersistentSubEntryKey(ovDefName, AlfaViewEntry.Types.Page.ToString(), pageButtonName,
                    entry.Type.ToString(), entry.Name, entry.Type!= AlfaViewEntry.Types.BuilderPage ? entry.ConfigName : string.Empty);

                // maxY starts at -1 and maxHeight starts at the entry's own height. An empty page
                // therefore places the item at GsY = entry.Height. Example: height 2 gives GsY 2.
                int maxY = -1;
                int maxHeight = entry.Height;
                foreach (var itClState in currentButtonLayout) {
                    if (itClState.Value.GsY > maxY) {
                        maxY = itClState.Value.GsY;
                    }
                    if (itClState.Value.GsHeight > maxHeight) {
                        maxHeight = itClState.Value.GsHeight;
                    }
                }

                // Insert the new item layout
                var clState = new ContItemLayout();
                clState.GsHeight = entry.Height;
                clState.GsWidth = entry.Width;
                // Example: items at GsY 0 and 4 with the largest height 3 give GsY 4 + 3 + 1 = 8.
                // Because the tallest item may not be the lowest one, this is only an
                // approximation.
                clState.GsY = maxY + maxHeight + 1; // send it below all existing items (roughly)
                clState.GsX = 0;

                // An item already in the layout is not moved or resized.
                if (!currentButtonLayout.ContainsKey(key))
                    currentButtonLayout.Add(key, clState);
            }
            catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
            }
        }
        #endregion

        #region Clear New flags for viewing

        /// <summary>
        /// Clears the ContentAreaItemWebStatus new flags already stabilized from Expand Mermory to FrontEnd view
        /// </summary>
        /// <param name="userConfig">Object View Definition</param>
        private void ClearExpandNewFlag(ref AlfaObjectViewDef userConfig) {
            // Only Expand_New becomes None. The User_Added and Removed statuses must survive a save so that
            // the merge can still tell user items apart.
            for (int i = 0; i < userConfig.Entries.Count; i++) {
                if (userConfig.Entries[i].ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New) {
                    userConfig.Entries[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                }
                for (int j = 0; j < userConfig.Entries[i].SubEntries.Count; j++) {
                    if (userConfig.Entries[i].SubEntries[j].ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New) {
                        userConfig.Entries[i].SubEntries[j].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                    }
                }
            }
        }
        
        /// <summary>
        /// Resets the ContentAreaItemWebStatus to default for the entries and subentries of the view.
        /// </summary>
        /// <param name="userConfig">Object View Definition</param>
        public static void ResetContentAreaItemWebStatus(ref AlfaObjectViewDef userConfig) {
            // Every status, including User_Added and Removed, becomes None. Use this only when the
            // definition stops being a user configuration.
            for (int i = 0; i < userConfig.Entries.Count; i++) {
                userConfig.Entries[i].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                for (int j = 0; j < userConfig.Entries[i].SubEntries.Count; j++) {
                    userConfig.Entries[i].SubEntries[j].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                }
            }
        }
        #endregion

        #region Merge expand and user configurations
        /// <summary>
        /// Builds a definition from an expression. Mostly used in the callbacks, to generate the definition from the front-end data.
        /// </summary>
        /// <param name="contentStr">Serialized definition</param>
        /// <returns>The definition, or null</returns>
        public AlfaObjectViewDef GetObjectDefinitionFromStrings(string contentStr) {
            // Empty input gives null. If deserialisation fails, the out value is returned and not
            // checked.
            if (string.IsNullOrEmpty(contentStr))
                return null;

            AlfaObjectViewDef result;
            JsonUtils.DeserializeObject<AlfaObjectViewDef>(contentStr, out result, true);

            return result;
        }

        /// <summary>
        /// Save user configuration
        /// </summary>
        /// <param name="userConfig">Object view definition for the configuration</param>
        /// <param name="userConfigRef">User configuration reference</param>
        public void SaveUserConfiguration(AlfaObjectViewDef userConfig, AlfaReference userConfigRef) {
            // The usage instance is loaded before the changes. A reference with no instance leads
            // to a failure on the calls below.
            AlfaInstance instance = _ms.GetInstance(userConfigRef);
            // The version stamp is updated before serialising, so the stored content carries it.
            userConfig.UpdateLastUpdateVersion();

            // Clear Added Entries status
            ClearExpandNewFlag(ref userConfig);


            //Adapt the user defined Layout (setting it to null if the "Reset" button in ContentArea is pressed)
            if(string.IsNullOrEmpty(userConfig.UserDefinedLayout))
            {
                // An empty layout clears the column rather than storing an empty string. This is
                // what "Reset" relies on.
                instance.ClearValue(Consts.AlfaContentAreaUsageTable_LAYOUT, false);
            }
            else
            {
                instance.PutValue(Consts.AlfaContentAreaUsageTable_LAYOUT, userConfig.UserDefinedLayout);
            }

            //Adapt the AdapteEntries
            string newContent = JsonUtils.SerializeObject((object)userConfig, false, true);
            instance.PutValue(Consts.AlfaContentAreaUsageTable_CONTENT, newContent);
            AlfaInstArray instarr = new AlfaInstArray();
            instarr.Add(instance);
            // The instance is written directly with the new content and layout together.
            _ms.UpdateInstancesDirect(instarr, false, true, null);
        }

        /// <summary>
        /// Checks if an entry / sub entry combination of content area definition is hidden by the user
        /// </summary>
        /// <param name="caDef">Content Area definition</param>
        /// <param name="entry">Content Area entry</param>
        /// <param name="subEntry">Optional content area sub entry</param>
        /// <returns>True if it is hidden, false otherwise</returns>
        private bool IsHiddenEntry(AlfaObjectViewDef caDef, AlfaViewEntry entry, AlfaViewEntry subEntry) {
            // The key is built only when there are hidden entries, so it costs nothing otherwise.
            if (caDef.UserHiddenEntries.Count > 0) {
                var key = GeneratePersistentSubEntryKey(caDef, entry, subEntry);
                if (caDef.UserHiddenEntries.Contains(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Merge configurations and definitions of expand and user customization in the Content Area Designer
        /// </summary>
        /// <param name="expandDef">Expand Configuration to show in the template</param>
        /// <param name="userDef">User definition for the configuration</param>
        /// <returns>Merged definition</returns>
        public ObjectViewBaseDef MergeExpandAndUserConfigurations(ObjectViewBaseDef expandDef, ObjectViewBaseDef userDef) {
            // Any failure is logged. userDef is then returned as it was at that point, possibly
            // already partly overwritten.
            try {
                if (expandDef is AlfaObjectViewDef expandAlfaView) {
                    if (userDef is AlfaObjectViewDef userAlfaView) {
                        // The user's entries are deep-copied before the whole definition is copied
                        // from expand, so the user items survive the overwrite.
                        AlfaViewEntryArray userEntries = new AlfaViewEntryArray();
                        for (int i = 0; i < userAlfaView.Entries.Count; i++) {
                            AlfaViewEntry newEntry = new AlfaViewEntry();
                            XmlSerializableUtils.CopyTo(userAlfaView.Entries[i], newEntry);
                            userEntries.Add(newEntry);
                        }
                        // The hidden list is copied by splitting a comma-joined string. A hidden
                        // key containing a comma would split into two keys.
                        AlfaStrArray userHiddenEntries = new AlfaStrArray(userAlfaView.UserHiddenEntries.ToCommaString(), ",");
                        string userLayout = userAlfaView.UserDefinedLayout;
                        // Only the entries, hidden keys and layout are taken from the user. Every
                        // other property comes from the expand definition.
                        XmlSerializableUtils.CopyTo(expandAlfaView, userAlfaView);
                        userAlfaView.Entries = userEntries;
                        userAlfaView.UserHiddenEntries = userHiddenEntries;
                        userAlfaView.UserDefinedLayout = userLayout;

                        // MergeEntries changes userTorlafenView in place and returns it. Sorting
                        // therefore still acts on the result.
                        userDef = MergeEntries(expandAlfaView, userAlfaView);

                        // Page sorting comes after merging, because the merge adds new entries at
                        // the end.
                        SortUserContentAreaEntries(expandAlfaView, userAlfaView);
                    }
                }
            }
            catch (Exception ex) {
                LogHelper.WriteError(LogSubjects.General, ex.Message, ex);
            }
            return userDef;
        }

        /// <summary>
        /// Used to regenerate the user defined layout from the layout object
        /// </summary>
        /// <param name="caDef">Content area definition</param>
        /// <param name="aLayout">The layout object</param>
        public static void RegenerateLayout(AlfaObjectViewDef caDef, CALayout aLayout) {
            // Adapt Layout
            if (aLayout == null) {
                // A null layout clears the stored layout.
                caDef.UserDefinedLayout = string.Empty;
            }
            else {
                AlfaStrArray keysToRemove = new AlfaStrArray();
                foreach (var pair in aLayout) {
                    var pageKey = pair.Key;
                    // Pages are matched by the layout key alone. A layout page with no entry of
                    // that name is dropped.
                    var currentPage = caDef.Entries.Find(pageKey);
                    if (currentPage == null) {
                        // remove the entire button layout
                        keysToRemove.Add(pageKey);
                    }
                    else {
                        AlfaStrArray newkeysToRemove = new AlfaStrArray();
                        AlfaStrArray includedKeys = new AlfaStrArray();
                        for (int i = 0; i < currentPage.SubEntries.Count; i++) {
                            // Keys are built with an empty runtime identifier. RuntimePage items
                            // need the "RuntimeViewEntry" suffix below to survive.
                            string key = GeneratePersistentSubEntryKey(caDef, currentPage, currentPage.SubEntries[i]);
                            includedKeys.Add(key);
                        }
                        
                        var pageLayout = pair.Value;
                        foreach (var pairLayout in pageLayout) {
                            
                            string keyL = pairLayout.Key;
                            // Items whose key ends in "__RuntimeViewEntry" are kept even when no
                            // sub entry produces their key.
                            if (!includedKeys.Contains(keyL) && !keyL.EndsWith(CA_ExpandCustomizationManager.layout_entry_parts_separator + "RuntimeViewEntry")) {
                                newkeysToRemove.Add(keyL);
                            }
                        }

                        // Keys are removed after the loop, so the dictionary is not changed while
                        // it is being enumerated.
                        for (int i = 0; i < newkeysToRemove.Count; i++) {
                           pageLayout.Remove(newkeysToRemove[i]);
                        }

                        // A page whose items were all removed is dropped as a whole.
                        if(pageLayout.Count == 0) {
                            // remove the entire button layout
                            keysToRemove.Add(pageKey);
                        }
                    }
                }

                for (int i = 0; i < keysToRemove.Count; i++) {
                    aLayout.Remove(keysToRemove[i]);
                }

                // When nothing is left, the stored layout is an empty string rather than "{}".
                if (aLayout.Count == 0) {
                    aLayout = null;
                }

                // The layout is serialised indented, the same way as GetLayoutString.
                string userLayout = aLayout != null && aLayout.Count > 0 ? JsonConvert.SerializeObject(aLayout, Formatting.Indented) : string.Empty;
                caDef.UserDefinedLayout = userLayout;
            }
        }

        /// <summary>
        /// Merge entries. From user view def to the expand view def. 2 step method, 1ยบ entries, then sub entries
        /// </summary>
        /// <param name="expandCaDef">Views expand configuration</param>
        /// <param name="userCaDef">Views user configuration</param>
        /// <returns>The merged user configuration</returns>
        private AlfaObjectViewDef MergeEntries(AlfaObjectViewDef expandCaDef, AlfaObjectViewDef userCaDef) {
            // Both layouts are parsed once here. Helpers change userLayout in place, and
            // RegenerateLayout stores it at the end.
            CALayout userLayout = null;
            CALayout expandLayout = null;
            if (!string.IsNullOrEmpty(userCaDef.UserDefinedLayout))
                userLayout = JsonConvert.DeserializeObject<CALayout>(userCaDef.UserDefinedLayout);
            if (!string.IsNullOrEmpty(expandCaDef.UserDefinedLayout))
                expandLayout = JsonConvert.DeserializeObject<CALayout>(expandCaDef.UserDefinedLayout);

            // Remove non added entries that are not in expand definition anymore
            for (int i = userCaDef.Entries.Count - 1; i >= 0; i--) {
                AlfaViewEntry userEntry = userCaDef.Entries[i];

                // Content Area Transition: Don't remove custom entries
                if (userEntry.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added)
                    continue;

                // The match uses type, name and config name, not FindEntry, so parameter and
                // repository flags are ignored here.
                AlfaViewEntry expandEntry = expandCaDef.Entries.Find(exPage => exPage.Type == userEntry.Type && exPage.Name == userEntry.Name && exPage.ConfigName == userEntry.ConfigName);
                if (expandEntry == null) {
                    // Entry not found in expand configuration, remove it
                    if (userCaDef.UserHiddenEntries.Count > 0) {
                        // Also, if it is in the hidden user entries definition, remove that
                        string key = GeneratePersistentSubEntryKey(userCaDef, userEntry, null);
                        // The page key is removed from the hidden list too, so that a later entry
                        // with the same name is not hidden without the user choosing it.
                        userCaDef.UserHiddenEntries.RemoveAll(key);
                    }

                    userCaDef.Entries.RemoveAt(i);
                }
            }
            // Add new entries from expand configuration
            for (int i = 0; i < expandCaDef.Entries.Count; i++) {
                AlfaViewEntry expandEntry = expandCaDef.Entries[i];
                // This uses the same match rule as the removal step above.
                AlfaViewEntry userEntry = userCaDef.Entries.Find(e => e.Type == expandEntry.Type && e.Name == expandEntry.Name && e.ConfigName == expandEntry.ConfigName);
                //In your Content Area there is already a page with the name of the page you want to remove
                //Remove page if it is in UserHiddenEntries
                if (userEntry != null) {
                    // Pages hidden by the user are left exactly as stored. They are not refreshed
                    // from expand and their sub entries are not merged.
                    if (!IsHiddenEntry(userCaDef, userEntry, null)) {
                        // The sub entries are saved first because copying the expand entry would
                        // replace them with expand's list.
                        AlfaViewEntryArray tempSubEntries = new AlfaViewEntryArray();
                        // Copy user subentries to not lose them
                        for (int j = 0; j < userEntry.SubEntries.Count; j++) {
                            AlfaViewEntry subEntry = new AlfaViewEntry();
                            XmlSerializableUtils.CopyTo(userEntry.SubEntries[j], subEntry);
                            tempSubEntries.Add(subEntry);
                        }

                        // Copy the expand entry to the user def
                        bool savedAdded = userEntry.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                        bool savedRemoved = userEntry.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.Removed;

                        XmlSerializableUtils.CopyTo(expandEntry, userEntry);
                        if (savedAdded) {
                            userEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                        } else if (savedRemoved) {
                            userEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.Removed;
                        } else {
                            userEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                        }

                        // Restore the sub entries list, as now this is already merged (order matters for layout generation!)
                        userEntry.SubEntries = tempSubEntries;

                        // Add page entry layout from the expand configuration
                        AddExpandPageLayoutToUserLayout(expandLayout, userLayout, userEntry);

                        // Merge sub entries for the entry
                        MergeSubEntries(expandEntry, userCaDef, userEntry, userLayout, expandLayout);

                        // Sort it by the expand version
                        SortUserPageEntries(expandCaDef, expandEntry, userCaDef, userEntry, userLayout);
                    }
                }
                else {
                    // A new entry and all its sub entries are flagged Expand_New, so they can be shown as
                    // new until the next save.
                    AlfaViewEntry newEntry = new AlfaViewEntry();
                    XmlSerializableUtils.CopyTo(expandEntry, newEntry);
                    newEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New;
                    // Also flag the sub entries of the new entry
                    for(int z = 0; z < newEntry.SubEntries.Count; z++) newEntry.SubEntries[z].ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New;

                    // A page that the user hid keeps being hidden and is not added again.
                    if (!IsHiddenEntry(userCaDef, newEntry, null)) {
                        // Add new entries
                        userCaDef.Entries.Add(newEntry);

                        // Add page entry layout from the expand configuration
                        AddExpandPageLayoutToUserLayout(expandLayout, userLayout, newEntry);
                    }
                }
            }

            // The layout is cleaned against the merged entries and written back, even if no helper
            // changed it.
            RegenerateLayout(userCaDef, userLayout);

            return userCaDef;
        }

        /// <summary>
        /// Merge subentries on Content Area
        /// </summary>
        /// <param name="expandDef">Expand configuration reference</param>
        /// <param name="userCaDef">Views user configuration</param>
        /// <param name="userDef">User definition for the configuration</param>
        /// <param name="userLayout">Layout from the user</param>
        /// <param name="expandLayout">Layout from expand</param>
        private void MergeSubEntries(AlfaViewEntry expandDef, AlfaObjectViewDef userCaDef, AlfaViewEntry userDef, CALayout userLayout, CALayout expandLayout) {
            // Remove extras
            for (int i = userDef.SubEntries.Count - 1; i >= 0; i--) {
                var userSubEntry = userDef.SubEntries[i];
                
                // Content Area Transition: Don't remove custom entries
                if(userSubEntry.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added)
                    continue;

                if (FindEntry(expandDef.SubEntries, userSubEntry) == null) {
                    userDef.SubEntries.RemoveAt(i);
                    // The hidden key of a removed sub entry is removed too. The inner FindEntry
                    // repeats the outer check.
                    if (userCaDef.UserHiddenEntries.Count > 0) {
                        if (FindEntry(expandDef.SubEntries, userSubEntry) == null) {
                            string key = GeneratePersistentSubEntryKey(userCaDef, userDef, userSubEntry);
                            userCaDef.UserHiddenEntries.RemoveAll(key);
                        }
                    }
                }
            }

            // Copy & add
            for (int i = 0; i < expandDef.SubEntries.Count; i++) {
                AlfaViewEntry expandEntry = expandDef.SubEntries[i];
                AlfaViewEntry userEntry = FindEntry(userDef.SubEntries, expandEntry);
                if (userEntry != null) {
                    // Hidden sub entries keep the user's copy. Only visible ones are refreshed
                    // from expand.
                    if (!IsHiddenEntry(userCaDef, userDef, userEntry)) {
                        var savedAdded = userEntry.ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                        XmlSerializableUtils.CopyTo(expandEntry, userEntry);
                        // Only User_Added is kept here. Removed becomes None for sub entries, unlike
                        // page entries.
                        if(savedAdded) userEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.User_Added;
                        else {
                            userEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.None;
                        }

                    }
                }
                else {
                    AlfaViewEntry newEntry = new AlfaViewEntry();
                    XmlSerializableUtils.CopyTo(expandEntry, newEntry);
                    newEntry.ContentAreaItemWebStatus = AlfaViewEntry.ContentAreaItemWebStatusTypes.Expand_New;
                    // The hidden check uses the new copy, so a key hidden earlier stops the sub
                    // entry from coming back.
                    if (!IsHiddenEntry(userCaDef, userDef, newEntry)) {
                        userDef.SubEntries.Add(newEntry);
                        // The layout is updated only if the page already has one. Otherwise the
                        // grid places the item by list order.
                        AddSubEntryToLayout(userCaDef, userDef, newEntry, userLayout, false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Sort User entries based on the expand reference.
        /// </summary>
        /// <param name="expandCaDef">Expand configuration reference</param>
        /// <param name="userCaDef">User definition for the configuration</param>
        private void SortUserContentAreaEntries(AlfaObjectViewDef expandCaDef, AlfaObjectViewDef userCaDef) {
            // Only entries that are visible take part. The keys use the page prefix with the Added
            // suffix, so they ignore sub entries and parameters.
            if (expandCaDef == null || userCaDef == null) return;

            AlfaStrArray expandEntriesKeys = new AlfaStrArray();
            for (int i = 0; i < expandCaDef.Entries.Count; i++) {
                if (expandCaDef.Entries[i].Visibility != Visibility.Hidden) {
                    string key = GeneratePersistentSubEntryKey(expandCaDef, expandCaDef.Entries[i], null, null, false, true);
                    expandEntriesKeys.Add(key);
                }
            }

            AlfaStrArray userEntriesKeys = new AlfaStrArray();
            for (int i = 0; i < userCaDef.Entries.Count; i++) {
                if (userCaDef.Entries[i].Visibility != Visibility.Hidden) {
                    
                    //Don't sort if contains Removed Entries
                    if (userCaDef.Entries[i].ContentAreaItemWebStatus == AlfaViewEntry.ContentAreaItemWebStatusTypes.Removed)
                    {
                        // Any visible entry flagged Removed leaves the user's order as it is.
                        return;
                    }
                    string key = GeneratePersistentSubEntryKey(userCaDef, userCaDef.Entries[i], null, null, false, true);
                    userEntriesKeys.Add(key);
                }
            }

            // Hotfix to avoid adding custom pages to Plus (and Developer)
            for (int i = 0; i < userEntriesKeys.Count; i++) {
                // A user page that expand does not have also stops the sort, so custom pages keep
                // their place.
                if (!expandEntriesKeys.Contains(userEntriesKeys[i])) {
                    return;
                }
            }

            string expandEntriesKeysS = expandEntriesKeys.ToCommaString();
            string userEntriesKeysS = userEntriesKeys.ToCommaString();

            // When the visible keys already match in the same order, nothing moves.
            if (expandEntriesKeysS == userEntriesKeysS)
                return;

            // Sort the user entries by the expand configuration (will keep user entries in last place)
            for (int i = 0; i < expandCaDef.Entries.Count; i++) {
                AlfaViewEntry evEntry = expandCaDef.Entries[i];
                if (evEntry != null) {
                    var uEntry = FindEntry(userCaDef.Entries, evEntry);
                    if (uEntry != null) {
                        // Remove and re-add at the end, which effectively allow resorting them on the client view side
                        userCaDef.Entries.Remove(uEntry);
                        userCaDef.Entries.Add(uEntry);
                    }
                }
            }
        }
        
        /// <summary>
        /// Sort User entries based on the expand reference.
        /// </summary>
        /// <param name="expandCaDef">Expand configuration reference</param>
        /// <param name="expandPage">Expand configuration reference</param>
        /// <param name="userCaDef">User definition for the configuration</param>
        /// <param name="userPage">User definition for the configuration</param>
        /// <param name="userLayout">User definition for the layout</param>
        private void SortUserPageEntries(AlfaObjectViewDef expandCaDef, AlfaViewEntry expandPage, AlfaObjectViewDef userCaDef, AlfaViewEntry userPage, CALayout userLayout) {
            // Only Page entries have a sub entry order to align.
            if (expandPage == null || expandPage.Type != AlfaViewEntry.Types.Page)
                return;
            if (userPage == null || userPage.Type != AlfaViewEntry.Types.Page)
                return;

            // Do not sort if there is a custom layout
            if (userLayout != null && userLayout.TryGetValue(userPage.Name, out var userContLayout) && userContLayout.Count > 0)
                return;

            AlfaStrArray expandEntriesKeys = new AlfaStrArray();
            for (int i = 0; i < expandPage.SubEntries.Count; i++) {
                var expandSubEntry = expandPage.SubEntries[i];
                // Full sub entry keys with the Added suffix are used. RuntimePage sub entries get
                // a null runtime identifier here.
                string key = GeneratePersistentSubEntryKey(expandCaDef, expandPage, expandSubEntry, null, false, true);
                expandEntriesKeys.Add(key);
            }

            AlfaStrArray userEntriesKeys = new AlfaStrArray();
            for (int i = 0; i < userPage.SubEntries.Count; i++) {
                var userSubEntry = userPage.SubEntries[i];
                string key = GeneratePersistentSubEntryKey(userCaDef, userPage, userSubEntry, null, false, true);
                userEntriesKeys.Add(key);
            }

            // Hotfix to avoid adding custom pages to Plus (and Developer)
            for (int i = 0; i < userEntriesKeys.Count; i++) {
                // Any sub entry that expand does not have stops the sort for this page.
                if (!expandEntriesKeys.Contains(userEntriesKeys[i])) {
                    return;
                }
            }

            string expandEntriesKeysS = expandEntriesKeys.ToCommaString();
            string userEntriesKeysS = userEntriesKeys.ToCommaString();

            if (expandEntriesKeysS == userEntriesKeysS)
                return;

            // Sort the user entries by the expand configuration (will keep user entries in last place)
            for (int i = 0; i < expandPage.SubEntries.Count; i++) {
                AlfaViewEntry evSubEntry = expandPage.SubEntries[i];
                if (evSubEntry != null) {
                    var uSubEntry = FindEntry(userPage.SubEntries, evSubEntry);
                    if (uSubEntry != null) {
                        // Remove and re-add at the end, which effectively allow resorting them on the client view side
                        userPage.SubEntries.Remove(uSubEntry);
                        userPage.SubEntries.Add(uSubEntry);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds a page layout from the expand configuration to the user layout, if it doesn't exist there yet
        /// </summary>
        /// <param name="expandLayout">Layout from expand</param>
        /// <param name="userLayout">Layout from the user</param>
        /// <param name="newEntry">Page entry whose layout is added</param>
        private void AddExpandPageLayoutToUserLayout(CALayout expandLayout, CALayout userLayout, AlfaViewEntry newEntry) {
            // Only Page entries can bring a layout across, and only when expand has one for that
            // name.
            if (newEntry == null)
                return;
            
            if (expandLayout == null)
                return;
            
            if (newEntry.Type == AlfaViewEntry.Types.Page) {
                if (!expandLayout.ContainsKey(newEntry.Name))
                    return; // Nothing to add, no layout exists for the item
                
                var layout = expandLayout[newEntry.Name];
                // A new CALayout made here is only local. When the user has no layout, this add
                // does not reach the caller.
                if (userLayout == null) userLayout = new CALayout();
                else if (userLayout.ContainsKey(newEntry.Name)) return; // Nothing to add, something already existing

                // Add the entry from expand to the user layout, if new
                userLayout.Add(newEntry.Name, layout);
            }
        }

        /// <summary>
        /// Add a sub entry to a layout element
        /// </summary>
        /// <param name="caDef">Content area definition</param>
        /// <param name="subEntry">Sub entry to add</param>
        /// <param name="userLayout">User defined layout</param>
        private static void AddSubEntryToLayout(AlfaObjectViewDef caDef, AlfaViewEntry page, AlfaViewEntry subEntry, CALayout userLayout, bool bRegenerateUserDefinedLayout = true) {
            // Without a layout for the page, nothing is added. The grid then places items by list
            // order.
            if (userLayout == null)
                return;

            if (!userLayout.ContainsKey(page.Name))
                return;

            var userButtonLayout = userLayout[page.Name];
            if (userButtonLayout == null)
                return;
            // This key must equal the one AdaptLayout builds for the add. If it does not, the
            // check below does not stop a duplicate.
            var key = GeneratePersistentSubEntryKey(caDef, page, subEntry);

            if (userButtonLayout.ContainsKey(key))
                return;

            // AdaptLayout changes the shared page layout object. The ref only matters if it
            // replaces the object.
            AdaptLayout(ref userButtonLayout, true, subEntry, caDef.Name, page.Name);

            if (bRegenerateUserDefinedLayout) {
                // Regenerate user defined layout
                string userLayoutStr = userLayout != null && userLayout.Count > 0 ? JsonConvert.SerializeObject(userLayout, Formatting.Indented) : string.Empty;
                caDef.UserDefinedLayout = userLayoutStr;
            }
        }

        /// <summary>
        /// Remove a sub entry from a layout element
        /// </summary>
        /// <param name="caDef">Content area definition</param>
        /// <param name="subEntry">Sub entry to remove</param>
        /// <param name="userLayout">User defined layout</param>
        private static void RemoveSubEntryFromLayout(AlfaObjectViewDef caDef, AlfaViewEntry page, AlfaViewEntry subEntry, CALayout userLayout, bool bRegenerateUserDefinedLayout = true) {
            if (userLayout == null)
                return;

            if (!userLayout.ContainsKey(page.Name))
                return;

            var userButtonLayout = userLayout[page.Name];
            if (userButtonLayout == null)
                return;
            // This key is only used to check that the item exists. AdaptLayout builds its own key
            // for the removal.
            var key = GeneratePersistentSubEntryKey(caDef, page, subEntry);
            if (!userButtonLayout.ContainsKey(key))
                return;
            if (userButtonLayout[key] == null)
                return;

            // The layout item is removed only after the sub entry is gone from the page. If it is
            // still listed, the layout stays.
            if (FindEntry(page.SubEntries, subEntry) != null)
                return;
            AdaptLayout(ref userButtonLayout, false, subEntry, caDef.Name, page.Name);


            if (bRegenerateUserDefinedLayout) {
                // Regenerate user defined layout
                string userLayoutStr = userLayout != null && userLayout.Count > 0 ? JsonConvert.SerializeObject(userLayout, Formatting.Indented) : string.Empty;
                caDef.UserDefinedLayout = userLayoutStr;
            }
        }
        #endregion

        #region Delete user configurations

        /// <summary>
        /// Delete content area usage instance
        /// </summary>
        /// <param name="ms">Model source</param>
        /// <param name="aRef">Instance to delete</param>
        public static void DeleteConfigContentAreaUsageInstance(AlfaModelSource ms, AlfaReference aRef)
        {
            // Only expand config rows, IS_EXPAND_CONFIG = 1, are deleted. Other rows with the same
            // reference stay.
            string deleteCommand =
                $"DELETE FROM {Consts.AlfaContentAreaUsageTableName} WHERE REFSTR = '{aRef.ToString()}' " +
                 "AND IS_EXPAND_CONFIG = 1 ";
            ms.ExecuteNativeSqlDirect(deleteCommand);
        }

        /// <summary>
        /// Delete content area usage instance
        /// </summary>
        /// <param name="ms">Model source</param>
        /// <param name="aUserRef">User reference</param>
        /// <param name="aCaRef">Content area designer reference</param>
        public static void DeleteConfigContentAreaUsageInstance(AlfaModelSource ms, AlfaReference aUserRef, AlfaReference aCaRef) {
            // Deletes the expand config rows of one user for one content area.
            string deleteCommand =
                $"DELETE FROM {Consts.AlfaContentAreaUsageTableName} \r\n " +
                $" WHERE {Consts.AlfaContentAreaUsageTable_OWNER} = '{aUserRef.ToString()}'\r\n" +
                $" AND {Consts.AlfaContentAreaUsageTable_OBJECT} = '{aCaRef.ToString()}'\r\n" +
                 " AND IS_EXPAND_CONFIG = 1 ";
            ms.ExecuteNativeSqlDirect(deleteCommand);
        }

        /// <summary>
        /// Pushes a user configuration as expand configuration. Used by the Web Admin GUI
        /// </summary>
        /// <param name="ms">Model source to use</param>
        /// <param name="aDef">Definition to push to Expand memory</param>
        public static void PushContentAreaToExpand(AlfaModelSource ms, AlfaObjectViewDef aDef) {
            // Clear user hidden entries only for the Content Area Designer, for which we push a whole User configuration
            aDef.UserHiddenEntries.Clear();

            // Resets the ContentAreaItemWebStatus to avoid showing them on user side
            ResetContentAreaItemWebStatus(ref aDef);

            // GUIDEF stores the definition as XML, while the usage table stores JSON.
            string xmlContent = XmlSerializableUtils.WriteXmlContent(aDef);
            // Quotes are doubled for the SQL literal.
            string sqlUpdate =
                "UPDATE ALFA_GUIDEF " +
                 $"SET CONTENT = '{xmlContent.Replace(@"'", @"''")}'" +
                 $" WHERE REFSTR = '{aDef.Reference.ToString()}'";
            ms.ExecuteNativeSqlDirect(sqlUpdate);
        }
        
        /// <summary>
        /// Returns a command that pushes a user configuration as expand configuration. Used by the Web Admin GUI
        /// </summary>
        /// <param name="ms">Model source to use</param>
        /// <param name="aDef">Definition to push to Expand memory</param>
        public static string PushContentAreaToExpandCommand(AlfaModelSource ms, AlfaObjectViewDef aDef) {
            // Clear user hidden entries only for the Content Area Designer, for which we push a whole User configuration
            aDef.UserHiddenEntries.Clear();

            // Resets the ContentAreaItemWebStatus to avoid showing them on user side
            ResetContentAreaItemWebStatus(ref aDef);

            string xmlContent = XmlSerializableUtils.WriteXmlContent(aDef);
            string sqlUpdate =
                "UPDATE ALFA_GUIDEF " +
                $"SET CONTENT = '{xmlContent.Replace(@"'", @"''")}'" +
                $" WHERE REFSTR = '{aDef.Reference.ToString()}' ";

            return sqlUpdate;
        }

        /// <summary>
        /// Returns a command that pushes a user configuration to the database
        /// </summary>
        /// <param name="ms">Model source to use</param>
        /// <param name="aDef">Content area definition</param>
        /// <param name="aRef">Content area usage reference</param>
        /// <param name="layout">Layout for the user configuration</param>
        public static string PushContentAreaToUserContentAreaConfig(AlfaModelSource ms, AlfaObjectViewDef aDef, AlfaReference aRef, string layout) {
            // Clear user hidden entries only for the Content Area Designer, for which we push a whole User configuration
            aDef.UserHiddenEntries.Clear();

            // Resets the ContentAreaItemWebStatus to avoid showing them on user side
            ResetContentAreaItemWebStatus(ref aDef);

            // The content is always written. The layout column is set to the given text, or to
            // NULL when it is empty.
            string content = JsonUtils.SerializeObject(aDef, false, true);
            string sqlUpdate =
                $"UPDATE {Consts.AlfaContentAreaUsageTableName} \r\n" +
                $"SET {Consts.AlfaContentAreaUsageTable_CONTENT} = '{content.Replace(@"'", @"''")}' \r\n";
            if (!string.IsNullOrEmpty(layout)) {
                sqlUpdate +=
                    $", {Consts.AlfaContentAreaUsageTable_LAYOUT} = '{layout.Replace(@"'", @"''")}' \r\n";
            }
            else {
                sqlUpdate +=
                    $", {Consts.AlfaContentAreaUsageTable_LAYOUT} = NULL \r\n";
            }
            sqlUpdate += $" WHERE REFSTR = '{aRef.ToString()}' ";

            return sqlUpdate;
        }

        /// <summary>
        /// Get Layout string to save directly from the CA Layout
        /// </summary>
        /// <param name="caLayout">Content Area layout</param>
        /// <returns>Layout string</returns>
        public static string GetLayoutString(CALayout caLayout) {
            // A null or empty layout gives an empty string, never "{}".
            if (caLayout == null || caLayout.Count <= 0)
                return string.Empty;
            return JsonConvert.SerializeObject(caLayout, Formatting.Indented);
        }

        /// <summary>
        /// Gets a lyout definition from a string
        /// </summary>
        /// <param name="layoutStr">String containing the layout</param>
        /// <returns>The layout, or null if it cannot be parsed</returns>
        public static CALayout GetLayoutFromString(string layoutStr) {
            CALayout caLayout = null;
            try {
                // Invalid JSON is logged with the whole input and gives null. A null or empty
                // input string makes Json.NET throw, so it is logged and gives null too.
                caLayout = JsonConvert.DeserializeObject<CALayout>(layoutStr);
            } catch (Exception ex) {
                LogHelper.WriteError(LogSubjects.General, "Error parsing CA layout JSON:\r\n" + layoutStr + ":" + ex.Message);
            }

            return caLayout;
        }

        /// <summary>
        /// Sort the subentries of the cords from page entries from persisted layout, before saving the user configuration
        /// (order of the subentries is relevant in a Expand configuration)
        /// <para/> This method works releasing a Dictionary of (name of Subentry and subentry) because when deserializing our caLayout (contLayout) keys (in Json) for 
        ///     page cords no longer correspond with the name of the subentry they contain when one modifies resolution from 1920x1080 to 2560x1080, making the sorting process no longer work properly  
        /// </summary>
        /// <param name="aDef">Content area definition</param>
        public static void PushLayoutToExpand(AlfaObjectViewDef aDef) {
            // An empty or invalid stored layout gives null, and the sub entry order is left as it
            // is.
            CALayout aLayout = GetLayoutFromString(aDef.UserDefinedLayout);
            
            if (aLayout != null) {
                SortExpandSubEntriesFromLayout(aDef, aLayout);
            }
        }

        /// <summary>
        /// Checks if an evaluation type can be added to the content repository
        /// </summary>
        /// <param name="evt">Evaluation type</param>
        /// <returns>True if it has an icon based indicator and can be added to the content repository</returns>
        internal static bool IsContentRepositoryIndicator(EvaluationType evt) {
            // Besides the flag, at least one indicator type must use an Icon or IconAndWidget
            // view.
            if (!evt.AddToContentRepository)
                return false;
            return evt.IndicatorTypes.Cast<IndicatorType>().Any(indt => indt.ViewType == IndicatorType.Visualizaitons.Icon || indt.ViewType == IndicatorType.Visualizaitons.IconAndWidget);
        }
        #endregion

        #endregion

    }

}

/*
 * Keeps in memory the report folders, reports, templates and query controls of one model source,
 * filled either from the database (ReadFromDatabaseForRuntime) or from xml (ReadXml), and written
 * back with SaveIntoDatabase or WriteXml. Folders and reports are linked two ways, by parent
 * reference and by parent name, and the two Rescan methods rebuild one side from the other: a
 * database read turns references into names and then names into folder contents, while a save
 * rebuilds references from names. Design operations (add, remove, merge, rename) change the lists,
 * set Changed and queue removed references, which SaveIntoDatabase then writes or deletes in one
 * in-memory transaction. Runtime lookups by name or reference go through a replaceable resolver,
 * whose default loads the reports on first use and caches a case-insensitive name dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds the report definitions (reports, report folders and report templates) of a model
    /// source: reads them from the database or from xml, saves them back, keeps the report tree
    /// and resolves reports by name or reference at runtime.
    /// </summary>
    public partial class AlfaReportManager : IReportDesignManager, IReportRuntimeManager
    {
        /// <summary>Meta-model class of the report folders.</summary>
        public const string REPORTFOLDER_CLASS = "ALFA_REPORTFOLDER";
        /// <summary>Xml element of a query control (see AlfaReportControl).</summary>
        public const string XMLTAG_QUERYCONTROL = "QueryControl";

        /// <summary>
        /// Resolves the reports that are loaded by the manager. A resolver can be put in front of
        /// the manager's own lookup with ReplaceLoadedReportResolver (e.g. a report snapshot).
        /// </summary>
        public interface ILoadedReportsResolver
        {
            /// <summary>
            /// ManagerReportsResolver answers null for an empty name and for a name that matches no
            /// loaded report.
            /// </summary>
            AlfaReport GetReport(string aReportName);
            /// <summary>
            /// ManagerReportsResolver answers null for a null or empty reference and otherwise
            /// returns what the report list finds for it.
            /// </summary>
            AlfaReport GetReport(AlfaReference aReportRef);
        }

        /// <summary>The manager's own lookup in its loaded reports.</summary>
        private class ManagerReportsResolver : ILoadedReportsResolver
        {
            /// <summary>
            /// Being nested in AlfaReportManager, this resolver can call the manager's private
            /// FindLoadedReport overloads.
            /// </summary>
            private readonly AlfaReportManager manager;

            internal ManagerReportsResolver(AlfaReportManager aManager)
            {
                manager = aManager;
            }

            public AlfaReport GetReport(string aReportName)
            {
                return manager.FindLoadedReport(aReportName);
            }

            public AlfaReport GetReport(AlfaReference aReportRef)
            {
                return manager.FindLoadedReport(aReportRef);
            }
        }

        /// <summary>
        /// Set once by the constructor; every database read, save, transaction, class check and
        /// translation of this manager goes through it.
        /// </summary>
        private readonly AlfaModelSource ms;
        /// <summary>
        /// The list that FindLoadedReport hashes, the Rescan methods link into folders and
        /// SaveIntoDatabase stores.
        /// </summary>
        private readonly AlfaReportArray reports = new AlfaReportArray();
        private readonly AlfaReportFolderArray folders = new AlfaReportFolderArray();
        private readonly AlfaReportTemplateArray templates = new AlfaReportTemplateArray();
        /// <summary>
        /// In the shown code only ReadXml adds to this list and nothing clears it, so each ReadXml
        /// call appends its query controls to the ones already held.
        /// </summary>
        private readonly List<AlfaReportControl> queryControls = new List<AlfaReportControl>();
        /// <summary>
        /// Filled by QueueRemoval without empty or duplicate references; SaveIntoDatabase deletes
        /// these instances and empties the list only once the deletions have run.
        /// </summary>
        private readonly AlfaRefArray removedObjects = new AlfaRefArray();
        /// <summary>
        /// References of the instances that SaveObject created during the current save; a
        /// rolled-back save uses them to give those objects an empty reference again, so the next
        /// save creates them anew.
        /// </summary>
        private readonly AlfaRefArray createdObjects = new AlfaRefArray();
        /// <summary>
        /// Name cache for FindLoadedReport; null means it must be rebuilt, so every operation that
        /// adds, removes, renames or reloads reports sets it to null.
        /// </summary>
        private Dictionary<string, AlfaReport> reportHash;
        /// <summary>
        /// Never null: the constructor sets the manager's own lookup, and
        /// ReplaceLoadedReportResolver falls back to a new one when given null.
        /// </summary>
        private ILoadedReportsResolver resolver;
        /// <summary>
        /// True once a database or xml read has run, so EnsureLoaded does not read again even when
        /// that read found no reports; only Clear sets it back to false.
        /// </summary>
        private bool bLoaded = false;

        /// <summary>
        /// Defaults of the view handler settings; ReadXml overrides each with its attribute when
        /// that attribute is present, and WriteXml writes all of them back.
        /// </summary>
        private string assembly = "ITPlan";
        private string sqlReportAssemblyClass = "ITPlanSolution.SqlReport_ViewHandler";
        private string customReportAssemblyClass = "ITPlanSolution.CustomReport_ViewHandler";
        private string explorerReportAssemblyClass = "ITPlanSolution.CustomExplorerHtmlViewHandler";
        private string captureReportAssemblyClass = "ITPlanSolution.ARTIFACT_CaptureObjects_ViewHandler";
        private string dataWorkbenchAsmClass = "ITPlanSolution.DataWorkbenchReport_ViewHandler";

        #region construction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aModelSource">Model source whose reports are managed.</param>
        public AlfaReportManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
            // By default lookups go straight to this manager's own lists.
            resolver = new ManagerReportsResolver(this);
        }
        #endregion

        #region properties
        public AlfaModelSource MS
        {
            get { return ms; }
        }

        public AlfaReportArray Reports
        {
            get { return reports; }
        }

        public AlfaReportFolderArray ReportFolders
        {
            get { return folders; }
        }

        public AlfaReportTemplateArray Templates
        {
            get { return templates; }
        }

        /// <summary>
        /// The same list SaveIntoDatabase empties, so callers see the deletions still pending.
        /// </summary>
        public AlfaRefArray RemovedObjects
        {
            get { return removedObjects; }
        }

        /// <summary>Assembly that implements the report views.</summary>
        public string Assembly
        {
            get { return assembly; }
        }

        public string SqlReportAssemblyClass
        {
            get { return sqlReportAssemblyClass; }
        }

        public string CustomReportAssemblyClass
        {
            get { return customReportAssemblyClass; }
        }

        public string ExplorerReportAssemblyClass
        {
            get { return explorerReportAssemblyClass; }
        }

        public string CaptureReportAssemblyClass
        {
            get { return captureReportAssemblyClass; }
        }

        public string DataWorkbenchAsmClass
        {
            get { return dataWorkbenchAsmClass; }
        }
        #endregion

        #region static helpers
        /// <summary>
        /// Reads the usage entries (included/excluded/personal per owner) of a report.
        /// </summary>
        public static AlfaReportUsageArray ReadReportUsage(IAlfaContext context, AlfaReference aReportRef)
        {
            // An empty array is returned, never null, whether or not anything is found.
            AlfaReportUsageArray result = new AlfaReportUsageArray();
            AlfaModelSource aMS = context.ModelSource;
            // Without a model source, without a report reference, or when the model has no usage
            // class, nothing is queried at all.
            if (aMS == null || AlfaReference.IsNullOrEmpty(aReportRef) || aMS.FindClassByName(AlfaReportUsage.CLASS_REPORTUSAGE) == null)
                return result;

            AlfaSql sql = new AlfaSql(AlfaReportUsage.CLASS_REPORTUSAGE, "OWNER,REPORT,TYPE");
            // Selects the usage entries whose REPORT value contains this report's reference,
            // written in its SQL form.
            sql.Where = "(REPORT CONTAINS " + aReportRef.ToSqlString() + ")";
            AlfaDataSet ds = aMS.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReportUsage usage = new AlfaReportUsage();
                usage.Reference = ds[i].Reference;
                // A missing OWNER or REPORT value becomes AlfaReference.Empty, so each entry
                // always carries non-null references.
                usage.Owner = ds.GetReference(i, "OWNER") ?? AlfaReference.Empty;
                usage.Report = ds.GetReference(i, "REPORT") ?? AlfaReference.Empty;
                AlfaReportUsage.Types aType;
                // TYPE is parsed ignoring case; a text matching no member of Types leaves Type at
                // whatever AlfaReportUsage sets by default.
                if (Enum.TryParse(ds.GetString(i, "TYPE", false), true, out aType))
                    usage.Type = aType;
                result.Add(usage);
            }
            return result;
        }

        /// <summary>
        /// Reads the usage entries of every report whose owner is the user, the profile or one of
        /// the user's groups: what the REST API checks before it runs a report for that user.
        /// </summary>
        public static AlfaReportUsageArray ReadUsageForUser(IAlfaContext context, AlfaReference aUserRef, AlfaReference aProfileRef, AlfaRefArray aUserGroups)
        {
            // The same shape as ReadReportUsage, but filtered by owner instead of by report.
            AlfaReportUsageArray result = new AlfaReportUsageArray();
            AlfaModelSource aMS = context.ModelSource;
            if (aMS == null || aMS.FindClassByName(AlfaReportUsage.CLASS_REPORTUSAGE) == null)
                return result;

            // One condition per owner; for a user U and groups G1 and G2 the filter becomes
            // "(OWNER CONTAINS U) OR (OWNER CONTAINS G1) OR (OWNER CONTAINS G2)".
            var owners = new System.Collections.Generic.List<string>();
            if (!AlfaReference.IsNullOrEmpty(aUserRef))
                owners.Add("(OWNER CONTAINS " + aUserRef.ToSqlString() + ")");
            if (!AlfaReference.IsNullOrEmpty(aProfileRef))
                owners.Add("(OWNER CONTAINS " + aProfileRef.ToSqlString() + ")");
            // A null group list is allowed and simply adds no conditions.
            for (int i = 0; aUserGroups != null && i < aUserGroups.Count; i++)
                owners.Add("(OWNER CONTAINS " + aUserGroups[i].ToSqlString() + ")");
            // With no user, profile or group there is no condition to join, so the query is not
            // run rather than being run without a filter.
            if (owners.Count == 0)
                return result;

            AlfaSql sql = new AlfaSql(AlfaReportUsage.CLASS_REPORTUSAGE, "OWNER,REPORT,TYPE");
            sql.Where = string.Join(" OR ", owners);
            AlfaDataSet ds = aMS.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReportUsage usage = new AlfaReportUsage();
                usage.Reference = ds[i].Reference;
                usage.Owner = ds.GetReference(i, "OWNER") ?? AlfaReference.Empty;
                usage.Report = ds.GetReference(i, "REPORT") ?? AlfaReference.Empty;
                AlfaReportUsage.Types aType;
                if (Enum.TryParse(ds.GetString(i, "TYPE", false), true, out aType))
                    usage.Type = aType;
                result.Add(usage);
            }
            return result;
        }

        /// <summary>
        /// Reads the reports that take part in the DataWorkbench: those whose DataWorkbench
        /// accessibility is configured (access granted or denied).
        /// </summary>
        public static AlfaReportArray ReadReportsForDataWorkbench(AlfaModelSource aMS)
        {
            // A separate manager is read, so the state of any other manager instance is left
            // untouched.
            AlfaReportManager manager = new AlfaReportManager(aMS);
            manager.ReadFromDatabaseForRuntime();
            AlfaReportArray result = new AlfaReportArray();
            for (int i = 0; i < manager.reports.Count; i++)
            {
                AlfaReport report = manager.reports[i];
                // Reports whose accessibility is set to any other value are left out.
                if (report.DataWorkbenchAccessibility == DataWorkbenchReportAccessRight.Access ||
                    report.DataWorkbenchAccessibility == DataWorkbenchReportAccessRight.NoAccess)
                    result.Add(report);
            }
            return result;
        }

        /// <summary>
        /// Parses a query text (AQL or Alfa SQL) into a query whose search root is prepared.
        /// Throws when the text does not parse or its root class is unknown.
        /// </summary>
        public static AlfaSqlQuery CreateAlfaSqlQuery(IAlfaContext context, string aSql)
        {
            AlfaModelSource aMS = context.ModelSource;
            // The parser is chosen from the text itself, so the same call accepts either query
            // language.
            AlfaSqlParser parser = AlfaSqlParser.GetParser(aSql, aMS);
            AlfaSqlQuery result = parser.CreateQuery(aSql);
            if (result == null || result.SearchRoot == null)
                throw new AlfaCoreException(Tr.Translate("Error while initializing the query."));

            AlfaClass cls;
            // A standard query names its root class directly; for any other query the root's name
            // is an alias that ClassAliasList maps to the class name.
            if (result.IsStandardQuery)
                cls = aMS.FindClassByName(result.SearchRoot.Name);
            else
                cls = aMS.FindClassByName((string)result.ClassAliasList[result.SearchRoot.Name]);
            if (cls == null)
                throw new AlfaCoreException(Tr.Translate("Class") + ": \"" + result.SearchRoot.Name + "\" " + Tr.Translate("not found."));
            // The root is prepared only after its class has been found, so the query returned
            // always has a resolved root.
            result.PrepareSearchRoot(cls);
            return result;
        }
        #endregion

        #region reading
        /// <summary>
        /// Templates and query controls are kept; because bLoaded becomes false, the next runtime
        /// lookup reads the database again through EnsureLoaded.
        /// </summary>
        public void Clear()
        {
            reports.Clear();
            folders.Clear();
            removedObjects.Clear();
            createdObjects.Clear();
            reportHash = null;
            bLoaded = false;
        }

        /// <summary>Reads folders and reports for the designer; pending removals are dropped.</summary>
        public void ReadFromDatabase()
        {
            // After a designer read the lists match the database, so pending deletions and created
            // references from earlier edits no longer apply.
            ReadFromDatabaseForRuntime();
            removedObjects.Clear();
            createdObjects.Clear();
        }

        /// <summary>Reads all folders and reports of the model source.</summary>
        public void ReadFromDatabaseForRuntime()
        {
            reports.Clear();
            folders.Clear();
            reportHash = null;
            // The flag is set before any reading, so EnsureLoaded treats the manager as loaded
            // even if this read yields no reports.
            bLoaded = true;

            // A model without the folder class gets no folders, and every report then ends up as a
            // root report.
            if (ms.FindClassByName(REPORTFOLDER_CLASS) != null)
            {
                AlfaDataSet ds = ms.GetDataSet(new AlfaSql(REPORTFOLDER_CLASS, "NAME,CAPTION,DESCRIPTION,PARENT,ACCESSIBILITY,VISIBILITY"));
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReportFolder folder = new AlfaReportFolder();
                    folder.GetFromDataSet(ds, i);
                    folders.Add(folder);
                }
            }

            // GetClassProperties supplies the column list to select; an empty list means there is
            // nothing to read and the reports stay empty.
            string props = AlfaReport.GetClassProperties(ms);
            if (props != "")
            {
                AlfaDataSet ds = ms.GetDataSet(new AlfaSql(AlfaReportBase.REPORT_CLASS, props));
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReport report = new AlfaReport();
                    try
                    {
                        report.GetFromDataSet(ds, i);
                    }
                    catch (Exception e)
                    {
                        // A report that cannot be read is logged and left out.
                        LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                        continue;
                    }
                    reports.Add(report);
                }
            }
            // References read from the database are first turned into parent names, and the tree
            // is then rebuilt from those names, so both links agree after a load.
            RescanParentNamesByHierarchy();
            RescanHierarchyByParentNames();
        }
        #endregion

        #region runtime lookup
        /// <summary>
        /// Delegates to the current resolver; after ReplaceLoadedReportResolver the manager's own
        /// lists are consulted only if the new resolver does so itself.
        /// </summary>
        public AlfaReport GetReport(string aReportName)
        {
            return resolver.GetReport(aReportName);
        }

        public AlfaReport GetReport(AlfaReference aReportRef)
        {
            return resolver.GetReport(aReportRef);
        }

        /// <summary>
        /// Returns the previous resolver so a caller can put it back later; passing null restores
        /// the manager's own lookup.
        /// </summary>
        public ILoadedReportsResolver ReplaceLoadedReportResolver(ILoadedReportsResolver aNewResolver)
        {
            ILoadedReportsResolver old = resolver;
            resolver = aNewResolver ?? new ManagerReportsResolver(this);
            return old;
        }

        private void EnsureLoaded()
        {
            // Loads only when nothing has been read yet, the report list is empty and a database
            // is attached; a list filled by AddReport alone also prevents the load.
            if (!bLoaded && reports.Count == 0 && ms != null && ms.DB != null)
                ReadFromDatabaseForRuntime();
        }

        private AlfaReport FindLoadedReport(string aReportName)
        {
            if (string.IsNullOrEmpty(aReportName))
                return null;
            EnsureLoaded();
            // The cache is rebuilt when it was dropped or when its size no longer equals the
            // number of reports.
            if (reportHash == null || reportHash.Count != reports.Count)
            {
                reportHash = new Dictionary<string, AlfaReport>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reports.Count; i++)
                {
                    // Keys ignore case, so of two reports whose names differ only in case the
                    // first one in the list is the one hashed.
                    if (!reportHash.ContainsKey(reports[i].Name))
                        reportHash.Add(reports[i].Name, reports[i]);
                }
            }
            AlfaReport result;
            // A hit counts only if the report still bears that name: a report hashed as "Sales"
            // and then renamed to "Revenue" is still under the key "Sales", fails this check and
            // sends the lookup to the list search.
            if (reportHash.TryGetValue(aReportName, out result) && result.Name.Equals(aReportName, StringComparison.OrdinalIgnoreCase))
                return result;
            // The hash may be out of date after a rename; fall back to the list.
            return reports.Find(aReportName, true);
        }

        private AlfaReport FindLoadedReport(AlfaReference aReportRef)
        {
            if (AlfaReference.IsNullOrEmpty(aReportRef))
                return null;
            EnsureLoaded();
            // Reference lookups do not use the name cache; they always search the report list.
            return reports.Find(aReportRef);
        }

        /// <summary>
        /// Lets code that renames reports outside the manager force the next name lookup to rebuild
        /// the cache.
        /// </summary>
        public void ClearReportHash()
        {
            reportHash = null;
        }

        /// <summary>A report has an assistant of its own or inherits the one of its template.</summary>
        public bool HasAssistant(AlfaReport aReport)
        {
            if (aReport == null)
                return false;
            if (!string.IsNullOrEmpty(aReport.Assistant))
                return true;
            // The template name is used as stored, without trimming, and a template counts only
            // when it has a design class.
            AlfaReportTemplate templ = string.IsNullOrEmpty(aReport.Template) ? null : templates.FindByName(aReport.Template);
            return templ != null && !string.IsNullOrEmpty(templ.DesignClass);
        }

        /// <summary>The query control configured for a property of a class, or null.</summary>
        public AlfaReportControl GetReportControl(string aClassName, string aPropertyName)
        {
            // Both names are compared ignoring case; the first control in the order they were read
            // wins.
            for (int i = 0; i < queryControls.Count; i++)
            {
                AlfaReportControl rc = queryControls[i];
                if (string.Equals(rc.ClassName, aClassName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(rc.PropertyName, aPropertyName, StringComparison.OrdinalIgnoreCase))
                    return rc;
            }
            return null;
        }
        #endregion

        #region hierarchy
        /// <summary>
        /// Deduces the hierarchy from the parent names: fills the folders' contents and sets the
        /// parent references. The user names are not touched.
        /// </summary>
        public AlfaReportTree RescanHierarchyByParentNames()
        {
            // A new tree is built on every call, and the folders' contents are emptied first, so
            // repeated rescans never add an entry twice.
            AlfaReportTree tree = new AlfaReportTree();
            for (int i = 0; i < folders.Count; i++)
            {
                folders[i].Folders.Clear();
                folders[i].Reports.Clear();
            }
            for (int i = 0; i < folders.Count; i++)
            {
                AlfaReportFolder folder = folders[i];
                AlfaReportFolder parentFolder = FindParentFolder(folder);
                // A folder whose parent name is its own name becomes a root instead of its own
                // child.
                if (parentFolder != null && parentFolder != folder)
                {
                    // The reference copied here is empty for a folder not yet saved, which is why
                    // SaveIntoDatabase rescans again after saving the folders.
                    folder.Parent = parentFolder.Reference;
                    parentFolder.Folders.Add(folder);
                }
                else
                {
                    folder.Parent = AlfaReference.Empty;
                    tree.RootFolders.Add(folder);
                }
            }
            for (int i = 0; i < reports.Count; i++)
            {
                AlfaReport report = reports[i];
                // A report whose parent name matches no folder becomes a root report and its
                // Parent is reset to empty.
                AlfaReportFolder parentFolder = FindParentFolder(report);
                if (parentFolder != null)
                {
                    report.Parent = parentFolder.Reference;
                    parentFolder.Reports.Add(report);
                }
                else
                {
                    report.Parent = AlfaReference.Empty;
                    tree.RootReports.Add(report);
                }
            }
            // The tree is sorted before it is returned, so callers always get its entries in
            // sorted order.
            tree.Sort();
            return tree;
        }

        private AlfaReportFolder FindParentFolder(AlfaReportBase anObj)
        {
            // An empty parent name means a root object and is not looked up.
            return string.IsNullOrEmpty(anObj.ParentName) ? null : folders.Find(anObj.ParentName);
        }

        /// <summary>Ignores the current parent names and sets them from the parent references.</summary>
        public void RescanParentNamesByHierarchy()
        {
            for (int i = 0; i < folders.Count; i++)
                SetParentNameByReference(folders[i]);
            for (int i = 0; i < reports.Count; i++)
                SetParentNameByReference(reports[i]);
        }

        private void SetParentNameByReference(AlfaReportBase anObj)
        {
            // A reference that matches no loaded folder yields an empty parent name, so the next
            // RescanHierarchyByParentNames turns the object into a root.
            AlfaReportFolder parentFolder = AlfaReference.IsNullOrEmpty(anObj.Parent) ? null : folders.Find(anObj.Parent);
            anObj.ParentName = parentFolder != null ? parentFolder.Name : "";
        }

        /// <summary>
        /// Each call rebuilds the whole hierarchy, which also resets every Parent reference from
        /// the parent names.
        /// </summary>
        public void GetRootFolders(AlfaReportFolderArray rootFolders)
        {
            rootFolders.AddRange(RescanHierarchyByParentNames().RootFolders);
        }

        public void GetRootReports(AlfaReportArray rootReports)
        {
            rootReports.AddRange(RescanHierarchyByParentNames().RootReports);
        }

        public void AddFolder(AlfaReportFolder aFolder)
        {
            // A folder already in the list is not added twice, but it is always marked as changed
            // so the next save stores it.
            if (!folders.Contains(aFolder))
                folders.Add(aFolder);
            aFolder.Changed = true;
        }

        public void RemoveFolder(AlfaReportFolder aFolder)
        {
            // The reference is queued for deletion only if the folder was stored; an unsaved
            // folder is just dropped from the list.
            folders.Remove(aFolder);
            QueueRemoval(aFolder.Reference);
        }

        public void AddReport(AlfaReport aReport)
        {
            if (!reports.Contains(aReport))
                reports.Add(aReport);
            aReport.Changed = true;
            // The name cache is dropped because the report list has changed.
            reportHash = null;
        }

        public void RemoveReport(AlfaReport aReport)
        {
            reports.Remove(aReport);
            reportHash = null;
            QueueRemoval(aReport.Reference);
        }

        private void QueueRemoval(AlfaReference aRef)
        {
            // Empty references belong to objects never stored, and a duplicate would only delete
            // the same instance twice.
            if (!AlfaReference.IsNullOrEmpty(aRef) && !removedObjects.Contains(aRef))
                removedObjects.Add(aRef);
        }

        public void MakeRoot(AlfaReportBase anObj)
        {
            // Both the reference and the name are cleared, so whichever rescan runs next keeps the
            // object at the root.
            anObj.Parent = AlfaReference.Empty;
            anObj.ParentName = "";
            anObj.Changed = true;
        }

        /// <summary>
        /// Sets the parent reference and parent name together so both rescans agree; a null folder
        /// makes the object a root.
        /// </summary>
        public void ChangeParent(AlfaReportBase anObj, AlfaReportFolder newParent)
        {
            if (newParent == null)
            {
                MakeRoot(anObj);
                return;
            }
            anObj.Parent = newParent.Reference;
            anObj.ParentName = newParent.Name;
            anObj.Changed = true;
        }
        #endregion

        #region design operations
        /// <summary>Marks a report object as changed (and adds a report that is not yet known).</summary>
        public void ChangeObject(object anObj)
        {
            AlfaReportBase repObj = anObj as AlfaReportBase;
            // Anything that is not a report object is ignored.
            if (repObj == null)
                return;
            repObj.Changed = true;
            // Unknown reports and folders go through AddReport or AddFolder, which also drop the
            // name cache for reports.
            if (repObj is AlfaReport && !reports.Contains((AlfaReport)repObj))
                AddReport((AlfaReport)repObj);
            else if (repObj is AlfaReportFolder && !folders.Contains((AlfaReportFolder)repObj))
                AddFolder((AlfaReportFolder)repObj);
        }

        /// <summary>Renames the uses of a report (navigation targets, parameter lists) in the other reports.</summary>
        public void RenameReportUsedInOtherReports(string oldName, string newName)
        {
            // Nothing is done for an empty old name or an unchanged name.
            if (string.IsNullOrEmpty(oldName) || oldName == newName)
                return;
            for (int i = 0; i < reports.Count; i++)
            {
                AlfaReport report = reports[i];
                // The renamed report itself, which already carries the new name, is not rewritten.
                if (report.Name == newName)
                    continue;
                // A Url equal to the old name is a navigation target to the renamed report.
                if (report.Url == oldName)
                {
                    report.Url = newName;
                    report.Changed = true;
                }
                if (!string.IsNullOrEmpty(report.Parameters))
                {
                    // Parameters are compared after trimming; "A, Old ,B" with old name "Old" and
                    // new name "New" splits into "A", " Old ", "B", and the match is replaced and
                    // joined to "A,New,B".
                    string[] parts = report.Parameters.Split(',');
                    bool bFound = false;
                    for (int k = 0; k < parts.Length; k++)
                    {
                        if (parts[k].Trim() == oldName)
                        {
                            parts[k] = newName;
                            bFound = true;
                        }
                    }
                    if (bFound)
                    {
                        report.Parameters = string.Join(",", parts);
                        report.Changed = true;
                    }
                }
            }
            // Reports may have been changed, so the name cache is rebuilt on the next lookup.
            reportHash = null;
        }

        public void RenameClass(string anOldName, string aNewName)
        {
            // Each report updates its own references to the class; the manager only passes on the
            // model source and both names.
            for (int i = 0; i < reports.Count; i++)
                reports[i].RenameClass(ms, anOldName, aNewName);
        }

        public string GetUniqueReportName(string aName)
        {
            string name = aName;
            // Suffixes are appended to the original name, not to the last attempt: with "Sales"
            // and "Sales_1" taken the result is "Sales_2".
            for (int i = 1; reports.Find(name, true) != null; i++)
                name = aName + "_" + i;
            return name;
        }

        public string GetUniqueFolderName(string aName)
        {
            string name = aName;
            for (int i = 1; folders.Find(name, true) != null; i++)
                name = aName + "_" + i;
            return name;
        }

        /// <summary>The editable class view reports that the report's parameters name.</summary>
        public IEnumerable<MetamodelObjectIdentifier> GetReportsUseByEditableClassViewReport(AlfaReport aReport)
        {
            // Lazy: the lists are read when the result is enumerated, not when the method is
            // called.
            if (aReport == null || string.IsNullOrEmpty(aReport.Parameters))
                yield break;
            // Every comma-separated parameter that names another loaded report is yielded in
            // parameter order, so a name listed twice is yielded twice.
            foreach (string part in aReport.Parameters.Split(','))
            {
                AlfaReport used = reports.Find(part.Trim(), true);
                if (used != null && used != aReport)
                    yield return new MetamodelObjectIdentifier("Report", used.Name);
            }
        }

        /// <summary>The editable class view reports applying to the same class as the capture report.</summary>
        public IEnumerable<MetamodelObjectIdentifier> GetReportsUseByCaptureReport(AlfaReport aReport)
        {
            // Nothing is yielded for a report with no class to apply to.
            if (aReport == null || string.IsNullOrEmpty(aReport.ApplyToClass))
                yield break;
            for (int i = 0; i < reports.Count; i++)
            {
                AlfaReport rep = reports[i];
                // The class names are compared with ==, so they must match exactly, including
                // case.
                if (rep != aReport && rep.IsEditableClassViewReport && rep.ApplyToClass == aReport.ApplyToClass)
                    yield return new MetamodelObjectIdentifier("Report", rep.Name);
            }
        }

        /// <summary>True when there are no reports or folders and no report object is to be deleted.</summary>
        public bool IsEmpty(AlfaMMUpdateObjectInfoArray toDelete = null)
        {
            // Any report or folder in the lists makes the manager non-empty regardless of
            // toDelete.
            if (reports.Count > 0 || folders.Count > 0)
                return false;
            if (toDelete == null)
                return true;
            // A Delete entry for a report or folder means there is still something to remove, so
            // the manager does not count as empty.
            return !toDelete.GetInfos("Report").Concat(toDelete.GetInfos("ReportFolder"))
                .Any(oi => oi.Mode == AlfaMMUpdateObjectInfo.Modes.Delete);
        }

        /// <summary>Removes every public report and folder (the configuration part).</summary>
        public void RemoveConfiguration()
        {
            // Runs backwards because RemoveReport shrinks the list being walked.
            for (int i = reports.Count - 1; i >= 0; i--)
            {
                if (reports[i].Accessibility == AlfaAccessibility.Public)
                    RemoveReport(reports[i]);
            }
            // Also backwards, for the same reason with RemoveFolder.
            for (int i = folders.Count - 1; i >= 0; i--)
            {
                if (folders[i].Accessibility == AlfaAccessibility.Public)
                    RemoveFolder(folders[i]);
            }
        }

        /// <summary>
        /// Merges the reports and folders of another manager, matched by name. Only public objects
        /// are added or overwritten, except for a system merge; bReplace removes the objects
        /// missing from the source; updateInfo lists explicit deletions.
        /// </summary>
        public void MergeContent(IReportDesignManager srcManager, bool bReplace, bool bSystem, AlfaMMUpdateObjectInfoArray updateInfo = null)
        {
            // Folders are merged before reports, and the final rescan links both by the parent
            // names copied from the source.
            for (int i = 0; i < srcManager.ReportFolders.Count; i++)
            {
                AlfaReportFolder src = srcManager.ReportFolders[i];
                // Matching is by name only; references of the two managers are never compared.
                AlfaReportFolder trg = folders.Find(src.Name);
                if (trg == null)
                {
                    if (bSystem || src.Accessibility == AlfaAccessibility.Public)
                    {
                        trg = new AlfaReportFolder();
                        XmlSerializableUtils.Copy(src, AlfaReportBase.XMLTAG_FOLDER, trg);
                        // The copy carries the source's reference, which belongs to another store,
                        // so it is cleared and the save creates a new instance.
                        trg.Reference = AlfaReference.Empty;
                        AddFolder(trg);
                    }
                }
                else if (bSystem || trg.Accessibility == AlfaAccessibility.Public && src.Accessibility == AlfaAccessibility.Public)
                {
                    // Reached for a system merge, or when both the existing and the incoming
                    // folder are public; the existing reference is kept so the save updates the
                    // same instance.
                    AlfaReference aRef = trg.Reference;
                    XmlSerializableUtils.Copy(src, AlfaReportBase.XMLTAG_FOLDER, trg);
                    trg.Reference = aRef;
                    trg.Changed = true;
                }
            }
            for (int i = 0; i < srcManager.Reports.Count; i++)
            {
                AlfaReport src = srcManager.Reports[i];
                AlfaReport trg = reports.Find(src.Name);
                if (trg == null)
                {
                    if (bSystem || src.Accessibility == AlfaAccessibility.Public)
                    {
                        trg = new AlfaReport();
                        XmlSerializableUtils.Copy(src, AlfaReportBase.XMLTAG_REPORT, trg);
                        trg.Reference = AlfaReference.Empty;
                        AddReport(trg);
                    }
                }
                else if (bSystem || trg.Accessibility == AlfaAccessibility.Public && src.Accessibility == AlfaAccessibility.Public)
                {
                    AlfaReference aRef = trg.Reference;
                    XmlSerializableUtils.Copy(src, AlfaReportBase.XMLTAG_REPORT, trg);
                    trg.Reference = aRef;
                    trg.Changed = true;
                }
            }
            // Objects missing from the source are removed only if IsRemovable allows it for this
            // kind of merge.
            if (bReplace)
            {
                // Backwards, because RemoveReport and RemoveFolder shrink the lists being walked.
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    AlfaReport trg = reports[i];
                    if (srcManager.Reports.Find(trg.Name) == null && IsRemovable(trg, bSystem))
                        RemoveReport(trg);
                }
                for (int i = folders.Count - 1; i >= 0; i--)
                {
                    AlfaReportFolder trg = folders[i];
                    if (srcManager.ReportFolders.Find(trg.Name) == null && IsRemovable(trg, bSystem))
                        RemoveFolder(trg);
                }
            }
            // Explicit deletions follow the same public-only rule unless the merge is a system
            // merge.
            if (updateInfo != null)
            {
                foreach (AlfaMMUpdateObjectInfo oi in updateInfo.GetInfos("Report"))
                {
                    // Entries with any mode other than Delete are skipped.
                    AlfaReport trg = oi.Mode == AlfaMMUpdateObjectInfo.Modes.Delete ? reports.Find(oi.Name) : null;
                    if (trg != null && (bSystem || trg.Accessibility == AlfaAccessibility.Public))
                        RemoveReport(trg);
                }
                foreach (AlfaMMUpdateObjectInfo oi in updateInfo.GetInfos("ReportFolder"))
                {
                    AlfaReportFolder trg = oi.Mode == AlfaMMUpdateObjectInfo.Modes.Delete ? folders.Find(oi.Name) : null;
                    if (trg != null && (bSystem || trg.Accessibility == AlfaAccessibility.Public))
                        RemoveFolder(trg);
                }
            }
            // Rebuilds folder contents and parent references from the merged parent names.
            RescanHierarchyByParentNames();
        }

        // A system merge removes only non-public objects, a normal merge only public ones.
        private static bool IsRemovable(AlfaReportBase anObj, bool bSystem)
        {
            // A system merge removes only non-public objects and a normal merge only public ones.
            bool bPublic = anObj.Accessibility == AlfaAccessibility.Public;
            return bSystem ? !bPublic : bPublic;
        }
        #endregion

        #region saving
        public void SaveIntoDatabase()
        {
            // The parameterless save always stores translations.
            SaveIntoDatabase(true);
        }

        /// <summary>
        /// Stores the changed and new folders and reports and deletes the removed ones in one
        /// transaction; bTranslate also stores the translations of the captions and descriptions.
        /// </summary>
        public void SaveIntoDatabase(bool bTranslate)
        {
            bool commit = false;
            // Parent references are rebuilt from the parent names before anything is written.
            RescanHierarchyByParentNames();
            // All writes and deletions share one in-memory transaction, committed or rolled back
            // together in the finally block.
            ms.StartInMemoryTransaction(true);
            try
            {
                // Folders first, so that the reports can refer to their new references.
                for (int i = 0; i < folders.Count; i++)
                    SaveObject(folders[i], REPORTFOLDER_CLASS, bTranslate);
                // Rescanning after the folder save puts the references of newly created folders
                // into their children before the next loops write them.
                RescanHierarchyByParentNames();
                for (int i = 0; i < folders.Count; i++)
                {
                    if (folders[i].Changed)
                        SaveObject(folders[i], REPORTFOLDER_CLASS, bTranslate);
                }
                for (int i = 0; i < reports.Count; i++)
                    SaveObject(reports[i], AlfaReportBase.REPORT_CLASS, bTranslate);
                // Deletions cascade and run after all saves, inside the same transaction.
                for (int i = 0; i < removedObjects.Count; i++)
                    ms.DeleteInstanceCascade(new AlfaInstRef(removedObjects[i]));
                // The queue is emptied inside the try, so a failed save keeps the removals queued
                // for the next attempt.
                removedObjects.Clear();
                commit = true;
            }
            finally
            {
                // Ends the transaction whatever happened: committing only if every step above
                // completed, otherwise rolling back.
                ms.EndInMemoryTransaction(commit);
                if (commit)
                {
                    for (int i = 0; i < folders.Count; i++)
                        folders[i].Changed = false;
                    for (int i = 0; i < reports.Count; i++)
                        reports[i].Changed = false;
                    createdObjects.Clear();
                }
                else
                {
                    // The created instances were rolled back: forget their references.
                    ResetCreatedReferences();
                }
            }
        }

        /// <summary>
        /// Objects created during a rolled-back save get an empty reference again, so the next save
        /// creates them instead of updating instances that no longer exist.
        /// </summary>
        private void ResetCreatedReferences()
        {
            for (int i = 0; i < folders.Count; i++)
            {
                if (createdObjects.Contains(folders[i].Reference))
                    folders[i].Reference = AlfaReference.Empty;
            }
            for (int i = 0; i < reports.Count; i++)
            {
                if (createdObjects.Contains(reports[i].Reference))
                    reports[i].Reference = AlfaReference.Empty;
            }
            createdObjects.Clear();
        }

        private void SaveObject(AlfaReportBase anObj, string aClassName, bool bTranslate)
        {
            // Objects that are stored and unchanged are skipped; new objects are always written,
            // changed or not.
            if (!anObj.Changed && !anObj.Reference.IsEmpty)
                return;
            AlfaInstance anInst;
            if (anObj.Reference.IsEmpty)
            {
                anInst = ms.Context.CreateInstance(aClassName);
                // The new reference is recorded so a rollback can undo it through
                // ResetCreatedReferences.
                createdObjects.Add(anInst.Reference);
            }
            else
            {
                anInst = ms.Context.GetInstanceForUpdate(anObj.Reference);
            }
            // Values go into the instance before translations, so the translations are written on
            // top of the new values.
            anObj.PutIntoInstance(anInst);
            if (bTranslate)
                Translate(anObj, anInst);
            anObj.Changed = false;
        }

        /// <summary>Stores the caption and description translations of every data culture.</summary>
        private void Translate(AlfaReportBase anObj, AlfaInstance anInst)
        {
            // Caption and description are translated for each data culture of the model source.
            AlfaIntArray cultures = ms.MultiCultureManager.DataCultures;
            for (int i = 0; i < cultures.Count; i++)
            {
                TranslateValue(anInst, "CAPTION", anObj.CaptionRealValue, cultures[i]);
                TranslateValue(anInst, "DESCRIPTION", anObj.Description, cultures[i]);
            }
        }

        private static void TranslateValue(AlfaInstance anInst, string aProp, string anOriginal, int culture)
        {
            // A translation is stored only when it is non-empty and differs from the original;
            // otherwise it is cleared. A caption "Sales" that comes back as "Sales" for a culture
            // clears that culture's translation.
            string tr = string.IsNullOrEmpty(anOriginal) ? "" : Tr.TranslateMM(anOriginal, culture);
            if (!string.IsNullOrEmpty(tr) && tr != anOriginal)
                anInst.PutValueTranslation(aProp, tr, culture);
            else
                anInst.ClearValueTranslation(aProp, culture);
        }

        /// <summary>Writes the translations of all stored folders and reports.</summary>
        public void UpdateTranslation()
        {
            // An already running transaction is joined: this method then neither starts nor ends
            // one, and leaves committing to its owner.
            bool startTransaction = ms.GetActiveTransaction() == null;
            if (startTransaction)
                ms.StartInMemoryTransaction(true);
            bool commit = false;
            try
            {
                foreach (AlfaReportBase anObj in folders.Cast<AlfaReportBase>().Concat(reports))
                {
                    // Objects never stored have no instance to translate.
                    if (anObj.Reference.IsEmpty)
                        continue;
                    AlfaInstance anInst = ms.GetInstanceForUpdate(anObj.Reference);
                    if (anInst != null)
                        Translate(anObj, anInst);
                }
                commit = true;
            }
            finally
            {
                if (startTransaction)
                    ms.EndInMemoryTransaction(commit);
            }
        }

        /// <summary>
        /// Copies the captions and descriptions into the configuration culture (from the given
        /// culture's texts) and saves the public, visible objects again. Returns an error text or "".
        /// </summary>
        public string UpdateConfigTexts(AlfaMMCulture fromCulture = null)
        {
            string errStr = "";
            try
            {
                // The lists are read again from the database first, so in-memory changes not yet
                // saved are discarded.
                ReadFromDatabase();
                int configCulture = ms.MultiCultureManager.DefaultCulture.ConfigCulture;
                // Texts are copied only when a source culture is given and its base culture
                // differs from the configuration culture.
                bool bCopy = fromCulture != null && fromCulture.BaseCulture != configCulture;
                ms.StartInMemoryTransaction(true);
                bool commit = false;
                try
                {
                    foreach (AlfaReportBase anObj in folders.Cast<AlfaReportBase>().Concat(reports))
                    {
                        // Only stored, public and visible folders and reports are rewritten.
                        if (anObj.Reference.IsEmpty || anObj.Accessibility != AlfaAccessibility.Public || anObj.Visibility != Visibility.Visible)
                            continue;
                        AlfaInstance anInst = ms.GetInstanceForUpdate(anObj.Reference);
                        if (anInst == null)
                            continue;
                        if (bCopy)
                        {
                            anInst.PutValueTranslation("CAPTION", anObj.CaptionRealValue, configCulture);
                            anInst.PutValueTranslation("DESCRIPTION", anObj.Description, configCulture);
                        }
                        // The object's values are written back into the instance whether or not
                        // texts were copied.
                        anObj.PutIntoInstance(anInst);
                    }
                    commit = true;
                }
                finally
                {
                    ms.EndInMemoryTransaction(commit);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a rolled-back transaction, is logged and returned as text
                // rather than thrown; an empty string means success.
                errStr = string.Format(Tr.Translate("Error Updating {0} Configuration Texts '{1}'"), AlfaReportBase.REPORT_CLASS, e.Message);
                LogHelper.WriteDebug(LogSubjects.Exception, errStr, e);
            }
            return errStr;
        }
        #endregion

        #region xml
        public string XmlElementTag
        {
            get { return XmlConstants.ReportManager; }
        }

        public void ReadXml(XmlReader reader)
        {
            // Templates and query controls are not cleared here, so a second read adds to them.
            reports.Clear();
            folders.Clear();
            reportHash = null;
            bLoaded = true;

            // A missing attribute keeps the current value.
            assembly = reader.GetAttribute("Assembly") ?? assembly;
            sqlReportAssemblyClass = reader.GetAttribute("SqlReportAssemblyClass") ?? sqlReportAssemblyClass;
            customReportAssemblyClass = reader.GetAttribute("CustomReportAssemblyClass") ?? customReportAssemblyClass;
            explorerReportAssemblyClass = reader.GetAttribute("ExplorerReportAssemblyClass") ?? explorerReportAssemblyClass;
            captureReportAssemblyClass = reader.GetAttribute("CaptureReportAssemblyClass") ?? captureReportAssemblyClass;
            dataWorkbenchAsmClass = reader.GetAttribute("DataWorkbenchAsmClass") ?? dataWorkbenchAsmClass;

            // An empty element has no children to read, and the rescan is skipped as well.
            if (reader.IsEmptyElement)
                return;
            // The manager element's depth identifies its own end tag among the children's end
            // tags.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    break;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                // Each child reads from its own sub-tree, so the reader ends on its end tag
                // whatever the child does.
                XmlReader sub = reader.ReadSubtree();
                // Moves the sub-reader onto the child's start element, so each child reader starts
                // positioned on its element.
                sub.Read();
                // Elements with any other name are skipped unread; closing the sub-reader moves
                // past them.
                switch (reader.Name)
                {
                    case AlfaReportBase.XMLTAG_REPORT:
                        AlfaReport report = new AlfaReport();
                        report.ReadXml(sub);
                        reports.Add(report);
                        break;
                    case AlfaReportBase.XMLTAG_FOLDER:
                        AlfaReportFolder folder = new AlfaReportFolder();
                        folder.ReadXml(sub);
                        folders.Add(folder);
                        break;
                    case AlfaReportTemplate.XMLTAG:
                        AlfaReportTemplate templ = new AlfaReportTemplate();
                        templ.ReadXml(sub);
                        // When two templates share a name, the first one read is kept and later
                        // ones are dropped.
                        if (templates.FindByName(templ.Name) == null)
                            templates.Add(templ);
                        break;
                    case XMLTAG_QUERYCONTROL:
                        AlfaReportControl rc = new AlfaReportControl();
                        rc.ReadXml(sub);
                        queryControls.Add(rc);
                        break;
                }
                // Closing the sub-reader leaves the main reader on the child's end tag, ready for
                // the next sibling.
                sub.Close();
            }
            // Links the folders and reports read from xml by their parent names.
            RescanHierarchyByParentNames();
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            // Parent names are rebuilt from the references first, so the names written match the
            // current links.
            RescanParentNamesByHierarchy();
            writer.WriteStartElement(XmlElementTag);
            writer.WriteAttributeString("Assembly", assembly);
            writer.WriteAttributeString("SqlReportAssemblyClass", sqlReportAssemblyClass);
            writer.WriteAttributeString("CustomReportAssemblyClass", customReportAssemblyClass);
            writer.WriteAttributeString("ExplorerReportAssemblyClass", explorerReportAssemblyClass);
            writer.WriteAttributeString("CaptureReportAssemblyClass", captureReportAssemblyClass);
            writer.WriteAttributeString("DataWorkbenchAsmClass", dataWorkbenchAsmClass);
            // Templates are written before folders and reports; query controls are not written.
            for (int i = 0; i < templates.Count; i++)
                templates[i].WriteXml(writer);
            for (int i = 0; i < folders.Count; i++)
                folders[i].WriteXml(writer);
            for (int i = 0; i < reports.Count; i++)
                reports[i].WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>Writes the contents as an xml file (for analysis and archiving).</summary>
        public void WriteXml(string aPath)
        {
            // Writes a complete UTF-8 xml document around the manager element.
            AlfaXmlWriter writer = null;
            try
            {
                writer = new AlfaXmlWriter(aPath, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteBriritorComment();
                WriteXml(writer);
                writer.WriteEndDocument();
            }
            finally
            {
                // The writer is closed even when writing fails, so the file handle is released.
                if (writer != null)
                    writer.Close();
            }
        }
        #endregion
    }
}

/*
 * Runs one-shot build and maintenance jobs against a single database, with the connection name,
 * user and password passed to the constructor. Each jobs method builds an alias from those
 * settings, opens a model source, does one job and tears the model source down in a finally block.
 * There are two ways to open the database. OpenDatabase with flags stores the model source in the
 * shared Ms field, and CloseDatabase later closes its log writer and resets Ms to null. The
 * parameterless OpenDatabase returns a local instance that the calling method clears itself.
 * RestoreDb wires up its own database object, while MergeFiles and ScanExtensionsTrans do not open
 * the database.
 */
namespace AlfaDesign
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;
    using ADIF_Debugger;
    using QuanoLix;
    using AlfaCore;
    using AlfaCore.ArchiveRestore;
    using ZendeLin;

    /// <summary>
    /// Holds only the connection settings and the current shared model source. Jobs that go through
    /// Ms must run one after another, because each OpenDatabase call replaces Ms.
    /// </summary>
    public class AlfaBuildHandler
    {
        /// <summary>
        /// Operation names. Most match a public method of this class, some with different casing or
        /// wording, such as UpdateMM for UpdateMm and RestoreDatabase for RestoreDb.
        /// </summary>
        public const string OPER_UPLOADFILESTODB = "UploadFilesToDB";
        public const string OPER_ARCHIVEDB = "ArchiveDatabase";
        public const string OPER_CREATEUPDATEFILE = "CreateUpdateFile";
        public const string OPER_MERGEFILES = "MergeFiles";
        public const string OPER_DEPLOYVOCS = "DeployVocs";
        public const string OPER_RESTOREDB = "RestoreDatabase";
        public const string OPER_EXPORTORIGINALSXML = "ExportOriginalsXml";
        public const string OPER_IMPORTORIGINALSXML = "ImportOriginalsXml";
        public const string OPER_EXPORTDESIGNTEMPLATEORIGINALSXML = "ExportDesignTemplateOriginalsXml";
        public const string OPER_IMPORTDESIGNTEMPLATEORIGINALSXML = "ImportDesignTemplateOriginalsXml";
        public const string OPER_UPDATEMM = "UpdateMM";
        public const string OPER_GETMMEXTENSIONS = "GetMMExtensions";
        public const string OPER_GETMMBYTAGS = "GetMMByTags";
        public const string OPER_CREATEARCHIVE = "CreateArchive";
        public const string OPER_SCANEXTTRANS = "ScanExtensionsTrans";
        public const string OPER_CREATEEMPTY = "CreateEmptyDB";
        public const string OPER_CREATEORACLE = "CreateOracleDB";

        /// <summary>
        /// Copied into a new alias by both OpenDatabase overloads and by RestoreDb, so changing
        /// them affects every job.
        /// </summary>
        protected string DbFullName;
        protected string DbUserName;
        protected string DbPassword;

        /// <summary>
        /// Set by OpenDatabase with flags and reset to null by CloseDatabase. Jobs that use the
        /// parameterless overload keep their model source in a local variable instead and leave
        /// this field alone.
        /// </summary>
        protected AlfaModelSource Ms;

        /// <summary>
        /// Only stores the settings. No connection is opened and no value is checked until a job
        /// method runs.
        /// </summary>
        public AlfaBuildHandler(string aDbFullName, string aDbUserName, string aDbPassword)
        {
            DbFullName = aDbFullName;
            DbUserName = aDbUserName;
            DbPassword = aDbPassword;
        }

        /// <summary>
        /// Takes a comma-separated list of assembly paths and uploads each path that exists. For
        /// example, "a.dll,gone.dll" uploads only a.dll when gone.dll is missing, and reports no
        /// error for it.
        /// </summary>
        public void UploadFilesToDb(string aFiles)
        {
            // A null or empty list throws before any connection is opened.
            if (string.IsNullOrEmpty(aFiles)) { throw new ArgumentNullException("aFiles"); }

            // Flags in order: check the database version, no access lock, read the metamodel, open
            // the database. Most jobs here use this same combination.
            OpenDatabase(true, false, true, true);
            try
            {
                var mmdm = new AlfaMMDesignManager(Ms);
                AlfaStrArray files = new AlfaStrArray(aFiles, ',');
                for (int i = 0; i < files.Count; i++)
                {
                    if (File.Exists(files[i])) mmdm.UploadMMAssembly(files[i]);
                }
            }
            finally
            {
                // Runs even when an upload throws, so the log writer is closed and Ms is cleared
                // on every path.
                CloseDatabase();
            }
        }

        /// <summary>
        /// Builds an export-mode update file. It uses a filter over most content kinds, the
        /// metamodel filtered by it, four fixed solution assemblies and every matching extension
        /// assembly. The output name may contain a date token, which is filled in with the current
        /// date.
        /// </summary>
        public void CreateUpdateFile(string aName, string aDescription, string aSolutionPath, string anOutputFile)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                // The same filter object is passed to the update info and to GetFilteredMetaModel,
                // so both see the same content kinds. Unlike GetMMByTags, this filter does not set
                // the multi-culture or API-culture flags.
                var flt = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig)
                {
                    ContainsADIFSchemes = true,
                    ContainsClassModel = true,
                    ContainsDiagrams = true,
                    ContainsEnvOptions = true,
                    ContainsIcons = true,
                    ContainsPresentationModel = true,
                    ContainsVocabularies = true,
                    ContainsReports = true,
                    ContainsPublications = true,
                    ContainsWorkflows = true,
                    ContainsEventTemplates = true,
                    ContainsDbExtensions = true,
                    ContainsDataWorkbenches = true,
                };
                // The migration entry point is recorded as plain strings: assembly file, class and
                // method name.
                var umu = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Export, flt)
                {
                    AssemblyName = "ITPlanMigration.dll",
                    AssemblyClass = "ITPlanMigration.EntryPoint",
                    MethodName = "Update",
                    RemoveAllAssemblies = true,
                    Name = aName,
                    Description = aDescription,
                    MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(Ms, flt, true)
                };
                // The four fixed assemblies are added without an existence check, unlike the
                // extension assemblies further down, which pass through fi.Exists.
                var fi = new FileInfo(Path.Combine(aSolutionPath, "ITPlan.dll"));
                var asmInfo = new AlfaMetaModelAssemblyInfo
                {
                    Name = fi.Name,
                    File = fi,
                    LastModified = fi.LastWriteTime,
                    Upload = true,
                    UseForUpdate = true
                };
                umu.MetaModel.Assemblies.Add(asmInfo);
                fi = new FileInfo(Path.Combine(aSolutionPath, "FenmeTo.dll"));
                asmInfo = new AlfaMetaModelAssemblyInfo
                {
                    Name = fi.Name,
                    File = fi,
                    LastModified = fi.LastWriteTime,
                    Upload = true,
                    UseForUpdate = true
                };
                umu.MetaModel.Assemblies.Add(asmInfo);
                fi = new FileInfo(Path.Combine(aSolutionPath, "ITPlanMigration.dll"));
                asmInfo = new AlfaMetaModelAssemblyInfo
                {
                    Name = fi.Name,
                    File = fi,
                    LastModified = fi.LastWriteTime,
                    Upload = true,
                    UseForUpdate = true
                };
                umu.MetaModel.Assemblies.Add(asmInfo);
                fi = new FileInfo(Path.Combine(aSolutionPath, "ITPlanDesign.dll"));
                asmInfo = new AlfaMetaModelAssemblyInfo
                {
                    Name = fi.Name,
                    File = fi,
                    LastModified = fi.LastWriteTime,
                    Upload = true,
                    UseForUpdate = true
                };
                umu.MetaModel.Assemblies.Add(asmInfo);

                // Starts empty, so a failing directory scan, such as a missing solution path, is
                // logged and the file is still built with only the four fixed assemblies.
                string[] extAssemblies = new string[0];
                try
                {
                    extAssemblies = Directory.GetFiles(aSolutionPath, "Briritor.Extensions.*.dll");
                }
                catch (Exception e)
                {
                    LogHelper.WriteError(LogSubjects.General, "Exception in CreateUpdateFile: " + e.Message, e);
                }
                foreach (var extAssembly in extAssemblies)
                {
                    // GetFiles returns entries that already begin with aSolutionPath. When that
                    // path is rooted, Path.Combine returns the entry unchanged.
                    fi = new FileInfo(Path.Combine(aSolutionPath, extAssembly));
                    if (fi.Exists)
                    {
                        asmInfo = new AlfaMetaModelAssemblyInfo
                        {
                            Name = fi.Name,
                            File = fi,
                            LastModified = fi.LastWriteTime,
                            Upload = true,
                            UseForUpdate = true
                        };
                        umu.MetaModel.Assemblies.Add(asmInfo);
                    }
                }

                var today = DateTime.Today;
                // Replaces every occurrence of the literal token with the local date as eight
                // digits. For example, "mm_yyyyMMdd.upd" becomes "mm_" followed by the date. A
                // name without the token is used as is. A null name throws inside the try, so the
                // database is still closed.
                umu.FileName = anOutputFile.Replace("yyyyMMdd", today.ToString("yyyyMMdd"));

                AlfaMMUpdateManager.CreateUpdateFile(Ms, umu);
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Writes an archive of the open database to anOutputFile. A null or empty path throws
        /// before opening.
        /// </summary>
        public void ArchiveDatabase(string anOutputFile)
        {
            if (string.IsNullOrEmpty(anOutputFile)) { throw new ArgumentNullException("anOutputFile"); }

            OpenDatabase(true, false, true, true);
            try
            {
                // Failures from the archive run are only printed to the console and swallowed, so
                // the caller sees the job end normally.
                try
                {
                    AlfaDBArchiveManager archiveManager = new AlfaDBArchiveManager(Ms.DB);
                    archiveManager.Run(anOutputFile);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                }
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Concatenates, byte for byte, every file in aPath (top level only) that matches the
        /// pattern into one target file in the same folder. Files are taken in the order
        /// Directory.GetFiles returns them, which is not guaranteed to be sorted. File.Create
        /// overwrites an existing target.
        /// </summary>
        public void MergeFiles(string aPath, string aSearchPattern, string aTrgFileName)
        {
            string[] files = Directory.GetFiles(aPath, aSearchPattern);
            string targetFile = Path.Combine(aPath, aTrgFileName);
            using (FileStream fsTarget = File.Create(targetFile))
            {
                foreach (string s in files)
                {
                    using (FileStream fsSource = File.OpenRead(s))
                    {
                        // Copies in 2048-byte chunks and writes only the count actually read. A
                        // 5000-byte file goes out as 2048, 2048 and then 904 bytes, with no
                        // padding.
                        byte[] bytes = new byte[2048];
                        int read;

                        while ((read = fsSource.Read(bytes, 0, bytes.Length)) > 0)
                            fsTarget.Write(bytes, 0, read);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the source tree for translatable origins, then reads the originals and
        /// translations from the database. It writes LocTr.bin from the translation vocabularies,
        /// exports the standard compilation, and finally writes each of its vocabularies as a
        /// separate time-stamped .voc file in outputPath.
        /// </summary>
        public void DeployVocs(string srcPath, string extensionsVocFile, string outputPath)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                // Both roots are relative to srcPath and use backslash separators.
                string designRoot = Path.Combine(srcPath, "Briritor_50");
                string designWeb = Path.Combine(srcPath, "SolnoLor\\SolnoLor");
                // The four project files listed here are passed to ScanForOrigins together with
                // the two roots.
                var scanDirs = new List<NamedTObject<FileInfo>>();
                var fi = new FileInfo(Path.Combine(srcPath, "SITMSolution\\ITPlan\\ITPlan.csproj"));
                scanDirs.Add(new NamedTObject<FileInfo>("ITPlan", fi));
                fi =
                    new FileInfo(Path.Combine(srcPath, "SITMSolution\\ITPlanMigration\\ITPlanMigration.csproj"));
                scanDirs.Add(new NamedTObject<FileInfo>("ITPlan", fi));
                fi = new FileInfo(Path.Combine(srcPath, "SITMSolution\\ITPlanDesign\\ITPlanDesign.csproj"));
                scanDirs.Add(new NamedTObject<FileInfo>("ITPlan", fi));
                fi = new FileInfo(Path.Combine(srcPath, "SITMSolution\\FenmeTo\\FenmeTo.csproj"));
                scanDirs.Add(new NamedTObject<FileInfo>("ITPlan", fi));

                AlfaVocabulary ext = new AlfaVocabulary();
                // When the extensions file is missing, an empty vocabulary is passed on instead.
                if (File.Exists(extensionsVocFile)) ext.ReadXml(extensionsVocFile);
                AlfaTranslationManager tmgr = new AlfaTranslationManager(Ms);
                // Derived by text replacement: "ext.voc" becomes "ext.xlsx". A name without ".voc"
                // leaves the path equal to the vocabulary file itself.
                string extVocXlfFile = extensionsVocFile.Replace(".voc", ".xlsx");
                string logFile = Path.Combine(outputPath, Utils.CreateFileNameWithTime("AlfaTranslationLog", "xlsx"));
                AlfaVocCompilation vocComp = VocabularyUtils.ScanForOrigins(tmgr, designRoot, designWeb,
                    scanDirs, logFile, ext, extVocXlfFile);
                // From here on, the method uses the compilation returned by ReadOriginals.
                vocComp = tmgr.ReadOriginals();
                AlfaVocCompilationArray locTrComps = tmgr.ReadTranslations(false);
                AlfaVocabularyArray allVocabularies = locTrComps.GetAllVocabularies();

                // generate LocTr.bin file
                string locTrBinFile = Path.Combine(outputPath, "LocTr.bin");
                // Written from the translation vocabularies alone, before any originals are added
                // to the same array.
                LocTr.SaveIntoFile(allVocabularies, locTrBinFile);

                // At this point the full compilation's vocabularies are gathered. The next line
                // narrows vocComp to its standard part for Export.
                vocComp.GetAllVocabularies(allVocabularies);
                vocComp = vocComp.GetStandardCompilation();
                VocabularyUtils.Export(Ms, vocComp, allVocabularies, VocFiles.Voc, outputPath, true);
                // Clearing before refilling means the file loop below writes only the standard
                // compilation's vocabularies.
                allVocabularies.Clear();
                vocComp.GetAllVocabularies(allVocabularies);
                for (int i = 0; i < allVocabularies.Count; i++)
                {
                    AlfaVocabulary v = allVocabularies[i];
                    // Each vocabulary's Source becomes part of its own file name, with the time
                    // stamp added by Utils.
                    string vocFile = Utils.CreateFileNameWithTime("AlfaVoc_" + v.Source, "voc");
                    vocFile = Path.Combine(outputPath, vocFile);
                    v.WriteXml(vocFile);
                }
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Does not open the database. Finds every .csproj file below extRootPath at any depth and
        /// registers each under its file name. It then scans them for originals and writes the
        /// vocabulary named "Extensions" to outputFile.
        /// </summary>
        public void ScanExtensionsTrans(string extRootPath, string outputFile)
        {
            DirectoryInfo extensionDir = new DirectoryInfo(extRootPath);
            AlfaTranslationManager tmgr = new AlfaTranslationManager(Ms);
            FileInfo fi = new FileInfo(outputFile);
            // The log sits next to the output with ".voc" replaced: "C:\\out\\ext.voc" gives
            // "C:\\out\\ext.xlsx".
            string logFile = Path.Combine(fi.DirectoryName, fi.Name.Replace(".voc", ".xlsx"));
            FileInfo[] projectFiles = extensionDir.GetFiles("*.csproj", SearchOption.AllDirectories);
            var scanDirs = new List<NamedTObject<FileInfo>>();
            for (int i = 0; i < projectFiles.Length; i++)
            {
                fi = projectFiles[i];
                var first = new NamedTObject<FileInfo>(fi.Name, fi);
                scanDirs.Add(first);
            }
            // With no project files found, scanDirs is empty and is still passed to the scan.
            AlfaVocCompilation vocComp = VocabularyUtils.ScanExtensionsForOriginals(tmgr, scanDirs, logFile);
            var extVoc = vocComp.GetVocabulary("Extensions");
            // When the compilation has no "Extensions" vocabulary, nothing is written and any
            // existing output file is left as it was.
            if (extVoc != null)
            {
                extVoc.WriteXml(outputFile);
            }
        }

        /// <summary>
        /// Exports the database's originals to outputFile. The open and close work the same way as
        /// in the other jobs.
        /// </summary>
        public void ExportOriginalsXml(string outputFile)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                AlfaTranslationManager tmgr = new AlfaTranslationManager(Ms);
                tmgr.ExportOriginals(outputFile);
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Imports the originals in srcFile into the open database. This is the counterpart of
        /// ExportOriginalsXml.
        /// </summary>
        public void ImportOriginalsXml(string srcFile)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                AlfaTranslationManager tmgr = new AlfaTranslationManager(Ms);
                tmgr.ImportOriginals(srcFile, null);
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Same as ExportOriginalsXml, but calls the design-template export of the translation
        /// manager.
        /// </summary>
        public void ExportDesignTemplateOriginalsXml(string outputFile)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                AlfaTranslationManager tmgr = new AlfaTranslationManager(Ms);
                tmgr.ExportDesignTemplateOriginals(outputFile);
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Same as ImportOriginalsXml, but calls the design-template import.
        /// </summary>
        public void ImportDesignTemplateOriginalsXml(string srcFile)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                AlfaTranslationManager tmgr = new AlfaTranslationManager(Ms);
                tmgr.ImportDesignTemplateOriginals(srcFile, null);
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Reads the update file before connecting, so an unreadable file fails with no connection
        /// opened. It then applies the update as a system-admin login with the password check off.
        /// Temporary files are deleted on success and on failure.
        /// </summary>
        public void UpdateMm(string srcFile)
        {
            AlfaMMUpdateInfo umi = AlfaMMUpdateManager.ReadUpdateFile(srcFile);

            // The only job that skips the version check and requests the access lock (flags false,
            // true).
            OpenDatabase(false, true, true, true);
            try
            {
                // The tracer writes through the log writer that OpenDatabase installed. The as
                // cast yields null when that writer is not an IAlfaLogWriter.
                AlfaMMUpdateTracer umt = new AlfaMMUpdateTracer(Ms) { LogWriter = Ms.Context.LogWriter as IAlfaLogWriter };
                AlfaLoginInfo li = AlfaLoginInfo.CreateSysAdminLoginInfo(Ms.Alias);
                li.IsCheckPassword = false;
                AlfaMMUpdateManager.ExecuteUpdate(Ms, umi, umt, li);
            }
            finally
            {
                // The database is closed first, then the update's temporary directory is deleted.
                // Both run even when ExecuteUpdate throws.
                CloseDatabase();
                AlfaMMUpdateManager.DeleteTempFiles(umi.TempDir);
            }
        }

        /// <summary>
        /// Writes a selection-mode update file limited to items matching the given tags. No
        /// assemblies are attached and no date token is filled in, so outputFile is used verbatim.
        /// </summary>
        public void GetMMByTags(string tags, string outputFile)
        {
            OpenDatabase(true, false, true, true);
            try
            {
                // Includes multi-culture and API-culture content, which CreateUpdateFile does not.
                // It does not set the vocabulary, environment-option, event-template or
                // data-workbench flags.
                AlfaMetaModelInfo flt = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig)
                {
                    ContainsClassModel = true,
                    ContainsPresentationModel = true,
                    ContainsReports = true,
                    ContainsPublications = true,
                    ContainsWorkflows = true,
                    ContainsADIFSchemes = true,
                    ContainsDbExtensions = true,
                    ContainsIcons = true,
                    ContainsDiagrams = true,
                    ContainsMultiCultures = true,
                    ContainsAPICultures = true,
                    Filter = new IxviDexInfoFilter()
                };
                // The raw tags string is handed to Tags.Set, which decides how it is split.
                flt.Filter.Tags.Set(tags);
                AlfaMMUpdateInfo umu = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Selection, flt)
                {
                    MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(Ms, flt, true),
                    FileName = outputFile
                };
                AlfaMMUpdateManager.CreateUpdateFile(Ms, umu);
            }
            finally
            {
                CloseDatabase();
            }
        }

        /// <summary>
        /// Uses the parameterless OpenDatabase, so the model source is local. No log writer is
        /// created, and cleanup is done directly with Clear rather than through CloseDatabase.
        /// </summary>
        public void GetMmExtensions(string extensions, string outputFile)
        {
            AlfaModelSource ms = OpenDatabase();
            try
            {
                // A blank value or "*" expands to every TorlafenExtensions name except
                // NoExtension.
                if (string.IsNullOrWhiteSpace(extensions) || extensions == "*")
                {
                    // Takes every member name of AlfaExtensions except None and joins them with
                    // ToCommaString.
                    var allExtList = new AlfaStrArray(Enum.GetNames(typeof(AlfaExtensions)));
                    allExtList.Remove(AlfaExtensions.None.ToString());
                    extensions = allExtList.ToCommaString();
                }
                AlfaMMUpdateManager.CreateExtensionsUpdateFile(ms, extensions, "", outputFile);
            }
            finally
            {
                // OpenDatabase runs before the try, so a failed start never reaches this point.
                // The empty branch only covers a null model source.
                if (ms == null) { }
                else ms.Clear();
            }
        }

        /// <summary>
        /// Restores srcFile through its own model source and database object, with compatibility,
        /// product-version and lock checks all disabled. Ms is not used. There is no try/finally,
        /// so an exception from the restore reaches the caller directly.
        /// </summary>
        public void RestoreDb(string srcFile)
        {
            var ms_new_rst = new AlfaMSAlias
            {
                DatabaseDriver = AlfaDbDriverType.ODBC,
                Name = "ShowCase",
                DatabaseFullName = DbFullName,
                DatabaseUserName = DbUserName,
                DatabaseUserPassword = DbPassword
            };
            var ms = new AlfaModelSource(true) { CheckDbCompatibility = false, CheckProductVersion = false };
            var db = AlfaDatabase.CreateDatabaseObject(ms_new_rst, "");
            db.IsDatabaseCompatibilityCheckRequired = false;
            db.IsDatabaseLockCheckRequired = false;
            // The database and model source are linked in both directions before the connection is
            // opened.
            ms.DB = db;
            db.ModelSource = ms;
            db.OpenBriritorConnection(true);
            // Called after the connection is open and before the restore manager runs.
            db.BeforeRestoreDatabase();
            var dbRestoreManager = new AlfaDBRestoreManager(db, DeveloperMode.Developer)
            {
                Audit = false,
                SqueezeAudit = false,
                IgnoreCaseSensitivity = false
            };
            dbRestoreManager.Run(srcFile);
        }

        /// <summary>
        /// Has three modes. With bReadMm, it starts a full model source under a login without a
        /// password check and creates the expand manager. Without bReadMm but with bOpenDB, it only
        /// creates and connects a database object. Otherwise, only the model source and its log
        /// writer exist.
        /// </summary>
        private void OpenDatabase(bool bCheckDbVersion, bool bLock, bool bReadMm, bool bOpenDB=true)
        {
            AlfaMSAlias msalias = new AlfaMSAlias
            {
                DatabaseDriver = AlfaDbDriverType.ODBC,
                Name = "ShowCase",
                DatabaseFullName = DbFullName,
                DatabaseUserName = DbUserName,
                DatabaseUserPassword = DbPassword
            };
            // Replaces any previous Ms without clearing it, so each call must be paired with
            // CloseDatabase before the next job opens.
            Ms = new AlfaModelSource(true)
            {
                CheckDbCompatibility = bCheckDbVersion,
                CheckDbAccess = bLock
            };
            // A new log writer is created and opened on every call. CloseDatabase is what closes
            // it.
            Ms.Context.LogWriter = new AlfaLogWriter();
            ((AlfaLogWriter)Ms.Context.LogWriter).Open();
            if (bReadMm)
            {
                AlfaLoginInfo li = new AlfaLoginInfo { Alias = msalias, IsCheckPassword = false };
                Ms.Start(li);
                Ms.CreateExpandManager(DeveloperMode.Expand);
            }
            else if (bOpenDB)
            {
                AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(msalias, "");
                // In this branch the version and lock flags are applied to the database object as
                // well as to the model source.
                db.IsDatabaseCompatibilityCheckRequired = bCheckDbVersion;
                db.IsDatabaseLockCheckRequired = bLock;
                Ms.DB = db;
                db.OpenBriritorConnection(false);
            }
        }

        /// <summary>
        /// Closes the log writer if it is an open AlfaLogWriter, clears Ms, and leaves the field
        /// null.
        /// </summary>
        private void CloseDatabase()
        {
            // Ms.Context is read before any null check, so this must follow a successful
            // OpenDatabase call.
            if (Ms.Context.LogWriter as AlfaLogWriter != null && ((AlfaLogWriter)Ms.Context.LogWriter).IsOpen)
                ((AlfaLogWriter)Ms.Context.LogWriter).Close();
            Ms?.Clear();
            Ms = null;
        }

        /// <summary>
        /// Always checks compatibility and access and starts with a password-free login. The caller
        /// owns the returned instance and must Clear it.
        /// </summary>
        private AlfaModelSource OpenDatabase()
        {
            AlfaMSAlias msalias = new AlfaMSAlias
            {
                DatabaseDriver = AlfaDbDriverType.ODBC,
                Name = "ShowCase",
                DatabaseFullName = DbFullName,
                DatabaseUserName = DbUserName,
                DatabaseUserPassword = DbPassword
            };
            AlfaModelSource ms = new AlfaModelSource(true){CheckDbCompatibility = true, CheckDbAccess = true};
            AlfaLoginInfo li = new AlfaLoginInfo{Alias = msalias, IsCheckPassword = false};
            ms.Start(li);
            ms.CreateExpandManager(DeveloperMode.Expand);
            return ms;
        }

        /// <summary>
        /// Turns the connected database into an empty configuration. It deletes public classes,
        /// enums, views and other public configuration, and turns off several features on protected
        /// classes and properties. It also deletes non-sample table rows, every profile except
        /// Admin, and all mandates. Each manager is saved after its changes, and the configuration
        /// name is stamped last.
        /// </summary>
        public void CreateEmptyDB()
        {
            // Used both as the sample-record value that keeps rows in place and as the final
            // ConfigName.
            const string sampleRec = "EmptyDB";
            AlfaModelSource ms = OpenDatabase();
            AlfaClassModelManager cmMgr = new AlfaClassModelManager();
            cmMgr.ModelSource = ms;
            try
            {
                AlfaClassArray classes = new AlfaClassArray();
                // The loop runs over a copy, so deletions through cmMgr do not change the sequence
                // being enumerated.
                classes.AddRange(ms.Classes);

                foreach (AlfaClass ac in classes)
                {
                    // Public classes are deleted whole and skip the rest of the loop. Protected
                    // classes have their features turned off. Classes that are neither keep their
                    // flags but still go through the property pass.
                    if (ac.IsPublic)
                    {
                        cmMgr.DeleteClass(ac.Name);
                        continue;
                    }
                    if (ac.IsProtected)
                    {
                        ac.ShouldBeAnonymized = false;
                        ac.Audit = false;
                        ac.HasMandates = false;
                        ac.EnableForDataCaptureTemplates = false;
                        ac.PropertyAutomatedTranslation.Clear();
                        ac.IsInstanceAutoTranslatable = false;
                        ac.EnableInstanceTranslation = false;
                        ac.StatutoryLanguage = false;
                    }

                    AlfaStrArray props = new AlfaStrArray();
                    foreach (AlfaProperty p in ac.GlobalProperties)
                    {
                        // Only public properties the class defines itself are queued for deletion.
                        // Inherited ones are left to the class that owns them. Protected
                        // properties keep their definition but lose their local settings and
                        // validator.
                        if (p.IsPublic && ac.IsOwnProperty(p.Name)) props.Add(p.Name);
                        else if (p.IsProtected)
                        {
                            ac.DeletePropertyLocalSettings(p.Name);
                            p.Validator = "";
                            p.ValidatorMessage = "";
                            p.EnableForDataCaptureTemplates = false;
                        }
                    }
                    // All queued names go in one call as a comma string. A class with none passes
                    // an empty string.
                    cmMgr.DeleteClassProperties(ac, props.ToCommaString());
                    cmMgr.UpdateClass(ac);
                }
                AlfaEnumArray enums = new AlfaEnumArray();
                enums.AddRange(ms.EnumManager.Enums);
                foreach (AlfaEnum en in enums)
                {
                    if (en.IsPublic) cmMgr.DeleteEnum(en.Name);
                }

                AlfaMMCultureArray mmCultures = new AlfaMMCultureArray();
                mmCultures.AddRange(ms.MultiCultureManager.MMCultures);
                foreach (AlfaMMCulture culture in mmCultures)
                {
                    // Only cultures whose BaseCulture equals 1033 are kept. The others are removed
                    // from the live collection while the loop walks the copy.
                    if (culture.BaseCulture != 1033)
                        ms.MultiCultureManager.MMCultures.Remove(culture);
                }

                AlfaApiCultureArray apiCultures = new AlfaApiCultureArray();
                apiCultures.AddRange(ms.MultiCultureManager.ApiCultures);
                // Every API culture is removed, with no exceptions.
                foreach (AlfaApiCulture culture in apiCultures)
                {
                    ms.MultiCultureManager.ApiCultures.Remove(culture);
                }

                // The class model is saved before the raw SQL below runs, so the table loop works
                // on the reduced class list.
                cmMgr.SaveIntoDatabase();

                string sql = "DELETE FROM RELATIONS_AU";
                ms.DB.ExecuteSql(sql);
                foreach (AlfaClass ac in ms.Classes)
                {
                    // Skips classes whose EssentialForUseCases is "EmptyDB", classes with no table
                    // and classes without the SampleRecordForUseCases property.
                    if (ac.EssentialForUseCases != sampleRec && ac.HasTable &&
                        ac.HasProperty("SampleRecordForUseCases"))
                    {
                        try
                        {
                            string sampleRecordColname = ac.DBFieldName("SampleRecordForUseCases");
                            // Keeps only rows whose column equals 'EmptyDB'. The IS NULL part is
                            // needed because "!=" against NULL is not true in SQL, so without it
                            // rows with no value would survive.
                            sql = "DELETE FROM " + ac.DBTableName + " WHERE " + sampleRecordColname + " != '" +
                                       sampleRec + "' OR " + sampleRecordColname + " IS NULL";
                            ms.DB.ExecuteSql(sql);
                        }
                        catch (Exception e)
                        {
                            // A failure on one table is logged and the loop moves on to the next
                            // class.
                            LogHelper.WriteError(LogSubjects.General, "CreateEmptyDB.DeleteData", e);
                        }
                    }
                }

                AlfaUserProfileArray profiles = new AlfaUserProfileArray();
                profiles.AddRange(ms.UserManager.Profiles);
                foreach (AlfaUserProfile profile in profiles)
                {
                    // The comparison ignores case, so "ADMIN" or "admin" is kept as well.
                    if (!profile.Name.Equals("Admin", StringComparison.InvariantCultureIgnoreCase))
                        ms.UserManager.RemoveProfile(profile);
                }

                AlfaMandateArray mandates = new AlfaMandateArray();
                mandates.AddRange(ms.UserManager.Mandates);
                foreach (AlfaMandate mnd in mandates)
                {
                    ms.UserManager.RemoveMandate(mnd);
                }

                // Profile and mandate removals are saved together in a single call.
                ms.UserManager.SaveIntoDatabase();

                AlfaXmlObjectArray xmlObjects = new AlfaXmlObjectArray();
                xmlObjects.AddRange(ms.ViewManager.XmlObjects);
                foreach (AlfaXmlObject xo in xmlObjects)
                {
                    // Public objects are removed from both the list and the manager. Protected
                    // objects with a blank EssentialForUseCases get EmptyDBContent as their
                    // definition. Protected objects with a value are left unchanged.
                    if (xo.IsPublic)
                    {
                        ms.ViewManager.XmlObjects.Remove(xo);
                        ms.ViewManager.RemoveObject(xo);
                    }
                    else if (xo.IsProtected)
                    {
                        if (string.IsNullOrWhiteSpace(xo.EssentialForUseCases))
                        {
                            xo.XmlDef = xo.EmptyDBContent;
                            ms.ViewManager.ChangeObject(xo);
                        }
                    }
                }

                // Walks from the end, so RemoveAt only shifts entries that have already been
                // visited. With three items, removing index 2 still leaves index 1 and index 0
                // valid. The loops that follow use the same pattern.
                for (int i = ms.ViewManager.EditViews.Count - 1; i >= 0; i--)
                {
                    AlfaViewDef v = ms.ViewManager.EditViews[i];
                    if (v.IsPublic)
                    {
                        ms.ViewManager.EditViews.RemoveAt(i);
                        ms.ViewManager.RemoveObject(v);
                    }
                }

                // Custom editors are all removed, without checking IsPublic.
                for (int i = ms.ViewManager.CustomEditors.Count - 1; i >= 0; i--)
                {
                    AlfaViewDef v = ms.ViewManager.CustomEditors[i];
                    ms.ViewManager.CustomEditors.RemoveAt(i);
                    ms.ViewManager.RemoveObject(v);
                }

                for (int i = ms.ViewManager.ClassSettingsArray.Count - 1; i >= 0; i--)
                {
                    AlfaClassSettings v = ms.ViewManager.ClassSettingsArray[i];
                    if (v.IsPublic)
                    {
                        ms.ViewManager.ClassSettingsArray.RemoveAt(i);
                        ms.ViewManager.RemoveObject(v);
                    }
                }

                for (int i = ms.ViewManager.ViewSchemes.Count - 1; i >= 0; i--)
                {
                    AlfaViewScheme sch = ms.ViewManager.ViewSchemes[i];
                    if (sch.IsPublic)
                    {
                        ms.ViewManager.ViewSchemes.RemoveAt(i);
                        ms.ViewManager.RemoveObject(sch);
                    }
                }

                for (int i = ms.ViewManager.ObjectViews.Count - 1; i >= 0; i--)
                {
                    AlfaObjectViewDef o = ms.ViewManager.ObjectViews[i];
                    if (o.IsPublic)
                    {
                        ms.ViewManager.ObjectViews.RemoveAt(i);
                        ms.ViewManager.RemoveObject(o);
                    }
                }

                for (int i = ms.ViewManager.Wizards.Count - 1; i >= 0; i--)
                {
                    AlfaWizardDef w = ms.ViewManager.Wizards[i];
                    if (w.IsPublic)
                    {
                        ms.ViewManager.Wizards.RemoveAt(i);
                        ms.ViewManager.RemoveObject(w);
                    }
                }

                for (int i = ms.ViewManager.GuiSchemes.Count - 1; i >= 0; i--)
                {
                    AlfaGuiScheme sch = ms.ViewManager.GuiSchemes[i];
                    if (sch.IsPublic)
                    {
                        ms.ViewManager.GuiSchemes.RemoveAt(i);
                        ms.ViewManager.RemoveObject(sch);
                    }
                }

                for (int i = ms.ViewManager.TextTemplates.Count - 1; i >= 0; i--)
                {
                    AlfaTextTemplate tmpl = ms.ViewManager.TextTemplates[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.TextTemplates.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.Selectors.Count - 1; i >= 0; i--)
                {
                    AlfaSelectorDef sel = ms.ViewManager.Selectors[i];
                    if (sel.IsPublic)
                    {
                        ms.ViewManager.Selectors.RemoveAt(i);
                        ms.ViewManager.RemoveObject(sel);
                    }
                }

                for (int i = ms.ViewManager.VisualizationItems.Count - 1; i >= 0; i--)
                {
                    VisualizationItem tmpl = ms.ViewManager.VisualizationItems[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.VisualizationItems.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.Widgets.Count - 1; i >= 0; i--)
                {
                    AlfaViewDef tmpl = ms.ViewManager.Widgets[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.Widgets.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.Conditions.Count - 1; i >= 0; i--)
                {
                    AlfaConditionDef tmpl = ms.ViewManager.Conditions[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.Conditions.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.BusinessFunctions.Count - 1; i >= 0; i--)
                {
                    AlfaBFunction tmpl = ms.ViewManager.BusinessFunctions[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.BusinessFunctions.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                // The view manager is saved once after every view loop. Each other manager has its
                // configuration removed and is then saved. The scheme configuration is removed
                // through a static call with no separate save here. The resource bundles are saved
                // without any removal.
                ms.ViewManager.SaveIntoDatabase();
                ms.IconManager.RemoveConfiguration();
                ms.IconManager.SaveIntoDatabase();
                ms.ReportManager.RemoveConfiguration();
                ms.ReportManager.SaveIntoDatabase(false);
                ms.PublicationManager.RemoveConfiguration();
                ms.PublicationManager.SaveIntoDatabase(false);
                ms.DiagramManager.RemoveConfiguration();
                ms.DiagramManager.SaveIntoDatabase();
                ADIF_SchemeManager.RemoveConfiguration(ms);
                ms.EventManager.RemoveConfiguration();
                ms.EventManager.SaveIntoDatabase();
                ms.ResourceBundleManager.SaveIntoDatabase();
                // The configuration name and version are stamped and saved after all other
                // changes.
                ms.EnvOptions.ConfigName = sampleRec;
                ms.EnvOptions.ConfigVersion = "10.15.6";
                ms.EnvOptions.SaveIntoDatabase(ms);
            }
            finally
            {
                // The model source is cleared whether the job succeeds or throws part way.
                if (ms == null) { }
                else ms.Clear();
            }
        }

        /// <summary>
        /// Strips a copy of the configuration down for another setup. It removes start pages and
        /// views, guided profiles, database-extension views, public views and schemes, and report,
        /// publication and workflow configuration. It also makes sure classes get a default class
        /// setting, switches the SQL standard, and deletes indicator types that use query-based
        /// computation rules.
        /// </summary>
        public void CreateOracleDB()
        {
            AlfaModelSource ms = OpenDatabase();
            try
            {
                GPProject prj = GPProject.GetProjectFromDb(ms);
                if (prj != null)
                {
                    // Walks backward so that index i stays valid when Remove takes the entry out
                    // of the list.
                    for (int i = prj.StartPages.Count - 1; i >= 0; i--)
                    {
                        GPStartPage sp = prj.StartPages[i];
                        sp.Remove();
                    }
                    
                    for (int i = prj.StartViews.Count - 1; i >= 0; i--)
                    {
                        GPStartView sw = prj.StartViews[i];
                        sw.Remove();
                    }
                }
                
                // The edited project is uploaded only when one was found. With no project, both
                // the removals and the upload are skipped.
                if (prj != null)
                    prj.UploadToDatabase(ms);
                
                for (int i = ms.UserManager.Profiles.Count - 1; i >= 0; i--)
                {
                    AlfaUserProfile profile = ms.UserManager.Profiles[i];
                    // Removes any profile that has a guide page or at least one allowed guide
                    // view. Admin is not exempt here, unlike in CreateEmptyDB.
                    if (!string.IsNullOrWhiteSpace(profile.GuidePage) || profile.AllowedGuideViews.Count > 0) 
                        ms.UserManager.RemoveProfile(profile);
                }
                
                ms.UserManager.SaveIntoDatabase();
                ms.DbExtensionManager.RemoveConfiguration();
                // Deletes every view of the extension manager, walking backward after its
                // configuration has been removed.
                for(int i = ms.DbExtensionManager.Views.Count - 1; i >= 0; i--)
                {
                    ms.DbExtensionManager.DeleteView(ms.DbExtensionManager.Views[i]);
                }
                
                ms.DbExtensionManager.SaveIntoDatabase();

                for (int i = ms.ViewManager.EditViews.Count - 1; i >= 0; i--)
                {
                    AlfaViewDef v = ms.ViewManager.EditViews[i];
                    if (v.IsPublic)
                    {
                        ms.ViewManager.EditViews.RemoveAt(i);
                        ms.ViewManager.RemoveObject(v);
                    }
                }

                for (int i = ms.ViewManager.CustomEditors.Count - 1; i >= 0; i--)
                {
                    AlfaViewDef v = ms.ViewManager.CustomEditors[i];
                    ms.ViewManager.CustomEditors.RemoveAt(i);
                    ms.ViewManager.RemoveObject(v);
                }

                for (int i = ms.ViewManager.ObjectViews.Count - 1; i >= 0; i--)
                {
                    AlfaObjectViewDef o = ms.ViewManager.ObjectViews[i];
                    if (o.IsPublic)
                    {
                        ms.ViewManager.ObjectViews.RemoveAt(i);
                        ms.ViewManager.RemoveObject(o);
                    }
                }

                for (int i = ms.ViewManager.ClassSettingsArray.Count - 1; i >= 0; i--)
                {
                    AlfaClassSettings v = ms.ViewManager.ClassSettingsArray[i];
                    if (v.IsPublic)
                    {
                        ms.ViewManager.ClassSettingsArray.RemoveAt(i);
                        ms.ViewManager.RemoveObject(v);
                    }
                }

                // For each class without a default class setting but with at least one setting, it
                // picks one and marks it default. A name ending in "_Standard" is preferred, then
                // a name equal to the class name, then the first one found. For example, with
                // Server_Admin, Server and Server_Standard, it picks Server_Standard.
                for (int i = 0; i < ms.Classes.Count; i++)
                {
                    string c = ms.Classes[i].Name;
                    AlfaClassSettings classSettings = ms.ViewManager.GetDefaultClassSettings(c);
                    if (classSettings != null) 
                        continue;
                    AlfaClassSettingsArray csa = new AlfaClassSettingsArray();
                    // The empty second argument is passed through as given, and the matches are
                    // collected into csa.
                    ms.ViewManager.ClassSettingsArray.FindByClass(c,"",csa);
                    if (csa.Count == 0) 
                        continue;
                    for (int j = 0; j < csa.Count; j++)
                    {
                        AlfaClassSettings fcs = csa[j];
                        if (fcs.Name.EndsWith("_Standard"))
                        {
                            classSettings = fcs;
                            break;
                        }
                    }

                    if (classSettings == null)
                    {
                        for (int j = 0; j < csa.Count; j++)
                        {
                            AlfaClassSettings cs = csa[j];
                            if (cs.Name == c)
                            {
                                classSettings = cs;
                                break;
                            }
                        }
                    }
                    
                    if (classSettings == null)
                    {
                        classSettings = csa[0];
                    }
                    
                    if (classSettings != null)
                    {
                        // Goes through ChangeObject so the new default is included in the single
                        // view-manager save below.
                        classSettings.IsDefault = true;
                        ms.ViewManager.ChangeObject(classSettings);
                    }
                }
                
                for (int i = ms.ViewManager.Wizards.Count - 1; i >= 0; i--)
                {
                    AlfaWizardDef w = ms.ViewManager.Wizards[i];
                    if (w.IsPublic)
                    {
                        ms.ViewManager.Wizards.RemoveAt(i);
                        ms.ViewManager.RemoveObject(w);
                    }
                }

                for (int i = ms.ViewManager.TextTemplates.Count - 1; i >= 0; i--)
                {
                    AlfaTextTemplate tmpl = ms.ViewManager.TextTemplates[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.TextTemplates.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.Selectors.Count - 1; i >= 0; i--)
                {
                    AlfaSelectorDef sel = ms.ViewManager.Selectors[i];
                    if (sel.IsPublic)
                    {
                        ms.ViewManager.Selectors.RemoveAt(i);
                        ms.ViewManager.RemoveObject(sel);
                    }
                }

                for (int i = ms.ViewManager.VisualizationItems.Count - 1; i >= 0; i--)
                {
                    VisualizationItem tmpl = ms.ViewManager.VisualizationItems[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.VisualizationItems.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.Widgets.Count - 1; i >= 0; i--)
                {
                    AlfaViewDef tmpl = ms.ViewManager.Widgets[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.Widgets.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.Conditions.Count - 1; i >= 0; i--)
                {
                    AlfaConditionDef tmpl = ms.ViewManager.Conditions[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.Conditions.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                for (int i = ms.ViewManager.BusinessFunctions.Count - 1; i >= 0; i--)
                {
                    AlfaBFunction tmpl = ms.ViewManager.BusinessFunctions[i];
                    if (tmpl.IsPublic)
                    {
                        ms.ViewManager.BusinessFunctions.RemoveAt(i);
                        ms.ViewManager.RemoveObject(tmpl);
                    }
                }

                ms.ViewManager.SaveIntoDatabase();
                ms.ReportManager.RemoveConfiguration();
                ms.ReportManager.SaveIntoDatabase(false);
                ms.PublicationManager.RemoveConfiguration();
                ms.PublicationManager.SaveIntoDatabase(false);
                ms.WorkflowManager.RemoveConfiguration();
                ms.WorkflowManager.SaveIntoDatabase(false);
                ms.EnvOptions.ConfigName = "OracleDB";
                ms.EnvOptions.ConfigVersion = "10.15.6";
                // The SQL standard is saved together with the configuration name and version in
                // one call.
                ms.EnvOptions.SqlStandard = SqlStandards.Common;
                ms.EnvOptions.SaveIntoDatabase(ms);

                // The schemes are read before the in-memory transaction starts, and the loop
                // deletes from that list.
                ADIF_SchemeArray schemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);

                ms.StartInMemoryTransaction(true);
                // okay becomes true only after every deletion succeeds, so a throw passes false to
                // EndInMemoryTransaction.
                bool okay = false;
                try
                {
                    foreach (ADIF_Scheme e in schemes)
                    {
                        if (AlfaDesignLightInfoUtiliies.IsPublic(e))
                            ADIF_SchemeManager.DeleteScheme(ms, e.Reference, false);
                    }

                    okay = true;
                }
                finally
                {
                    ms.EndInMemoryTransaction(okay);
                }
                
                // delete indicator types with query-based computation rules
                string sql = "SELECT * FROM INDICATORTYPE indt WHERE "
                             + "EXISTS (SELECT * FROM INDTYP_COMP_RULE icr WHERE "
                             + "icr.BASEINDICATORTYPE=indt.REFSTR AND icr.QUERIES IS NOT NULL)";
                // Matching rows are read first, then deleted one statement per row.
                var ds = ms.GetDataSetSql(sql);
                foreach (AlfaDataSetRow row in ds.Rows)
                {
                    // REFSTR is read by column name and turned back into a reference, and
                    // ToSqlString produces the literal for the DELETE.
                    AlfaReference reference = new AlfaReference(row.GetString(ds.GetColIndex("REFSTR"), true));
                    sql = "DELETE FROM INDICATORTYPE WHERE REFSTR = " + reference.ToSqlString();
                    ms.DB.ExecuteSql(sql);
                }
            }
            finally
            {
                // The model source is cleared on every path once OpenDatabase has returned.
                if (ms == null) { }
                else ms.Clear();
            }
        }
    }
}

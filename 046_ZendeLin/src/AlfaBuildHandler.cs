/*
 * Runs maintenance operations against a model database: uploading assemblies, building metamodel
 * update files, archiving and restoring, exporting and importing vocabularies, and reducing a
 * database to an empty configuration. Most public operations call the flag-taking OpenDatabase,
 * which builds the shared Ms model source, then work on Ms and call CloseDatabase in a finally
 * block. CloseDatabase clears Ms and sets it to null, so Ms is only usable between those two
 * calls, and operations must not overlap on one instance. RestoreDb and CreateEmptyDB build their
 * own model source and leave Ms alone. MergeFiles works only on the file system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AlfaCore;
using QuanoLix;
using AlfaCore.ArchiveRestore;
using AlfaCore.ClassModelDefs;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using PrideRen;
using QuanoLix.Widgets;
using AlfaCore.Licensing.V5;
using System.Security.Cryptography.X509Certificates;
using MibeNor;
using Microsoft.Extensions.DependencyInjection;

namespace ZendeLin;

public class AlfaBuildHandler
{
    /// <summary>
    /// Operation names, one for each public operation. Several differ from the matching method name
    /// in case or wording (RestoreDatabase runs RestoreDb, UpdateMM runs UpdateMm), so mapping a
    /// name to a method needs an explicit table rather than a lookup by name.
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
    public const string OPER_GETMMBYTAGS = "GetMMByTags";
    public const string OPER_CREATEARCHIVE = "CreateArchive";
    public const string OPER_CREATEEMPTY = "CreateEmptyDB";
    public const string OPER_EXPORTVOCABULARY = "ExportVoc";
    public const string OPER_IMPORTVOCABULARY = "ImportVoc";
    public const string OPER_CREATE_UNITTESTLIB = "CreateUnitTestLib";

    /// <summary>
    /// Connection settings kept for the life of the instance and copied into every alias built by
    /// RestoreDb and both OpenDatabase overloads.
    /// </summary>
    protected string DbFullName;
    protected string DbUserName;
    protected string DbPassword;
    /// <summary>
    /// The current model source. The flag-taking OpenDatabase replaces it and CloseDatabase nulls
    /// it. ExtractCulture also reads it, so culture lookup only works while a database is open.
    /// </summary>
    protected AlfaModelSource Ms;
    
    /// <summary>
    /// Passed into each model source built through either OpenDatabase overload.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    /// <summary>
    /// Only stores its arguments. No connection is made until an operation runs.
    /// </summary>
    public AlfaBuildHandler(string aDbFullName, string aDbUserName, string aDbPassword, IServiceProvider serviceProvider)
    {
        DbFullName = aDbFullName;
        DbUserName = aDbUserName;
        DbPassword = aDbPassword;

        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// aFiles is a comma-separated list of paths. For example "a.dll,b.dll" yields two entries,
    /// uploaded in list order. Paths that do not exist are skipped without a message.
    /// </summary>
    public void UploadFilesToDb(string aFiles)
    {
        // Rejects a null or empty list before any connection is opened, so a bad call leaves
        // nothing to close.
        if (string.IsNullOrEmpty(aFiles))
        {
            throw new ArgumentNullException("aFiles");
        }

        // Checks the database version, takes no lock and loads the metamodel, so Ms is fully
        // started before the design manager is built on it.
        OpenDatabase(true, false, true);
        try
        {
            AlfaMMDesignManager mmMan = new AlfaMMDesignManager(Ms);
            AlfaStrArray files = new AlfaStrArray(aFiles, ',');

            for (int i = 0; i < files.Count; i++)
            {
                if (File.Exists(files[i]))
                {
                    mmMan.UploadMMAssembly(files[i]);
                }
            }
        }
        finally
        {
            // Runs even if an upload throws, so the log writer and model source are always
            // released.
            CloseDatabase();
        }
    }

    /// <summary>
    /// Builds a standard-mode update file from the metamodel sections flagged below, and names a
    /// migration entry point in it.
    /// </summary>
    public void CreateUpdateFile(string aName, string aDescription, string anOutputFile)
    {
        OpenDatabase(true, false, true);
        try
        {
            // Every section flag set here goes into mmInfo, and GetFilteredMetaModel uses mmInfo
            // to decide which parts of the metamodel end up in the file.
            AlfaMetaModelInfo mmInfo = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.Standard);
            mmInfo.ContainsADIFSchemes = true;
            mmInfo.ContainsClassModel = true;
            mmInfo.ContainsDiagrams = true;
            mmInfo.ContainsEnvOptions = true;
            mmInfo.ContainsIcons = true;
            mmInfo.ContainsPresentationModel = true;
            mmInfo.ContainsVocabularies = true;
            mmInfo.ContainsReports = true;
            mmInfo.ContainsPublications = true;
            mmInfo.ContainsWorkflows = true;
            mmInfo.ContainsEventTemplates = true;
            mmInfo.ContainsDbExtensions = true;
            mmInfo.ContainsDataWorkbenches = true;
            mmInfo.ContainsResourceBundles = true;
            mmInfo.ContainsUIGroups = true;
            mmInfo.ContainsUIThemes = true;
            mmInfo.ContainsMultiWSConfigurations = true;
            AlfaMMUpdateInfo updInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Standard, mmInfo, null);
            // Records the assembly, class and method that the update info carries as its migration
            // entry point. RemoveAllAssemblies is also set on the update.
            updInfo.AssemblyName = "ITPlanMigration.dll";
            updInfo.AssemblyClass = "ITPlanMigration.EntryPoint";
            updInfo.MethodName = "Update";
            updInfo.RemoveAllAssemblies = true;
            updInfo.Name = aName;
            updInfo.Description = aDescription;
            updInfo.MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(Ms, mmInfo, true);

            DateTime sysDate = DateTime.Today;
            // Replaces every literal "yyyyMMdd" in the name with today's local date as eight
            // digits. For example "Upd_yyyyMMdd.bin" becomes "Upd_" plus the year, month and day
            // digits. A null anOutputFile throws here, after the database is open, and the finally
            // block still closes it.
            updInfo.FileName = anOutputFile.Replace("yyyyMMdd", sysDate.ToString("yyyyMMdd"));
            AlfaMMUpdateManager.CreateUpdateFile(Ms, updInfo);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Writes an archive of the whole database to anOutputFile. A failure during the archive run is
    /// only printed to the console and not rethrown, so the caller cannot tell success from
    /// failure.
    /// </summary>
    public void ArchiveDatabase(string anOutputFile)
    {
        if (string.IsNullOrEmpty(anOutputFile))
        {
            throw new ArgumentNullException("anOutputFile");
        }
        OpenDatabase(true, false, true);
        try
        {
            // The archive manager only gets the database object, not the rest of the model source.
            AlfaDBArchiveManager dbArchive = new AlfaDBArchiveManager(Ms.DB);
            dbArchive.Run(anOutputFile);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception: " + ex.Message);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Concatenates, byte for byte, every file in aPath that matches aSearchPattern into
    /// aTrgFileName in the same folder. Input order is whatever Directory.GetFiles returns, which
    /// is not guaranteed to be sorted.
    /// </summary>
    public void MergeFiles(string aPath, string aSearchPattern, string aTrgFileName)
    {
        // The file list is taken before the target is created, so a target that did not already
        // exist is not among the inputs.
        var files = Directory.GetFiles(aPath, aSearchPattern);
        // File.Create truncates an existing target, so each run starts the output from empty.
        using (var output = File.Create(Path.Combine(aPath, aTrgFileName)))
        {
            foreach (var file in files)
            {
                using (var input = File.OpenRead(file))
                {
                    // Copies in 2048-byte chunks until Read returns 0. Only bytesRead bytes are
                    // written each time, so a 5000-byte file goes out as 2048, 2048 and then 904
                    // bytes.
                    byte[] buffer = new byte[2048];
                    int bytesRead;
                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, bytesRead);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the source tree for translatable origins, saves the metamodel translations to a binary
    /// file, exports the standard compilation, and writes one vocabulary XML file for each
    /// vocabulary.
    /// </summary>
    public void DeployVocs(string srcPath, string outputPath)
    {
        OpenDatabase(true, false, true);
        try
        {
            string contextDir = srcPath;
            // Uses a backslash separator, so this sub-path is only well formed on Windows.
            string webAppsContextDir = Path.Combine(srcPath, "WebApps\\ZalvaLix");

            // Every .csproj file under Solution, searched recursively, is wrapped with the same
            // fixed name before being passed to the scan.
            DirectoryInfo prjDirInfo = new DirectoryInfo(Path.Combine(srcPath, "Solution"));
            FileInfo[] prjFiles = prjDirInfo.GetFiles("*.csproj", SearchOption.AllDirectories);
            var projects = new List<NamedTObject<FileInfo>>();
            foreach (var prjFile in prjFiles)
            {
                projects.Add(new NamedTObject<FileInfo>("ITPlan", prjFile));
            }

            var trMan = new AlfaTranslationManager(Ms);

            // Sets a static assembly path, which stays in effect for any later code in the
            // process.
            QuanoLix.AlfaAssemblyManager.SolutionAssemblyPath = "..\\platform\\solutions";

            // The scan log goes to a timestamped .xlsx file in outputPath.
            string logFileName = Path.Combine(outputPath, QuanoLix.Utils.CreateFileNameWithTime("AlfaTranslationLog", "xlsx"));
            var scanCompil = VocabularyUtils.ScanForOrigins(trMan, contextDir, webAppsContextDir, projects, logFileName);
            // Replaces the compilation returned by the scan with all originals read through
            // ReadOriginals, so every later step works on that result.
            scanCompil = trMan.ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Internal); // Get all originals

            // Reads translations from metamodel
            var translations = trMan.ReadTranslations(false);

            // Collects the translation vocabularies before they are combined with the originals.
            var trVocs = translations.GetAllVocabularies();

            var locFileName = Path.Combine(outputPath, "LocTr.bin");

            // Saves the translations on their own, before the merge below adds the origin
            // vocabularies to trVocs.
            LocTr.SaveIntoFile(trVocs, locFileName);

            // This combines the origin vocs with the translations vocs
            scanCompil.GetAllVocabularies(trVocs);

            // Narrows the merged compilation to its standard part. Both the export and the
            // per-vocabulary files below use this narrowed compilation.
            scanCompil = scanCompil.GetStandardCompilation();

            const VocFiles exportedVocFiles = VocFiles.Voc;
            VocabularyUtils.Export(Ms, scanCompil, trVocs, exportedVocFiles, outputPath, true);


            // trVocs is reused. It is cleared and then refilled only from the standard
            // compilation, so each file written below reflects standard content.
            trVocs.Clear();
            scanCompil.GetAllVocabularies(trVocs);
            foreach (AlfaVocabulary voc in trVocs)
            {
                // Each file name is built from the vocabulary's Source plus a time-based part,
                // with a .voc extension.
                var vocFileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + voc.Source, "voc");
                vocFileName = Path.Combine(outputPath, vocFileName);
                voc.WriteXml(vocFileName);
            }

        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Exports the metamodel's original strings to outputFile as XML.
    /// </summary>
    public void ExportOriginalsXml(string outputFile)
    {
        OpenDatabase(true, false, true);
        try
        {
            AlfaTranslationManager trMan = new AlfaTranslationManager(Ms);
            trMan.ExportOriginals(outputFile, true);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Imports original strings from srcFile into the metamodel.
    /// </summary>
    public void ImportOriginalsXml(string srcFile)
    {
        OpenDatabase(true, false, true);
        try
        {
            AlfaTranslationManager trMan = new AlfaTranslationManager(Ms);
            trMan.ImportOriginals(srcFile, null, true);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Exports the design-template originals to outputFile.
    /// </summary>
    public void ExportDesignTemplateOriginalsXml(string outputFile)
    {
        OpenDatabase(true, false, true);
        try
        {
            AlfaTranslationManager trMan = new AlfaTranslationManager(Ms);
            trMan.ExportDesignTemplateOriginals(outputFile);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Imports design-template originals from srcFile.
    /// </summary>
    public void ImportDesignTemplateOriginalsXml(string srcFile)
    {
        OpenDatabase(true, false, true);
        try
        {
            AlfaTranslationManager trMan = new AlfaTranslationManager(Ms);
            trMan.ImportDesignTemplateOriginals(srcFile, null, true);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Applies an update file to the database as the system administrator.
    /// </summary>
    public void UpdateMm(string srcFile)
    {
        // The file is read before any connection is opened, so an unreadable file fails without
        // touching the database.
        AlfaMMUpdateInfo updInfo = AlfaMMUpdateManager.ReadUpdateFile(srcFile);

        // Unlike the other operations, this skips the version check and enables the access check
        // through the lock flag. It still loads the metamodel.
        OpenDatabase(false, true, true);
        try
        {
            AlfaMMUpdateTracer tracer = new AlfaMMUpdateTracer(Ms);
            tracer.LogWriter = Ms.Context.LogWriter;

            // Builds a system-administrator login for the alias that was just opened, with
            // password checking off, so the update runs without credentials.
            AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(Ms.Alias);
            loginInfo.IsCheckPassword = false;
            AlfaMMUpdateManager.ExecuteUpdate(Ms, updInfo, tracer, loginInfo);
        }
        finally
        {
            CloseDatabase();
            // Temporary files extracted from the update are removed after the database is closed,
            // whether or not the update succeeded.
            AlfaMMUpdateManager.DeleteTempFiles(updInfo.TempDir);
        }
    }

    /// <summary>
    /// Writes a configuration-mode update file that holds only the metamodel items matching the
    /// given tags.
    /// </summary>
    public void GetMMByTags(string tags, string outputFile)
    {
        OpenDatabase(true, false, true);
        try
        {
            // StandardAndConfig with the section flags below limits which parts
            // GetFilteredMetaModel includes. The tag filter attached next narrows the result
            // further.
            AlfaMetaModelInfo mmInfo = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig);
            mmInfo.ContainsClassModel = true;
            mmInfo.ContainsPresentationModel = true;
            mmInfo.ContainsReports = true;
            mmInfo.ContainsPublications = true;
            mmInfo.ContainsWorkflows = true;
            mmInfo.ContainsADIFSchemes = true;
            mmInfo.ContainsDbExtensions = true;
            mmInfo.ContainsIcons = true;
            mmInfo.ContainsDiagrams = true;
            mmInfo.ContainsDbExtensions = true;
            mmInfo.ContainsMultiCultures = true;
            mmInfo.ContainsAPICultures = true;
            mmInfo.Filter = new IxviDexInfoFilter();
            mmInfo.Filter.Tags.Set(tags);
            AlfaMMUpdateInfo updInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Configuration, mmInfo, null);
            updInfo.MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(Ms, mmInfo, true);
            // The output name is used as given, with no date substitution as in CreateUpdateFile.
            updInfo.FileName = outputFile;
            AlfaMMUpdateManager.CreateUpdateFile(Ms, updInfo);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Restores srcFile into the configured database through a separate model source. It does not
    /// use Ms or OpenDatabase, so no license key or log writer is set up.
    /// </summary>
    public void RestoreDb(string srcFile)
    {
        AlfaMSAlias alias = new AlfaMSAlias();
        alias.Name = "ShowCase";
        alias.DatabaseFullName = DbFullName;
        alias.DatabaseUserName = DbUserName;
        alias.DatabaseUserPassword = DbPassword;

        AlfaModelSource ms = new AlfaModelSource(true);
        // Compatibility and product-version checks are turned off on the model source and the
        // database object, so the restore can proceed regardless of what those checks would
        // report.
        ms.CheckDbCompatibility = false;
        ms.CheckProductVersion = false;

        string sessionId = AlfaGuid.New();

        AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(alias, sessionId);
        db.IsDatabaseCompatibilityCheckRequired = false;
        db.IsDatabaseLockCheckRequired = false;
        // Links the database and model source both ways before the connection is opened.
        ms.DB = db;
        db.ModelSource = ms;

        db.OpenBriritorConnection(true);
        // Opens the connection first, then calls BeforeRestoreDatabase on the open database before
        // the restore manager runs.
        db.BeforeRestoreDatabase();

        // Restores in developer mode with auditing and audit squeezing off and case sensitivity
        // not ignored.
        AlfaDBRestoreManager restoreMan = new AlfaDBRestoreManager(db, AlfaCore.Design.DeveloperMode.Developer);
        restoreMan.Audit = false;
        restoreMan.SqueezeAudit = false;
        restoreMan.IgnoreCaseSensitivity = false;
        restoreMan.Run(srcFile);
    }

    /// <summary>
    /// Builds a fresh license, alias and model source in Ms. With bReadMm the model source is
    /// started and the metamodel loaded. Otherwise a bare database connection is opened only if
    /// bOpenDB is true, leaving Ms without a database when bOpenDB is false.
    /// </summary>
    private void OpenDatabase(bool bCheckDbVersion, bool bLock, bool bReadMm, bool bOpenDB = true)
    {
        // A license generated on every call, valid until one day from now.
        AlfaLicense license = new AlfaLicense
        {
            Version = "11.7",
            ValidUntil = DateTime.Now.AddDays(1),
            EnvironmentType = FenlaNex.Licensing.General.EnvironmentType.None,
            InstanceType = FenlaNex.Licensing.General.InstanceType.None,
            LicensedEnvironment = FenlaNex.Licensing.General.LicenseType.None,
            CustomerName = "Briritor"
        };

        // Serialized into the string form stored on the alias as its license key.
        string strLicense = AlfaCore.Licensing.V5.Utils.WriteLicense_V5(license, "");

        AlfaMSAlias alias = new AlfaMSAlias
        {
            Name = "ShowCase",
            DatabaseFullName = DbFullName,
            DatabaseUserName = DbUserName,
            DatabaseUserPassword = DbPassword,
            LicenseKey = strLicense
        };

        // Ms is assigned here, before starting, so CloseDatabase can release it even if a later
        // step throws inside the caller's try block.
        Ms = new AlfaModelSource(true);
        // bCheckDbVersion drives the compatibility check and bLock drives the access check, both
        // here and on the bare database object below.
        Ms.CheckDbCompatibility = bCheckDbVersion;
        Ms.CheckDbAccess = bLock;
        Ms.ServiceProvider = _serviceProvider;


        // The log writer opened here is closed by CloseDatabase.
        Ms.Context.LogWriter = new AlfaLogWriter();
        ((AlfaLogWriter)Ms.Context.LogWriter).Open();


        if (bReadMm)
        {
            AlfaLoginInfo loginInfo = new AlfaLoginInfo();
            loginInfo.Alias = alias;
            loginInfo.IsCheckPassword = false;
            // Logs in through the alias without a password check.
            Ms.Start(loginInfo, true, true);

            // Creates the expand manager in developer mode after Start, once the metamodel is
            // loaded.
            Ms.CreateExpandManager(AlfaCore.Design.DeveloperMode.Developer);
        }
        else
        {
            if (bOpenDB)
            {
                string sessionId = AlfaGuid.New();
                // Each bare connection gets a new session id.
                AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(alias, sessionId);
                db.IsDatabaseCompatibilityCheckRequired = bCheckDbVersion;
                db.IsDatabaseLockCheckRequired = bLock;
                Ms.DB = db;
                db.OpenBriritorConnection(false);
            }
        }
    }

    /// <summary>
    /// Closes the log writer only if it is open, then clears Ms and sets it to null.
    /// </summary>
    private void CloseDatabase()
    {
        if (Ms.Context.LogWriter != null && ((AlfaLogWriter)Ms.Context.LogWriter).IsOpen)
        {
            ((AlfaLogWriter)Ms.Context.LogWriter).Close();
        }
        Ms?.Clear();
        // After this, any use of Ms needs another OpenDatabase call.
        Ms = null;
    }

    /// <summary>
    /// Returns a new started model source without touching Ms. The alias has no license key and no
    /// log writer is created, while compatibility and access checks stay on. The caller owns the
    /// result and must Clear it.
    /// </summary>
    private AlfaModelSource OpenDatabase()
    {
        AlfaMSAlias alias = new AlfaMSAlias
        {
            Name = "ShowCase",
            DatabaseFullName = DbFullName,
            DatabaseUserName = DbUserName,
            DatabaseUserPassword = DbPassword
        };


        AlfaModelSource ms = new AlfaModelSource(true);
        ms.CheckDbCompatibility = true;
        ms.CheckDbAccess = true;
        ms.ServiceProvider = _serviceProvider;

        AlfaLoginInfo loginInfo = new AlfaLoginInfo();
        loginInfo.Alias = alias;
        loginInfo.IsCheckPassword = false;
        ms.Start(loginInfo, true, true);
        ms.CreateExpandManager(AlfaCore.Design.DeveloperMode.Developer);

        return ms;
    }

    /// <summary>
    /// Reads originals through the vocabulary-manager scan and narrows them to the requested
    /// content type. It exports them with unique ids for culture 1033, and again for the default
    /// configuration culture when that differs. Any error is only printed to the console.
    /// </summary>
    public void ExportVocManagerUniqueIds(string targetFolder, string exportContentType, string exportType)
    {
        try
        {
            OpenDatabase(true, false, true);
            var ms = this.Ms;
            AlfaVocCompilation compilation = new AlfaTranslationManager(ms).ReadOriginals(null, true, true, AlfaTranslationManager.ScanExecutedBy.VocabularyManager);
            AlfaVocabularyArray all_voc = compilation.GetAllVocabularies();

            bool isAlfaStd = true;
            VocFiles exportTypeEnum;
            bool isVocToExport = false;
            // An empty set throws, and the catch below only prints the message before the database
            // is closed.
            if (all_voc.Count == 0)
            {
                throw new Exception(Tr.Translate("No vocabularies selected"));
            }
            // exportType must name a VocFiles member exactly (the parse is case-sensitive) or be a
            // numeric value. Otherwise the export stops here.
            if (Enum.TryParse(exportType, out exportTypeEnum) == false)
            {
                throw new Exception(Tr.Translate("Invalid export format"));
            }

            // Only the exact values Standard, Config and Public change anything. Any other string
            // leaves the compilation and vocabularies as read. In each branch, only
            // neutral-culture vocabularies are replaced by their narrowed versions.
            if (exportContentType == "Standard")
            {
                compilation = compilation.GetStandardCompilation();
                for (int i = 0; i < all_voc.Count; i++)
                {
                    if (all_voc[i].Culture == Microsoft_AlfaCultureIDs.Neutral)
                    {
                        all_voc[i] = all_voc[i].GetStandardVocabulary();
                    }
                }
            }
            else if (exportContentType == "Config")
            {
                compilation = compilation.GetConfigCompilation();
                for (int i = 0; i < all_voc.Count; i++)
                {
                    if (all_voc[i].Culture == Microsoft_AlfaCultureIDs.Neutral)
                    {
                        all_voc[i] = all_voc[i].GetConfigVocabulary();
                    }
                }
            }
            else if (exportContentType == "Public")
            {
                compilation = compilation.GetPublicCompilation();
                for (int i = 0; i < all_voc.Count; i++)
                {
                    if (all_voc[i].Culture == Microsoft_AlfaCultureIDs.Neutral)
                    {
                        all_voc[i] = all_voc[i].GetPublicVocabulary();
                    }
                }
            }

            int result = 0;

            if (isAlfaStd == true)
            {
                // 1033 is the Windows LCID for English (United States). If the default
                // configuration culture is, say, 1031, a second export runs and the two file
                // counts are summed. If it is 1033, only one export runs.
                result = VocabularyUtils.ExportWithUniqueIds(ms, compilation, all_voc, exportTypeEnum, targetFolder, exportContentType, 1033);

                if (ms.MultiCultureManager.DefaultCulture.ConfigCulture != 1033)
                {
                    result += VocabularyUtils.ExportWithUniqueIds(ms, compilation, all_voc, exportTypeEnum, targetFolder, exportContentType, ms.MultiCultureManager.DefaultCulture.ConfigCulture);
                }
            }
            else
            {
                result = VocabularyUtils.Export(ms, all_voc, compilation, exportTypeEnum, targetFolder, isVocToExport);
            }

            Console.WriteLine(result + " file(s) exported.");

        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception: " + ex.Message);
        }
        finally
        {
            CloseDatabase();
        }
    }
    
    /// <summary>
    /// Converts every listed file into vocabularies tagged with a culture taken from its file name.
    /// The results and their history entries are collected, then imported with one call and the
    /// history saved with one call. Any exception skips the rest and is printed and logged.
    /// </summary>
    public void ImportVocManagerUniqueIds(string[] fileNameList)
    {
        try
        {
            if (fileNameList != null)
            {
                OpenDatabase(true, false, true);
                var ms = this.Ms;

                var trMan = new AlfaTranslationManager(ms);
                AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(ms);
                AlfaVocabularyArray vocToUpdate = new AlfaVocabularyArray();
                AlfaVocUpdateHistoryInfoArray histories = new AlfaVocUpdateHistoryInfoArray();
                bool noModuleSync = true;

                // Must run after OpenDatabase, because ExtractCulture reads Ms. The returned array
                // lines up with fileNameList by index.
                var culturesFromFiles = GetCultureList(fileNameList);
                for (int i = 0; i < fileNameList.Length; i++)
                {
                    // Originals are read again for each file, so every file is converted against a
                    // fresh compilation.
                    var vocData = new AlfaTranslationManager(ms).ReadOriginals(null, true, false, AlfaTranslationManager.ScanExecutedBy.Internal);
                    var currentFileName = fileNameList[i];
                    var cultureStr = culturesFromFiles[i];
                    Console.WriteLine("Log: " + currentFileName + " is processing.");
                    // A file whose name yields no culture is logged and skipped, and the remaining
                    // files still run.
                    if (string.IsNullOrEmpty(cultureStr))
                    {
                        Console.WriteLine("Log: Unable to process " + currentFileName + ". Please check the file name.");
                        LogHelper.WriteInfo(LogSubjects.General, $"Unable to process{currentFileName}. Please check the file name.");
                        continue;
                    }
                    AlfaVocabularyArray vocabularyArray = new AlfaVocabularyArray();
                    var fileInfo = new FileInfo(currentFileName);

                    object generateVocab = null;
                    int ignoredCount;
                    AlfaDataSet dataSetWithExcelData = null;
                    // The extension check ignores case. Excel files are also read into a data set
                    // with row 1 as the header, and that data set is passed as extra input. The
                    // reader is given AlfaRunTimeEnv.ModelSource rather than the local ms.
                    if (fileInfo.Extension.ToUpper() == ".XLS" || fileInfo.Extension.ToUpper() == ".XLSX")
                    {
                        var readerForExtraProperties = new AlfaDataSetExcelReader(AlfaRunTimeEnv.ModelSource, fileInfo.FullName);
                        readerForExtraProperties.ColHeaderRow = 1; 
                        dataSetWithExcelData = readerForExtraProperties.ReadXls(); 
                    }

                    // The result is either a single vocabulary or an array of them. The branch
                    // below handles both.
                    generateVocab = trMan.GenerateVocabularyArrayFromFile(fileInfo, vocData, out ignoredCount, dataSetWithExcelData);
                    if (generateVocab is AlfaVocabulary vocabulary)
                    {
                        // A single vocabulary without a Source aborts the whole run. Since the
                        // import only happens after the loop, nothing from the earlier files is
                        // written either.
                        if (string.IsNullOrWhiteSpace(vocabulary.Source))
                        {
                            throw new Exception(Tr.Translate("The source of the vocabulary is not defined."));
                        }
                        vocabularyArray.Add(vocabulary);
                    }
                    else
                    {
                        vocabularyArray = (AlfaVocabularyArray)generateVocab;
                    }

                    AlfaVocUpdateHistoryInfoArray histories2 = new AlfaVocUpdateHistoryInfoArray();
                    // Applies the culture and file name to the vocabularies and returns both the
                    // vocabularies to import and their history entries.
                    var result = trMan.SetVocArrayCultureAndHistory(vocabularyArray, cultureStr, Path.GetFileName(currentFileName), out histories2);

                    if (result != null)
                    {
                        for (int j = 0; j < result.Count; j++)
                        {
                            vocToUpdate.Add(result[j]);
                        }
                    }
                    if (histories2 != null)
                    {
                        for (int j = 0; j < histories2.Count; j++)
                        {
                            histories.Add(histories2[j]);
                        }
                    }
                    Console.WriteLine("Log: " + currentFileName + " is processed.");
                    LogHelper.WriteInfo(LogSubjects.General, $"{currentFileName} is processed.");
                }
                Console.WriteLine("Log: Importing to DB.");
                LogHelper.WriteInfo(LogSubjects.General, "Importing to DB.");
                // One import for all files together, with module synchronisation turned off by
                // noModuleSync.
                trMan.ImportVocabularies(vocToUpdate, false, errorInfo, noModuleSync);
                Console.WriteLine("Log: Importing to DB completed successfully.");
                LogHelper.WriteInfo(LogSubjects.General, "Importing to DB completed successfully.");

                Console.WriteLine("Log: Updating History.");
                LogHelper.WriteInfo(LogSubjects.General, "Updating History.");
                // History is saved only after the import call returns, so a failed import leaves
                // the history unchanged.
                trMan.SaveUpdateHistory(histories);
                Console.WriteLine("Log: Updating History Completed.");
                LogHelper.WriteInfo(LogSubjects.General, "Updating History Completed.");

                Console.WriteLine("The vocabulary file(s) have been imported.");
                LogHelper.WriteInfo(LogSubjects.General, "The vocabulary file(s) have been imported.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception: " + ex.Message);
            LogHelper.WriteError(LogSubjects.General, ex.Message, ex);
        }
        finally
        {
            CloseDatabase();
        }
    }

    /// <summary>
    /// Returns one culture string per file, in the same order, with an empty string where no
    /// culture could be extracted.
    /// </summary>
    private string[] GetCultureList(string[] fileNameList)
    {
        var culturesList = new string[fileNameList.Length];

        if (fileNameList.Length > 0)
        {
            int idx = 0;
            foreach (var fileName in fileNameList)
            {
                var justFileName = Path.GetFileName(fileName);
                var culture = ExtractCulture(justFileName);

                culturesList[idx++] = culture;
            }
        }

        return culturesList;
    }
    /// <summary>
    /// Takes the text between the last underscore and the last dot of the name. "Voc_de-DE.xlsx"
    /// gives "de-DE", which has a hyphen, so it is matched exactly against the Name of every known
    /// culture and that culture's DisplayName is returned. "Voc_de.xlsx" gives "de", so the first
    /// metamodel culture whose Name contains "de" is used. If nothing matches, the raw extracted
    /// text is returned rather than an empty string. Only names without an underscore before the
    /// last dot give empty.
    /// </summary>
    private string ExtractCulture(string fileName)
    {
        string culture = string.Empty;
        int underscorePos = fileName.LastIndexOf('_');
        int dotPos = fileName.LastIndexOf('.');

        if (underscorePos != -1 && dotPos != -1 && underscorePos < dotPos)
        {
            int startPos = underscorePos + 1;
            int length = dotPos - startPos;

            culture = fileName.Substring(startPos, length);

            if (culture.Contains('-'))
            {
                var cultreList = AlfaCore.AlfaMultiCultureManager.GetAllCultures();
                for (var i = 0; i < cultreList.Length; i++)
                {
                    if (cultreList[i].Name.Equals(culture))
                    {
                        culture = cultreList[i].DisplayName;
                        return culture;
                    }
                }
            }
            else
            {
                // A substring match in list order: "en" resolves to whichever culture containing
                // "en" comes first in MMCultures.
                for (var i = 0; i < Ms.MultiCultureManager.MMCultures.Count; i++)
                {
                    if (Ms.MultiCultureManager.MMCultures[i].Name.Contains(culture))
                    {
                        culture = Ms.MultiCultureManager.MMCultures[i].DisplayName;
                        return culture;
                    }
                }
            }
        }
        return culture;
    }
    /// <summary>
    /// Strips public configuration from the metamodel and data. Protected items are kept but some
    /// of their settings are reset. Cultures not based on en-US, all API cultures, all profiles
    /// except Admin and all mandates are removed. Finally the environment options are stamped. It
    /// works on its own model source, which is cleared at the end.
    /// </summary>
    public void CreateEmptyDB()
    {
        // A marker. A class whose EssentialForUseCases equals it keeps all its rows, and in other
        // classes rows whose sample-record column holds it survive.
        string notEmptyProtected = "EmptyDB";
        var ms = OpenDatabase();
        AlfaClassModelDesignManager cmDesMan = new AlfaClassModelDesignManager();
        cmDesMan.ModelSource = ms;

        try
        {
            //delete classeses
            List<AlfaClass> classList = new List<AlfaClass>();
            // Works on a copy, because DeleteClass changes ms.Classes and the loop must not
            // enumerate the live collection.
            classList.AddRange(ms.Classes);
            foreach (AlfaClass cls in classList)
            {
                // Public classes are deleted whole. Every other class keeps its structure but
                // loses its own public properties, and its protected properties are reset.
                if (cls.IsPublic())
                {
                    cmDesMan.DeleteClass(cls.Name);
                }
                else
                {
                    // Protected classes have their translation, audit, anonymisation, mandate and
                    // data-capture settings switched off.
                    if (cls.IsProtected())
                    {
                        cls.ShouldBeAnonymized = false;
                        cls.Audit = false;
                        cls.HasMandates = false;
                        cls.EnableForDataCaptureTemplates = false;
                        cls.PropertyAutomatedTranslation.Clear();
                        cls.IsInstanceAutoTranslatable = false;
                        cls.EnableInstanceTranslation = false;
                        cls.StatutoryLanguage = false; 

                    }
                    AlfaStrArray propNames = new AlfaStrArray();
                    foreach (AlfaProperty prop in cls.GlobalProperties)
                    {
                        // Only public properties declared on this class are deleted. Inherited
                        // public ones are left for their owning class.
                        if (prop.IsPublic && cls.IsOwnProperty(prop.Name))
                        {
                            propNames.Add(prop.Name);
                        }
                        else if (prop.IsProtected)
                        {
                            cls.DeletePropertyLocalSettings(prop.Name);
                            prop.Validator = "";
                            prop.ValidatorMessage = "";
                            prop.EnableForDataCaptureTemplates = false;
                        }
                    }
                    // All collected public properties are deleted in one call through a
                    // comma-separated list, and then the class changes are saved.
                    cmDesMan.DeleteClassProperties(cls, propNames.ToCommaString());
                    cmDesMan.UpdateClass(cls);
                }
            }

            //delete enums
            List<AlfaEnum> enumList = new AlfaEnumArray();
            // Copied before the loop because enums are deleted by name from the live manager.
            enumList.AddRange(ms.EnumManager.Enums);
            foreach (AlfaEnum enm in enumList)
            {
                if (enm.IsPublic)
                {
                    cmDesMan.DeleteEnum(enm.Name);
                }
            }

            //delete cultures
            List<AlfaMMCulture> cultureList = new AlfaMMCultureArray();
            cultureList.AddRange(ms.MultiCultureManager.MMCultures);
            foreach (AlfaMMCulture culture in cultureList)
            {
                // Keeps only cultures whose base culture is en-US. Every other culture is removed
                // from the live list, which is safe because the loop walks the copy.
                if (culture.BaseCulture != Microsoft_AlfaCultureIDs.En_US)
                {
                    ms.MultiCultureManager.MMCultures.Remove(culture);
                }
            }
            //delete API cultures
            List<AlfaApiCulture> apicultureList = new AlfaApiCultureArray();
            // Every API culture is removed.
            apicultureList.AddRange(ms.MultiCultureManager.ApiCultures);
            foreach (AlfaApiCulture apiCulture in apicultureList)
            {
                ms.MultiCultureManager.ApiCultures.Remove(apiCulture);
            }

            // The class model is saved before the raw SQL below, so the data deletions run against
            // the reduced schema.
            cmDesMan.SaveIntoDatabase();

            // Empties the whole RELATIONS_AU table, with no filter.
            string sql = "DELETE FROM RELATIONS_AU";
            ms.DB.ExecuteSql(sql);

            //delete additional configurations
            foreach (AlfaClass cls in ms.Classes)
            {
                // Only classes that are not marked essential, have a table and have the
                // sample-record property qualify. IS NULL is tested separately because in SQL a
                // NULL value makes != evaluate to unknown, so such rows would otherwise survive.
                if ((cls.EssentialForUseCases != notEmptyProtected) && cls.HasTable && cls.HasProperty("SampleRecordForUseCases"))
                {
                    // Each class has its own try block, so a failed delete is logged and the
                    // remaining classes are still processed.
                    try
                    {
                        string columnName = cls.DBFieldName("SampleRecordForUseCases");
                        sql = $"DELETE FROM {cls.DBTableName} WHERE {columnName} != '{notEmptyProtected}' OR {columnName} IS NULL";
                        ms.DB.ExecuteSql(sql);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteError(LogSubjects.General, "CreateEmptyDB.DeleteData", ex);

                    }
                }
            }

            //delete profiles nad mandates
            ArrayList profileList = new AlfaUserProfileArray();
            profileList.AddRange(ms.UserManager.Profiles);
            foreach (AlfaUserProfile profile in profileList)
            {
                if (!profile.Name.Equals("Admin", StringComparison.InvariantCultureIgnoreCase))
                {
                    ms.UserManager.RemoveProfile(profile);
                }
            }
            // Every mandate is removed, and then the user manager is saved.
            ArrayList mandateList = new AlfaMandateArray();
            mandateList.AddRange(ms.UserManager.Mandates);
            foreach (AlfaMandate mandate in mandateList)
            {
                ms.UserManager.RemoveMandate(mandate);
            }
            ms.UserManager.SaveIntoDatabase();

            //delete objects and related items

            var xmlObjects = new List<AlfaXmlObject>();
            // Public XML objects are removed. Protected ones with no EssentialForUseCases value
            // have their definition replaced by their empty-database content and are kept.
            xmlObjects.AddRange(ms.ViewManager.XmlObjects);
            foreach (AlfaXmlObject obj in xmlObjects)
            {
                if (obj.IsPublic)
                {
                    ms.ViewManager.XmlObjects.Remove(obj);
                    ms.ViewManager.RemoveObject(obj);
                }
                else if (obj.IsProtected() && string.IsNullOrWhiteSpace(obj.EssentialForUseCases))
                {
                    //empty content
                    obj.XmlDef = obj.EmptyDBContent;
                    ms.ViewManager.ChangeObject(obj);
                }
            }
            //edit views (if it is a single, multi or to-one browse, it cannot be empty xml, should be cleaned)
            for (int i = ms.ViewManager.EditViews.Count - 1; i >= 0; i--)
            {
                AlfaViewDef viewDef = ms.ViewManager.EditViews[i];
                if (viewDef.IsPublic)
                {
                    ms.ViewManager.EditViews.RemoveAt(i);
                    ms.ViewManager.RemoveObject(viewDef);
                }
            }
            //custom editors
            for (int i = ms.ViewManager.CustomEditors.Count - 1; i >= 0; i--)
            {
                // Custom editors are all removed, public or not.
                AlfaViewDef viewDef = ms.ViewManager.CustomEditors[i];
                ms.ViewManager.CustomEditors.RemoveAt(i);
                ms.ViewManager.RemoveObject(viewDef);
            }

            //classsettings
            for (int i = ms.ViewManager.ClassSettingsArray.Count - 1; i >= 0; i--)
            {
                AlfaClassSettings classS = ms.ViewManager.ClassSettingsArray[i];
                if (classS.IsPublic)
                {
                    ms.ViewManager.ClassSettingsArray.RemoveAt(i);
                    ms.ViewManager.RemoveObject(classS);
                }
            }

            //viewschemes
            for (int i = ms.ViewManager.ViewSchemes.Count - 1; i >= 0; i--)
            {
                AlfaViewScheme viewS = ms.ViewManager.ViewSchemes[i];
                if (viewS.IsPublic)
                {
                    ms.ViewManager.ViewSchemes.RemoveAt(i);
                    ms.ViewManager.RemoveObject(viewS);
                }
            }

            //object views
            for (int i = ms.ViewManager.ObjectViews.Count - 1; i >= 0; i--)
            {
                AlfaObjectViewDef objV = ms.ViewManager.ObjectViews[i];
                if (objV.IsPublic)
                {
                    ms.ViewManager.ObjectViews.RemoveAt(i);
                    ms.ViewManager.RemoveObject(objV);
                }
            }

            //wizards (currently not existing)
            for (int i = ms.ViewManager.Wizards.Count - 1; i >= 0; i--)
            {
                AlfaWizardDef wizard = ms.ViewManager.Wizards[i];
                if (wizard.IsPublic)
                {
                    ms.ViewManager.Wizards.RemoveAt(i);
                    ms.ViewManager.RemoveObject(wizard);
                }
            }

            //gui schemes
            for (int i = ms.ViewManager.GuiSchemes.Count - 1; i >= 0; i--)
            {
                AlfaGuiScheme guiS = ms.ViewManager.GuiSchemes[i];
                if (guiS.IsPublic)
                {
                    ms.ViewManager.GuiSchemes.RemoveAt(i);
                    ms.ViewManager.RemoveObject(guiS);
                }
            }

            //templates
            for (int i = ms.ViewManager.TextTemplates.Count - 1; i >= 0; i--)
            {
                AlfaTextTemplate template = ms.ViewManager.TextTemplates[i];
                if (template.IsPublic)
                {
                    ms.ViewManager.TextTemplates.RemoveAt(i);
                    ms.ViewManager.RemoveObject(template);
                }
            }

            //selectors
            for (int i = ms.ViewManager.Selectors.Count - 1; i >= 0; i--)
            {
                AlfaSelectorDef selector = ms.ViewManager.Selectors[i];
                if (selector.IsPublic)
                {
                    ms.ViewManager.Selectors.RemoveAt(i);
                    ms.ViewManager.RemoveObject(selector);
                }
            }

            //vizualization itemms
            for (int i = ms.ViewManager.VisualizationItems.Count - 1; i >= 0; i--)
            {
                VisualizationItem viItem = ms.ViewManager.VisualizationItems[i];
                if (viItem.IsPublic)
                {
                    ms.ViewManager.VisualizationItems.RemoveAt(i);
                    ms.ViewManager.RemoveObject(viItem);
                }
            }

            //widgets
            for (int i = ms.ViewManager.Widgets.Count - 1; i >= 0; i--)
            {
                AlfaWidget widget = ms.ViewManager.Widgets[i];
                if (widget.IsPublic)
                {
                    ms.ViewManager.Widgets.RemoveAt(i);
                    ms.ViewManager.RemoveObject(widget);
                }
            }

            //conditions
            for (int i = ms.ViewManager.Conditions.Count - 1; i >= 0; i--)
            {
                AlfaConditionDef condition = ms.ViewManager.Conditions[i];
                if (condition.IsPublic)
                {
                    ms.ViewManager.Conditions.RemoveAt(i);
                    ms.ViewManager.RemoveObject(condition);
                }
            }

            //functions
            for (int i = ms.ViewManager.BusinessFunctions.Count - 1; i >= 0; i--)
            {
                AlfaBFunction function = ms.ViewManager.BusinessFunctions[i];
                if (function.IsPublic)
                {
                    ms.ViewManager.BusinessFunctions.RemoveAt(i);
                    ms.ViewManager.RemoveObject(function);
                }
            }
            // The view manager is saved once, after every removal above.
            ms.ViewManager.SaveIntoDatabase();
            // Each manager drops its configuration and then saves, in this order. The resource
            // bundle manager is only saved.
            ms.IconManager.RemoveConfiguration();
            ms.IconManager.SaveIntoDatabase();
            ms.ReportManager.RemoveConfiguration();
            ms.ReportManager.SaveIntoDatabase(false);
            ms.DataWorkbenchManager.RemoveConfiguration();
            ms.DataWorkbenchManager.SaveIntoDatabase();
            ms.PublicationManager.RemoveConfiguration();
            ms.PublicationManager.SaveIntoDatabase(false);
            ms.DiagramManager.RemoveConfiguration();
            ms.DiagramManager.SaveIntoDatabase();
            ADIF_SchemeManager.RemoveConfiguration(ms);
            ms.EventManager.RemoveConfiguration();
            ms.EventManager.SaveIntoDatabase();
            ms.ResourceBundleManager.SaveIntoDatabase();

            //env options
            ms.EnvOptions.ConfigName = "EmptyDB";
            ms.EnvOptions.ConfigVersion = "11.9.2";
            ms.EnvOptions.SaveIntoDatabase(ms);
        }
        finally
        {
            // Only the local model source is cleared. Ms was never set, so CloseDatabase is not
            // needed.
            ms?.Clear();
        }

    }

    public void CreateUnitTestsLibrary()
    {
    }

    public void RunCoreUnitTests()
    {
    }

    public void RunSemnaticUnitTests()
    {
    }

    public void RunWebUnitTests()
    {
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using AlfaCore;
using QuanoLix;

namespace ZendeLin
{
    /// <summary>
    /// Writes, reads and applies meta-model update files (.amm) and keeps the update history
    /// (table ALFA_MMUPDATE_HISTORY). An update file is one XML document: the root element of
    /// the meta model (AlfaMetaModel.XMLTAG), the settings of the update (AlfaMMUpdateInfo),
    /// then the meta model as AlfaMetaModel.WriteXml writes it for the update's
    /// AlfaMetaModelInfo.
    /// </summary>
    public class AlfaMMUpdateManager : AlfaExecutable
    {
        /// <summary>
        /// TYPE of the history entries written for configuration updates and their restores.
        /// </summary>
        public const string HistoryTypeUpdate = "UpdateConfiguration";
        public const string HistoryTypeRestore = "RestoreConfiguration";

        private AlfaModelSource ms;

        /// <summary>
        /// For the event handler agent, which sets the context before calling
        /// DoUpdateConfigurationEvent.
        /// </summary>
        public AlfaMMUpdateManager()
        {
        }

        public AlfaMMUpdateManager(AlfaModelSource aMS)
        {
            this.ms = aMS;
        }

        #region Update file

        /// <summary>
        /// Writes anInfo and its meta model into anInfo.FileName; without a file name a new file
        /// in the temp folder is used and its name is set on anInfo. Without a meta model the
        /// filtered meta model of aMS for anInfo.MetaModelInfo is taken.
        /// </summary>
        public static void CreateUpdateFile(AlfaModelSource aMS, AlfaMMUpdateInfo anInfo)
        {
            if (anInfo == null)
                throw new ArgumentNullException(nameof(anInfo));

            if (anInfo.MetaModel == null)
            {
                anInfo.MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(aMS, anInfo.MetaModelInfo, true);
            }
            if (string.IsNullOrWhiteSpace(anInfo.FileName))
            {
                anInfo.FileName = Path.Combine(Path.GetTempPath(), AlfaGuid.New() + ".amm");
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(anInfo.FileName));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            AlfaXmlWriter xmlWriter = new AlfaXmlWriter(anInfo.FileName, Encoding.UTF8);
            try
            {
                anInfo.MetaModel.WriteStartDocument(xmlWriter);
                anInfo.WriteXml(xmlWriter);
                anInfo.MetaModel.WriteXml(xmlWriter, anInfo.MetaModelInfo);
                anInfo.MetaModel.WriteEndDocument(xmlWriter);
            }
            finally
            {
                xmlWriter.Close();
            }
        }

        /// <summary>
        /// Reads an update file written by CreateUpdateFile. The file is copied into a new
        /// working directory (TempDir of the result, removed by DeleteTempFiles) and read from
        /// there into a meta model over a new model source.
        /// </summary>
        public static AlfaMMUpdateInfo ReadUpdateFile(string aFileName)
        {
            if (string.IsNullOrWhiteSpace(aFileName) || !File.Exists(aFileName))
            {
                throw new FileNotFoundException(Tr.Translate("Update file not found"), aFileName);
            }

            string tempDir = Path.Combine(Path.GetTempPath(), "AlfaMMUpdate_" + AlfaGuid.New());
            Directory.CreateDirectory(tempDir);
            string workFile = Path.Combine(tempDir, Path.GetFileName(aFileName));
            File.Copy(aFileName, workFile, true);

            AlfaMMUpdateInfo anInfo = new AlfaMMUpdateInfo();
            anInfo.FileName = aFileName;
            anInfo.TempDir = tempDir;

            // First pass: the settings of the update and the info of the meta model, both direct
            // children of the root.
            using (XmlReader reader = XmlReader.Create(workFile))
            {
                reader.MoveToContent();
                while (reader.Read())
                {
                    if (reader.NodeType != XmlNodeType.Element || reader.Depth != 1)
                        continue;
                    if (reader.Name == AlfaMMUpdateInfo.XMLTAG)
                    {
                        anInfo.ReadXml(reader);
                    }
                    else if (reader.Name == AlfaMetaModelInfo.XMLTAG)
                    {
                        AlfaMetaModelInfo mmInfo = new AlfaMetaModelInfo();
                        mmInfo.ReadXml(reader);
                        anInfo.MetaModelInfo = mmInfo;
                    }
                }
            }

            // Second pass: the meta model itself.
            AlfaMetaModel metaModel = new AlfaMetaModel();
            using (XmlReader reader = XmlReader.Create(workFile))
            {
                metaModel.ReadXml(reader);
            }
            anInfo.MetaModel = metaModel;
            return anInfo;
        }

        /// <summary>
        /// Removes the working directory that ReadUpdateFile made; an empty or missing
        /// directory is ignored.
        /// </summary>
        public static void DeleteTempFiles(string aTempDir)
        {
            if (string.IsNullOrWhiteSpace(aTempDir) || !Directory.Exists(aTempDir))
                return;
            try
            {
                Directory.Delete(aTempDir, true);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Model, e.Message, e);
            }
        }

        /// <summary>
        /// Writes an update file with the whole content of aMS restricted to the objects of the
        /// comma-separated extensions and, when given, of the tag aTag.
        /// </summary>
        public static void CreateExtensionsUpdateFile(AlfaModelSource aMS, string anExtensions, string aTag, string anOutputFile)
        {
            AlfaMetaModelInfo mmInfo = new AlfaMetaModelInfo(AlfaMetaModelInfo.Types.StandardAndConfig)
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
            if (!string.IsNullOrWhiteSpace(anExtensions))
            {
                mmInfo.Filter.Extensions.Set(anExtensions, ',');
            }
            if (!string.IsNullOrWhiteSpace(aTag))
            {
                mmInfo.Filter.Tags.Set(aTag, ',');
            }

            string name = !string.IsNullOrWhiteSpace(anExtensions) ? anExtensions : aTag;
            AlfaMMUpdateInfo anInfo = new AlfaMMUpdateInfo(AlfaMMUpdateInfo.Modes.Selection, mmInfo)
            {
                Name = name ?? "",
                Description = Tr.Translate("Meta-Model objects of") + " " + name,
                MetaModel = AlfaMMDesignManager.GetFilteredMetaModel(aMS, mmInfo, true),
                FileName = anOutputFile
            };
            CreateUpdateFile(aMS, anInfo);
        }

        #endregion

        #region Execute update

        /// <summary>
        /// Applies anInfo to aMS. When aMS has no user yet and aLoginInfo is given, aMS is started
        /// with it first. An update that names a method runs it (AlfaMMDesignManager.ExecuteMMUpdateMethod);
        /// otherwise a standard update replaces the standard meta model and every other mode
        /// updates the configuration.
        /// </summary>
        public static void ExecuteUpdate(AlfaModelSource aMS, AlfaMMUpdateInfo anInfo, AlfaMMUpdateTracer aTracer, AlfaLoginInfo aLoginInfo)
        {
            if (aLoginInfo != null && aMS.User == null)
            {
                aMS.Start(aLoginInfo);
            }

            AlfaMMDesignManager designManager = new AlfaMMDesignManager(aMS);
            designManager.Tracer = aTracer ?? new AlfaMMUpdateTracer(aMS);
            designManager.UpdateInfo = anInfo;

            if (!string.IsNullOrWhiteSpace(anInfo.MethodName) && !string.IsNullOrWhiteSpace(anInfo.AssemblyClass))
            {
                designManager.ExecuteMMUpdateMethod(anInfo);
            }
            else if (anInfo.IsStandardUpdate)
            {
                designManager.UpdateMMStandard(anInfo);
            }
            else
            {
                designManager.UpdateMMConfiguration(anInfo);
            }
        }

        /// <summary>
        /// Checks that the update was made in the default culture of aMS. Unless the update says
        /// to ignore the configuration culture, a different culture stops the update, because
        /// the texts of the update would be taken as texts of the wrong culture.
        /// </summary>
        public static void CheckUpdateCulture(AlfaMMUpdateInfo anInfo, AlfaModelSource aMS)
        {
            if (anInfo == null || anInfo.IgnoreConfigCulure)
                return;
            AlfaModelSource srcMS = anInfo.MetaModel?.ModelSource;
            if (srcMS == null || srcMS.MultiCultureManager == null || aMS.MultiCultureManager == null)
                return;

            AlfaMMCulture srcCulture = srcMS.MultiCultureManager.DefaultCulture;
            AlfaMMCulture trgCulture = aMS.MultiCultureManager.DefaultCulture;
            if (srcCulture.BaseCulture != trgCulture.BaseCulture)
            {
                throw new AlfaSystemException(string.Format(Tr.Translate("The culture of the update ({0}) differs from the culture of the database ({1})."), srcCulture.Name, trgCulture.Name));
            }
        }

        /// <summary>
        /// True when the database of aLoginInfo is older than version 11 and the update is of
        /// version 11 or newer. The database version is read from the model source of the login
        /// info; without one no migration is offered.
        /// </summary>
        public static bool MigrationTo11Needed(AlfaLoginInfo aLoginInfo, AlfaProductVersions anUpdateVersion)
        {
            if (anUpdateVersion < AlfaProductVersions.V11000)
                return false;
            AlfaModelSource dbMS = aLoginInfo?.ModelSource;
            if (dbMS == null || dbMS.EnvOptions == null)
                return false;
            AlfaProductVersions dbVersion = AlfaProductVersion.GetProductVersion(dbMS.EnvOptions.ProductVersion);
            return dbVersion != AlfaProductVersions.Unspecified && dbVersion < AlfaProductVersions.V11000;
        }

        /// <summary>
        /// Brings the system tables of the database of aLoginInfo's alias up to date
        /// (AlfaDatabase.UpdateScheme), on a connection of its own.
        /// </summary>
        public void UpdateDBScheme(AlfaLoginInfo aLoginInfo)
        {
            AlfaMSAlias alias = aLoginInfo?.Alias ?? this.ms?.Alias;
            if (alias == null)
                throw new AlfaSystemException(Tr.Translate("No database alias given."));

            AlfaDatabase db = AlfaDatabase.CreateDatabaseObject(alias, AlfaGuid.New());
            try
            {
                db.IsDatabaseCompatibilityCheckRequired = false;
                db.OpenBriritorConnection(false);
                AlfaDbInfo dbInfo = new AlfaDbInfo(db);
                dbInfo.Read();
                int dbVersion;
                int.TryParse(dbInfo.DbVersion, out dbVersion);
                db.UpdateScheme(dbVersion);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        #endregion

        #region History

        /// <summary>
        /// Adds a history entry for the configuration update anInfo in state aState and keeps
        /// its update file in the entry (written first when anInfo has none yet).
        /// </summary>
        public static AlfaReference CreateUpdateConfigHistoryEntry(AlfaModelSource aMS, AlfaMMUpdateInfo anInfo, AlfaMMUpdateHistoryInfo.State aState = AlfaMMUpdateHistoryInfo.State.Pending)
        {
            if (string.IsNullOrWhiteSpace(anInfo.FileName) || !File.Exists(anInfo.FileName))
            {
                CreateUpdateFile(aMS, anInfo);
            }
            string content = File.ReadAllText(anInfo.FileName, Encoding.UTF8);
            return CreateHistoryEntry(aMS, anInfo.Name, anInfo.Description, HistoryTypeUpdate, aState, content);
        }

        /// <summary>
        /// Adds a history entry that restores the update of the entry aSrcRef: it takes over
        /// name, description and update file of that entry.
        /// </summary>
        public static AlfaReference CreateRestoreConfigHistoryEntry(AlfaModelSource aMS, AlfaReference aSrcRef, AlfaMMUpdateHistoryInfo.State aState)
        {
            AlfaInstance srcInstance = aMS.Context.GetInstance(aSrcRef);
            if (srcInstance == null)
            {
                throw new AlfaSystemException(AlfaError.INVALID_INSTANCE_REF);
            }
            string name = aMS.Context.GetStrValue(srcInstance, "NAME");
            string descr = aMS.Context.GetStrValue(srcInstance, "DESCRIPTION");
            string content = aMS.Context.GetStrValue(srcInstance, AlfaMMUpdateHistoryInfo.UpdateFileProperty);
            return CreateHistoryEntry(aMS, Tr.Translate("Restore") + " " + name, descr, HistoryTypeRestore, aState, content);
        }

        private static AlfaReference CreateHistoryEntry(AlfaModelSource aMS, string aName, string aDescr, string aType, AlfaMMUpdateHistoryInfo.State aState, string anUpdateFileContent)
        {
            bool done = false;
            aMS.StartInMemoryTransaction(true);
            try
            {
                AlfaInstance historyInstance = aMS.Context.CreateInstance(AlfaMMUpdateHistoryInfo.TableName);
                historyInstance.PutValue("GUID", AlfaGuid.New());
                historyInstance.PutValue("NAME", aName ?? "");
                historyInstance.PutValue("DESCRIPTION", aDescr ?? "");
                historyInstance.PutValue("TYPE", aType);
                historyInstance.PutValue("UPDATE_DATETIME", DateTime.Now);
                historyInstance.PutValue("PRODUCT_VERSION", aMS.EnvOptions.ProductVersion);
                historyInstance.PutValue("STATE", aState.ToString());
                historyInstance.PutValue(AlfaMMUpdateHistoryInfo.UpdateFileProperty, anUpdateFileContent ?? "");
                if (aMS.User != null)
                {
                    historyInstance.PutValue("PERSON_NAME", aMS.User.PersonFullName);
                    aMS.Context.AddRelation(historyInstance.Reference, "PERSON", aMS.User.Reference);
                }
                done = true;
                return historyInstance.Reference;
            }
            finally
            {
                aMS.EndInMemoryTransaction(done, false);
            }
        }

        /// <summary>
        /// Sets the state of the entry aRef, stores the log file's text (when the file exists)
        /// and the message and stack trace of anError (its inner exception when it has one).
        /// </summary>
        public static void UpdateConfigHistory(AlfaModelSource aMS, AlfaReference aRef, AlfaMMUpdateHistoryInfo.State aState, string aLogFileName, Exception anError)
        {
            bool done = false;
            aMS.StartInMemoryTransaction(true);
            try
            {
                AlfaInstance historyInstance = aMS.Context.GetInstanceForUpdate(aRef);
                historyInstance.PutValue("STATE", aState.ToString());

                if (!string.IsNullOrWhiteSpace(aLogFileName) && File.Exists(aLogFileName))
                {
                    historyInstance.PutValue("UPDATE_LOG", File.ReadAllText(aLogFileName));
                }

                if (anError != null)
                {
                    Exception error = anError.InnerException ?? anError;
                    StringBuilder errorMsg = new StringBuilder();
                    errorMsg.AppendLine(error.Message);
                    errorMsg.AppendLine(error.StackTrace);
                    historyInstance.PutValue("ERROR", errorMsg.ToString());
                }
                done = true;
            }
            finally
            {
                aMS.EndInMemoryTransaction(done, false);
            }
        }

        /// <summary>
        /// Registers a task event that applies the update kept in the history entry aHistoryRef
        /// (DoUpdateConfigurationEvent, run by the event handler agent).
        /// </summary>
        public static void RegisterUpdateConfigurationJob(AlfaModelSource aMS, AlfaReference aHistoryRef, bool bIgnoreCaseSensitivity, bool bIgnoreConfigCulture)
        {
            AlfaCore.Events.AEMF_TaskEventTemplate evtTemplate = new AlfaCore.Events.AEMF_TaskEventTemplate();
            evtTemplate.Name = "Updating Configuration";
            evtTemplate.AssemblyClass = typeof(AlfaMMUpdateManager).FullName;
            evtTemplate.AssemblyName = typeof(AlfaMMUpdateManager).Assembly.GetName().Name;
            evtTemplate.ConnectionType = AlfaCore.Events.AEMF_EventTemplate.ConnectionTypes.None;
            evtTemplate.FinishingMode = AlfaCore.Events.AEMF_EventTemplate.FinishingModes.FinishAfterCallback;
            evtTemplate.State = DefStates.Active;
            evtTemplate.AddOnExecuteMethod("DoUpdateConfigurationEvent");

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("@UpdateInfo", aHistoryRef.ToString());
            parameters.Add("@IgnoreCaseSensitivity", bIgnoreCaseSensitivity.ToString());
            parameters.Add("@IgnoreConfigCulture", bIgnoreConfigCulture.ToString());
            aMS.EventManager.RegisterEvent(evtTemplate, null, null, null, parameters, "", DateTime.MinValue, 0, AlfaCore.Events.EventTriggerTypes.BRIRITOR, "", "");
        }

        /// <summary>
        /// The job registered by RegisterUpdateConfigurationJob: reads the update of the history
        /// entry, applies it and records Started, then Succeeded or Failed in the entry.
        /// </summary>
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public ErrorState DoUpdateConfigurationEvent(AlfaCore.Events.AEMF_TaskEventArg arg)
        {
            ms = Cntx.ModelSource;
            ErrorState errorState = new ErrorState();
            errorState.Error = AppError.Ok;
            errorState.Message = Tr.Translate("Event processed.");

            AlfaReference historyRef = AlfaReference.Empty;
            try
            {
                string refStr;
                if (!arg.Parameters.TryGetValue("@UpdateInfo", out refStr))
                {
                    throw new AlfaSystemException(Tr.Translate("Execution failed due to an invalid 'UpdateInfo' parameter."));
                }
                historyRef = new AlfaReference(refStr);
                string val;
                bool bIgnoreCase = arg.Parameters.TryGetValue("@IgnoreCaseSensitivity", out val) && bool.TryParse(val, out bool b1) && b1;
                bool bIgnoreCulture = arg.Parameters.TryGetValue("@IgnoreConfigCulture", out val) && bool.TryParse(val, out bool b2) && b2;

                UpdateConfigHistory(ms, historyRef, AlfaMMUpdateHistoryInfo.State.Started, null, null);

                AlfaMMUpdateHistoryInfo historyInfo = new AlfaMMUpdateHistoryInfo();
                historyInfo.ReadFromDatabase(ms, historyRef, false, true);
                AlfaMMUpdateInfo updateInfo = null;
                try
                {
                    updateInfo = ReadUpdateFile(historyInfo.UpdateFile);
                    updateInfo.IgnoreCaseSensitivity = bIgnoreCase;
                    updateInfo.IgnoreConfigCulure = bIgnoreCulture;
                    CheckUpdateCulture(updateInfo, ms);
                    ExecuteUpdate(ms, updateInfo, new AlfaMMUpdateTracer(ms), null);
                }
                finally
                {
                    if (updateInfo != null)
                        DeleteTempFiles(updateInfo.TempDir);
                    if (File.Exists(historyInfo.UpdateFile))
                        File.Delete(historyInfo.UpdateFile);
                }
                UpdateConfigHistory(ms, historyRef, AlfaMMUpdateHistoryInfo.State.Succeeded, null, null);
            }
            catch (Exception e)
            {
                errorState = new ErrorState(e);
                if (!historyRef.IsEmpty)
                {
                    try
                    {
                        UpdateConfigHistory(ms, historyRef, AlfaMMUpdateHistoryInfo.State.Failed, null, e);
                    }
                    catch (Exception e2)
                    {
                        LogHelper.WriteDebug(LogSubjects.Model, e2.Message, e2);
                    }
                }
            }
            return errorState;
        }

        #endregion
    }
}

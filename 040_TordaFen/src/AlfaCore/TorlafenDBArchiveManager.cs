/*
 * Writes the model's whole database into one binary archive file. The sections go in a fixed
 * order: version and system information, class definitions, instances per class, relations,
 * committed binary documents, then user settings, legacy audit, vocabularies, user activity
 * tracking and new-style audit. Counts that are only known after a loop are first written as zero
 * placeholders and patched by seeking back in the stream. Targets ending in .adbz or .adb7 are
 * first written to a temporary file, then compressed into a second temporary file that is moved to
 * the requested name. When anonymization is requested, each instance passes through an
 * anonymization manager before it is serialized, and that manager is also handed to the new-style
 * audit export.
 */
using QuanoLix;
using static QuanoLix.ZipUtils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;


namespace AlfaCore
{
    public class AlfaDBArchiveManager : ArchiveRestore.ManagerBase
    {
        /// <summary>
        /// Set only by Run when anonymization is requested. It is used both for every instance
        /// written and for the new-style audit section.
        /// </summary>
        protected AlfaAnonymizationManager anonymManager;

        /// <summary>
        /// These three flags default to true and choose whether their trailing archive sections
        /// carry data. When a flag is off, the section is still present as a zero marker, so the
        /// restore side can read the stream in the same order.
        /// </summary>
        protected bool bUserSettings = true;
        protected bool bInternalDocs = true;
        protected bool bVocs = true;

        public AlfaDBArchiveManager(AlfaModelSource aMS)
            : base(aMS)
        { }

        public AlfaDBArchiveManager(AlfaDatabase aDB)
            : base(aDB)
        { }

        /// <summary>
        /// Turns the export of committed binary documents on or off. When off, the binary data
        /// section records a count of zero.
        /// </summary>
        public bool InternalDocuments
        {
            get {return bInternalDocs;}
            set {bInternalDocs = value;}
        }

        /// <summary>
        /// Turns the export of translation vocabularies on or off.
        /// </summary>
        public bool Vocabularies
        {
            get { return bVocs; }
            set { bVocs = value; }
        }

        /// <summary>
        /// Turns the export of recent objects and object user settings on or off.
        /// </summary>
        public bool UserSettings
        {
            get {return bUserSettings;}
            set {bUserSettings = value;}
        }

        /// <summary>
        /// Archives without anonymization.
        /// </summary>
        public override bool Run(string aFileName)
        {
            return Run(aFileName, false);
        }

        /// <summary>
        /// Returns false as soon as audit squeezing fails or any progress report asks to stop, and
        /// true after all sections are written. The finally block below runs on every exit after
        /// the try is entered, so streams are closed, the data culture is restored and compression
        /// still happens even after an early false.
        /// </summary>
        public bool Run(string aFileName, bool bAnonymize)
        {
            fileName = aFileName;

            string tmpFileName;
            bool bZip = false;
            bool bSevenZip = false;
            // For compressed targets, the existing file at the final name is deleted up front so
            // that the later File.Move onto that name can succeed. A failure to delete is only
            // logged.
            if ((fileName.EndsWith(".adbz")))
            {
                // Path.Combine with one argument returns it unchanged, so this is just the
                // temporary physical file name.
                tmpFileName = Path.Combine(AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".tmp"));
                try
                {
                    if (File.Exists(aFileName))
                        File.Delete(aFileName);
                }
                catch (Exception Ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, Ex.Message, Ex);
                }
                bZip = true;
            }
            else if(fileName.EndsWith(".adb7"))
            {
                tmpFileName = Path.Combine(AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".tmp"));
                try
                {
                    if (File.Exists(aFileName))
                        File.Delete(aFileName);
                }
                catch (Exception Ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Exception, Ex.Message, Ex);
                }
                bSevenZip = true;
            }
            else
                tmpFileName = fileName;

            // The value returned here is handed back to SetDataCulture in the finally block, which
            // restores the previous setting on every exit.
            int sqlStandardRes = ms.SetDataCulture(-1);
            FileStream fs = null;
            BinaryWriter writer = null;
            AlfaDatabase auxDB = null;

            // Squeezing runs before the archive file is created, so a failure here leaves no new
            // file behind.
            if (bAudit && bSqueezeAudit)
                if (!SqueezeAuditTables())
                    return false;

            // Starts empty so that Contains is false for every class when no anonymization is
            // requested.
            AlfaStrArray anonymizeClasses = new AlfaStrArray();
            if (bAnonymize)
            {
                anonymManager = new AlfaAnonymizationManager(ms);
                anonymManager.Init(null);
                anonymizeClasses = anonymManager.InternalUserTablesToAnonymize();
                if (!ReportProgress(0, Tr.Translate("Archive Anonymized Database in File") + " " + fileName))
                    return false;
            }
            else if(!ReportProgress(0, Tr.Translate("Archive Database in File") + " " + fileName))
                return false;

            try
            {
                fs = new FileStream(tmpFileName, FileMode.Create);
                writer = new BinaryWriter(fs);

                string s = Tr.Translate("Write Database System Information...");
                if (!ReportProgress(30, s))
                    return false;
                // Header order: ADB version string, executing assembly version, SQL standard, case
                // sensitivity, database info, runtime version. The restore side must read the
                // fields in this order.
                writer.Write(AlfaRunTimeEnv.AdbVersion.ToString());

                string exeFileVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
                writer.Write(exeFileVersion);
                
                writer.Write(ms.EnvOptions.SqlStandard.ToString());

                DatabaseCaseSensitive dbCaseSensitive = db.GetDatabaseCollation().Item2;
                // Core product archives always record case-insensitive, whatever collation the
                // database reports.
                if (ms.AlfaProduct == AlfaProducts.Core)
                    dbCaseSensitive = DatabaseCaseSensitive.CaseInsensitive;

                writer.Write(dbCaseSensitive.ToString());
                db.DbInfo.PutIntoStream(writer);

                if (!ReportProgress(60, s))
                    return false;

                writer.Write(AlfaRunTimeEnv.Version);

                s = Tr.Translate("Write Classes...");
                if (!ReportProgress(100, s))
                    return false;
                ms.Classes.PutIntoStream(writer);

                // Placeholder patched after the loop. It ends up counting the classes whose
                // instance blocks were written, not the individual instances.
                long instancesCountPosition = fs.Position;
                int instancesCount = 0;
                writer.Write(instancesCount);

                AlfaDbReader reader = null;

                s = Tr.Translate("Write Instances") + "...";
                if (!ReportProgress(0, s))
                    return false;
                for (int i = 0; i < ms.Classes.Count; i++)
                {
                    AlfaClass cls = ms.Classes[i];
                    // Classes without a table are skipped. The presentation usage tracking table
                    // is included only when the alias enables ArchiveRestorePresentationUsage.
                    if (cls.HasTable && (ms.Alias.ArchiveRestorePresentationUsage || !cls.DBTableName.Equals("ALFA_PRES_USAGE_TRACKING")))
                    {
                        cls.HasRefSupport();
                        bool bClassToBeAnonymized = anonymizeClasses.Contains(cls.TechName);

                        // The message says anonymized only when anonymization is on and the class
                        // is either marked ShouldBeAnonymized or listed by the anonymization
                        // manager.
                        if((cls.ShouldBeAnonymized || bClassToBeAnonymized) && bAnonymize)
                            s = string.Format(Tr.Translate("Write anonymized instances of class {0}..."), cls.Name);
                        else
                            s = string.Format(Tr.Translate("Write instances of class {0}..."), cls.Name);

                        if (!ReportProgress(GetPercent(i, ms.Classes.Count), s))
                            return false;
                        // Each class block is its name, an int instance count (patched below), and
                        // then each instance followed by a single zero byte.
                        writer.Write(cls.Name);

                        int instancesOfClassCount = 0;
                        long instancesOfClassCountPosition = fs.Position;
                        writer.Write(instancesOfClassCount);
                        try
                        {
                            AlfaDbClassCursor cur = new AlfaDbClassCursor(ms.DB, cls);

                            reader = cur.OpenReader();
                            reader.Init();

                            AlfaInstance obj;
                            // Audit updates during anonymization are skipped unless both global
                            // auditing and the class's own audit flag are on.
                            bool bSkipAuditUpdate = !bAudit || !cls.Audit;
                            while ((obj = cur.GetNextInstance(reader)) != null)
                            {
                                // With no anonymization manager this call does nothing, and the
                                // instance is written as read.
                                anonymManager?.AnonymizeInstance(obj, bSkipAuditUpdate, bClassToBeAnonymized);

                                obj.PutIntoStreamComplete(writer);
                                writer.Write((byte)0);

                                instancesOfClassCount++;
                            }
                        }
                        finally
                        {
                            // The reader is opened once per class and closed here even when
                            // serialization throws, before the count is patched.
                            if (reader != null)   
                                reader.Close();
                        }
                        //back to the start of instancesOfClassCount
                        long instancesOfClassPos = fs.Position;
                        // Seek back to the placeholder, overwrite it with the real count, then
                        // return to the end so the next class block follows on.
                        fs.Position = instancesOfClassCountPosition;
                        writer.Write(instancesOfClassCount);
                        fs.Position = instancesOfClassPos;
                        instancesCount++;
                    }
                }

                //back to the start of instancesCount
                long pos = fs.Position;
                fs.Position = instancesCountPosition;
                writer.Write(instancesCount);
                fs.Position = pos;

                //Write relations
                int relationsClassCount = 0;
                // Relations section: an int count of classes that have relations, patched after
                // the loop, then one serialized relation array for each such class. Classes with
                // no relations contribute nothing.
                long relationClassCountPosition = fs.Position;
                writer.Write(relationsClassCount);
                AlfaRelationManager manager = new AlfaRelationManager(ms);
                for (int i = 0; i < ms.Classes.Count; i++)
                {
                    AlfaRelationArray rels = manager.ReadClassRelations(ms.Classes[i].Id);
                    if (rels.Count == 0)
                        continue;

                    s = string.Format(Tr.Translate("Save Class Relations {0} {1}"), ms.Classes[i].Name, rels.Count);
                    if (!ReportProgress(GetPercent(i, ms.Classes.Count), s))
                        return false;
                    if (rels.Count > 0)
                    {
                        rels.PutIntoStream(writer);
                        relationsClassCount++;
                    }
                }

                //back to the start of relationsClassCount
                pos = fs.Position;
                fs.Position = relationClassCountPosition;
                writer.Write(relationsClassCount);
                fs.Position = pos;

                // When the binary data table is absent, this whole section, including its count,
                // is left out of the stream.
                if (db.IsTableInDatabase("ALFA_BINDATA"))
                {
                    // The archive contains a number of records which tell how
                    // many documents were saved.
                    int binDataCount = 0;
                    s = Tr.Translate("Write Binary Data") + "...";
                    if (!ReportProgress(0, s))
                        return false;
                    if (bInternalDocs)
                    {
                        // Counts distinct committed document GUIDs. Each document can span several
                        // rows, which are told apart by POS.
                        string CountsBinDataSQL = "SELECT COUNT(DISTINCT BINDATAGUID) FROM ALFA_BINDATA WHERE COMMITED = 1";
                        object nValue = db.ExecuteScalar(CountsBinDataSQL);
                        if (nValue != null && nValue != DBNull.Value)
                        {
                            binDataCount = Convert.ToInt32(nValue);
                        }
                    }
                    // The count is written even when internal documents are disabled, in which
                    // case it stays zero.
                    writer.Write(binDataCount);
                    if (binDataCount > 0) // In case we have some documents to write ...
                    {
                        s = s + "(" + binDataCount.ToString() + ")";
                        // update the status (do not call progress updating even at every document as we do normally.
                        if (!ReportProgress(0, s))
                            return false;
                        // we assume that documents are ordered per id+pos for correct joining..
                        string contBinDataSQL = "SELECT BINDATAGUID,POS,BINDATA FROM ALFA_BINDATA WHERE COMMITED = 1 " +
                                                                "ORDER BY BINDATAGUID,POS";
                        AlfaDbReader dbReader = db.CreateReader();

                        try
                        {
                            dbReader.Execute(contBinDataSQL);
                            dbReader.Init();
                            string curGuid = "";
                            long binDataLength = 0;
                            byte[] currBinData = null;
                            // Chunks are collected until the GUID changes, and then the buffered
                            // document is written as GUID string, Int64 length and raw bytes. For
                            // example, rows (A,0,3 bytes), (A,1,2 bytes), (B,0,4 bytes) give A
                            // with length 5 and then B with length 4. A document whose joined data
                            // is empty is not written, so the entries that follow can be fewer
                            // than the count written above.
                            while (dbReader.NextRecord())
                            {
                                bool bOk;
                                string guid = dbReader.GetStringField(0, out bOk);
                                if (curGuid != guid) // write out buffered data, start accumulating next doc
                                {
                                    // On the first row the buffer is still null, so nothing is
                                    // flushed before the first GUID is taken up.
                                    if (currBinData != null && currBinData.Length > 0)
                                    {
                                        writer.Write(curGuid);
                                        binDataLength = currBinData.Length;
                                        // The length is written as a long, which takes eight bytes
                                        // in the stream.
                                        writer.Write(binDataLength);
                                        writer.Write(currBinData, 0, currBinData.Length);
                                    }
                                    currBinData = null;
                                    curGuid = guid;
                                }

                                byte[] blobData = dbReader.ReadBlob(2);
                                if (currBinData == null)
                                {
                                    currBinData = blobData;
                                }
                                else
                                {
                                    currBinData = currBinData.Concat(blobData).ToArray();
                                }
                            }

                            // The last document is never followed by a GUID change, so it is
                            // flushed here after the loop.
                            if (currBinData != null && currBinData.Length > 0)
                            {
                                writer.Write(curGuid);
                                binDataLength = currBinData.Length;
                                writer.Write(binDataLength);
                                writer.Write(currBinData, 0, currBinData.Length);
                            }
                        }
                        finally
                        {
                            dbReader.Dispose();
                        }
                    }
                }

                // The trailing sections are written in this fixed order, and each can stop the
                // archive through its progress report.
                if (!ArchiveUserSettings(writer))
                    return false;

                if (!ArchiveAudit(writer))
                    return false;

                if (!ArchiveVocabularies(writer))
                    return false;

                if (!ms.UserActivityTracking.ArchiveTable(writer, progressHook))
                    return false;

                if (!ArchiveNewAudit(writer, anonymManager))
                    return false;

                // Flushes buffered bytes before the finally block closes the writer and the
                // stream.
                writer.Flush();
            }
            finally
            {
                // Closing the writer also closes the underlying FileStream. Closing fs again
                // afterwards has no further effect.
                if (writer != null)
                    writer.Close();
                if (fs != null)
                    fs.Close();

                if (auxDB != null)
                    auxDB.Close();

                ms.SetDataCulture(sqlStandardRes);
                
                // Compresses the temporary archive to a second temporary file and moves it to the
                // requested name. Both temporary files are then deleted, and any delete failure is
                // ignored.
                if (bZip)
                {
                    ReportProgress(1, Tr.Translate("Compress file"));
                    string tmpFileName2 = Path.Combine(AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".tmp"));
                    CreateArchive ar = new CreateArchive(tmpFileName, tmpFileName2, "");
                    ar.ProgressChanged += new CreateArchiveProgress(ArchiveToZip_ProgressChanged);
                    ar.Run();
                    File.Move(tmpFileName2, aFileName);
                    try 
                    {
                        if (File.Exists(tmpFileName))
                            File.Delete(tmpFileName); 
                    } 
                    catch
                    {
                    }
                    try
                    {
                        if (File.Exists(tmpFileName2))
                            File.Delete(tmpFileName2);
                    }
                    catch
                    {
                    }
                }
                else if(bSevenZip)
                {
                    ReportProgress(1, Tr.Translate("Compress file"));
                    string archive7zTmpFile = Path.Combine(AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".tmp"));
                    CreateSevenZipArchive ar7z = new CreateSevenZipArchive(tmpFileName, archive7zTmpFile, "");
                    ar7z.ProgressChanged += new CreateArchiveProgress(ArchiveToZip_ProgressChanged);
                    ar7z.Run();
                    File.Move(archive7zTmpFile, aFileName);
                    try 
                    {
                        if (File.Exists(tmpFileName))
                            File.Delete(tmpFileName);
                    } 
                    catch
                    {
                    }
                    try
                    {
                        if (File.Exists(archive7zTmpFile))
                            File.Delete(archive7zTmpFile);
                    }
                    catch
                    { 
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Forwards the compressor's percentage as a translated progress message. The result of
        /// ReportProgress is ignored, so compression cannot be stopped from here.
        /// </summary>
        private void ArchiveToZip_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ReportProgress(e.Percent, $"{Tr.Translate("Compressing file")} {e.Percent} %");
        }

        /// <summary>
        /// Section format: an int flag (0 or 1). When the flag is 1, the recent-objects stream
        /// follows and then the object configuration stream.
        /// </summary>
        private bool ArchiveUserSettings(BinaryWriter aWriter)
        {
            int i = 0;
            if (!bUserSettings)
            {
                aWriter.Write(i);
                return true;
            }

            //Save settings
            i = 1;
            aWriter.Write(i);

            if (!ReportProgress(0, Tr.Translate("Save Context Settings")))
                return false;

            if (!ReportProgress(33, Tr.Translate("Save Context Settings: Recent objects")))
                return false;
            AlfaRecentObjectsManager rom = new AlfaRecentObjectsManager(ms);
            rom.PutIntoStream(aWriter);
            
            if (!ReportProgress(66, Tr.Translate("Save Context Settings: Object user settings")))
                return false;
            AlfaPOConfigurationManager pom = new AlfaPOConfigurationManager(ms);
            pom.PutIntoStream(aWriter);

            if (!ReportProgress(100, Tr.Translate("Save context settings and context instance settings")))
                return false;

            return true;
        }

        /// <summary>
        /// The legacy audit section carries data only when auditing is on and AdbVersion is below
        /// 600. For example, with AdbVersion 600 only the zero flag is written, because that audit
        /// goes through ArchiveNewAudit.
        /// </summary>
        private bool ArchiveAudit(BinaryWriter aWriter)
        {
            int i = 0;
            if ((!bAudit) || (AlfaRunTimeEnv.AdbVersion >= 600))
            {
                aWriter.Write(i);
                return true;
            }

            i = 1;
            aWriter.Write(i);

            string s = Tr.Translate("Save Audit...");
            if (!ReportProgress(0, s))
                return false;

            AlfaAuditManager manager = new AlfaAuditManager(ms);
            manager.ArchiveAuditTables(aWriter);

            if (!ReportProgress(100, s))
                return false;

            return true;
        }

        /// <summary>
        /// After a flag of 1, the result of the translation manager's export decides whether
        /// archiving continues.
        /// </summary>
        private bool ArchiveVocabularies(BinaryWriter aWriter)
        {
            int i = 0;
            if (!bVocs)
            {
                aWriter.Write(i);
                return true;
            }

            i = 1;
            aWriter.Write(i);

            AlfaTranslationManager manager = new AlfaTranslationManager(ms);
            return manager.ArchiveVocabularyTables(aWriter, progressHook, false);
        }

        /// <summary>
        /// Unlike the other sections, this one starts with an entry count, not a flag. It is 0 when
        /// auditing is off, and otherwise the number of audited classes plus one for the relations
        /// audit written last. For example, three audited classes give 4.
        /// </summary>
        private bool ArchiveNewAudit(BinaryWriter aWriter, AlfaAnonymizationManager anonymManager = null)
        {
            if (!bAudit)
            {
                aWriter.Write(0);
                return true;
            }

            string s = Tr.Translate("Archive audit...");
            if (!ReportProgress(0, s))
                return false;

            AlfaClassArray needAuditEntries = GetClassesWithAudit();
            var classCount = needAuditEntries.Count;
            aWriter.Write(classCount + 1);
            for (int i = 0; i < classCount; i++)
            {
                if (!ReportProgress(GetPercent(i, classCount), s + " " + needAuditEntries[i].Name))
                    return false;
                db.AuditManager.ArchiveAudit(needAuditEntries[i], aWriter, anonymManager);
            }
            db.AuditManager.ArchiveRelationsAudit(aWriter, anonymManager);

            return true;
        }

        /// <summary>
        /// Builds alias_Backup_DDMMYYYY_HHMMSS from the local time, with every part zero-padded and
        /// no file extension.
        /// </summary>
        public string GetBackupFileDefaultName()
        {
            DateTime TimeNow = DateTime.Now;
            return db.Alias.Name + "_Backup_" +
                   TimeNow.Day.ToString("D2") + TimeNow.Month.ToString("D2") + TimeNow.Year.ToString("D4") + "_" +
                   TimeNow.Hour.ToString("D2") + TimeNow.Minute.ToString("D2") + TimeNow.Second.ToString("D2");
        }

        /// <summary>
        /// Same local-time pattern as the plain backup name, with _AnonymizedBackup_ in place of
        /// _Backup_.
        /// </summary>
        public string GetBackupFileAnonDefaultName()
        {
            DateTime TimeNow = DateTime.Now;
            return db.Alias.Name + "_AnonymizedBackup_" +
                   TimeNow.Day.ToString("D2") + TimeNow.Month.ToString("D2") + TimeNow.Year.ToString("D4") + "_" +
                   TimeNow.Hour.ToString("D2") + TimeNow.Minute.ToString("D2") + TimeNow.Second.ToString("D2");
        }
    }
}

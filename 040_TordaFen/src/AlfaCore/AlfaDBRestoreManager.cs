using System;
using System.IO;
using AlfaCore.Design;
using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Restores a database archive written by AlfaDBArchiveManager into the manager's database: the
	/// sections are read in the order the archive manager writes them (system information, classes,
	/// the instances of each class, relations, documents, user settings, old audit, vocabularies,
	/// user activity, audit). An empty database gets the tables of a new model base first. The classes
	/// of the archive replace their rows and instance tables; the relations and documents replace
	/// those of the database. The archive is read in the layout of its own ADB version.
	/// </summary>
	public class AlfaDBRestoreManager : ArchiveRestore.ManagerBase
	{
		/// <summary>The developer mode of the program that restores (the callers pass their own).</summary>
		protected DeveloperMode devMode;

		private string adbVersionMsg = "";

		public AlfaDBRestoreManager(AlfaDatabase aDB, DeveloperMode aDevMode)
			: base(aDB)
		{
			devMode = aDevMode;
		}

		/// <summary>The ADB and program version the archive was written with, once Run has read them.</summary>
		public string ADBVersionMsg
		{
			get { return adbVersionMsg; }
		}

		/// <summary>
		/// ".adbz" and ".adb7" files are decompressed into a temp file first. Returns false when a
		/// progress report asks to stop or a section restore fails.
		/// </summary>
		public override bool Run(string aFileName)
		{
			fileName = aFileName;
			string srcFileName = aFileName;
			string tmpFileName = null;
			if (aFileName.EndsWith(".adbz") || aFileName.EndsWith(".adb7"))
			{
				if (!ReportProgress(0, Tr.Translate("Decompress file")))
					return false;
				tmpFileName = AlfaRunTimeEnv.GetTmpPhysFileName(AlfaGuid.New() + ".tmp");
				if (aFileName.EndsWith(".adbz"))
					ZipUtils.DecompressFile(aFileName, tmpFileName, "");
				else
					ZipUtils.DecompressSevenZipFile(aFileName, tmpFileName, "");
				srcFileName = tmpFileName;
			}

			int runtimeAdbVersion = AlfaRunTimeEnv.AdbVersion;
			try
			{
				using (FileStream fs = new FileStream(srcFileName, FileMode.Open, FileAccess.Read))
				using (BinaryReader reader = new BinaryReader(fs))
				{
					if (!ReportProgress(0, Tr.Translate("Restore Database from File") + " " + aFileName))
						return false;
					if (!RestoreSections(reader))
						return false;
				}
			}
			finally
			{
				AlfaRunTimeEnv.AdbVersion = runtimeAdbVersion;
				if (tmpFileName != null && File.Exists(tmpFileName))
					File.Delete(tmpFileName);
			}

			// The system information is written in the runtime's own version, the instance-id
			// counters follow the restored rows.
			db.DbInfo.Write();
			db.InitInstanceIDTable();
			return ReportProgress(100, Tr.Translate("The database has been restored."));
		}

		private bool RestoreSections(BinaryReader aReader)
		{
			string s = Tr.Translate("Read Database System Information...");
			if (!ReportProgress(0, s))
				return false;
			string adbVersion = aReader.ReadString();
			string exeFileVersion = aReader.ReadString();
			aReader.ReadString(); // the SQL standard of the archived model source
			string caseSensitive = aReader.ReadString();
			adbVersionMsg = string.Format(Tr.Translate("ADB version {0}, program version {1}"), adbVersion, exeFileVersion);
			if (!ReportProgress(new ProgressStatus(Tr.Translate("ADB version of the archive"), 0) { Tag = adbVersion }))
				return false;
			AlfaRunTimeEnv.AdbVersion = Convert.ToInt32(adbVersion);

			DatabaseCaseSensitive archiveCase;
			if (!bIgnoreCaseSensitivity && Enum.TryParse(caseSensitive, out archiveCase))
			{
				DatabaseCaseSensitive dbCase = db.GetDatabaseCollation().Item2;
				if ((IsSensitive(archiveCase) && IsInsensitive(dbCase)) || (IsInsensitive(archiveCase) && IsSensitive(dbCase)))
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("The archive was written from a {0} database and cannot be restored into a {1} database."), archiveCase, dbCase));
				}
			}

			db.DbInfo.GetFromStream(aReader);
			aReader.ReadInt32(); // the program version (AlfaRunTimeEnv.Version) of the archive

			s = Tr.Translate("Restore Classes...");
			if (!ReportProgress(0, s))
				return false;
			if (!db.IsTableInDatabase("ALFACLASS"))
			{
				// an empty database gets the tables of a new model base first
				AlfaDbCreationSchema schema = new AlfaDbCreationSchema();
				schema.InitDefaultSchema();
				db.CreateNewSchema(schema);
			}
			AlfaClassArray classes = new AlfaClassArray();
			classes.GetFromStream(aReader);
			RestoreClasses(classes);

			int classCount = aReader.ReadInt32();
			for (int i = 0; i < classCount; i++)
			{
				string className = aReader.ReadString();
				int count = aReader.ReadInt32();
				AlfaClass cls = ms.FindClassByName(className);
				if (cls == null)
					throw new AlfaCoreException(Tr.Translate("Class does not exist:") + " " + className);
				if (!ReportProgress(GetPercent(i, classCount), string.Format(Tr.Translate("Restore instances of class {0} ({1})..."), className, count)))
					return false;
				AlfaInstArray instances = new AlfaInstArray();
				for (int j = 0; j < count; j++)
				{
					AlfaInstance inst = new AlfaInstance();
					inst.GetFromStreamComplete(aReader);
					aReader.ReadByte(); // the separator after each instance
					inst.Class = cls;
					instances.Add(inst);
				}
				db.InsertInstances(cls, instances);
			}

			int relationsClassCount = aReader.ReadInt32();
			db.EmptyTable(AlfaRelationManager.TABLE_NAME);
			for (int i = 0; i < relationsClassCount; i++)
			{
				AlfaRelationArray rels = new AlfaRelationArray();
				rels.GetFromStream(aReader);
				if (!ReportProgress(GetPercent(i, relationsClassCount), string.Format(Tr.Translate("Restore Class Relations {0}"), rels.Count)))
					return false;
				db.InsertRelations(rels);
			}

			if (db.IsTableInDatabase(AlfaBindataManager.TABLE_NAME) && !RestoreBinData(aReader))
				return false;

			if (!RestoreUserSettings(aReader))
				return false;

			if (aReader.ReadInt32() != 0)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("The audit of an archive of ADB version {0} (before 600) cannot be restored."), adbVersion));
			}

			if (aReader.ReadInt32() != 0)
			{
				AlfaTranslationManager manager = new AlfaTranslationManager(ms);
				if (!manager.RestoreVocabularyTables(aReader, progressHook, false))
					return false;
			}

			if (!ms.UserActivityTracking.RestoreTable(aReader, progressHook))
				return false;

			return RestoreNewAudit(aReader);
		}

		private static bool IsSensitive(DatabaseCaseSensitive aCase)
		{
			return aCase == DatabaseCaseSensitive.CaseSensitive;
		}

		private static bool IsInsensitive(DatabaseCaseSensitive aCase)
		{
			return aCase == DatabaseCaseSensitive.CaseInsensitive;
		}

		/// <summary>
		/// Writes the archive's classes into the class table, recreates their instance tables (and,
		/// with Audit, the audit tables of the audited ones) and makes them the model source's classes.
		/// </summary>
		private void RestoreClasses(AlfaClassArray aClasses)
		{
			ms.Classes.Clear();
			ms.RootClasses.Clear();
			foreach (AlfaClass cls in aClasses)
				ms.Classes.Add(cls);
			ms.RescanClasses();

			db.WriteClasses(aClasses);
			AlfaIntArray dataCultures = ms.MultiCultureManager.DataCultures;
			for (int i = 0; i < aClasses.Count; i++)
			{
				AlfaClass cls = aClasses[i];
				if (!cls.HasTable)
					continue;
				db.CreateInstanceTable(cls);
				if (bAudit && cls.Audit)
					db.AuditManager.CreateClassAuditTable(cls, cls.AuditTableName, dataCultures);
			}
		}

		/// <summary>
		/// Reads the document count, then each document (GUID, length, bytes) as the archive manager
		/// joined its portions, and stores it as one committed portion.
		/// </summary>
		private bool RestoreBinData(BinaryReader aReader)
		{
			int binDataCount = aReader.ReadInt32();
			db.EmptyTable(AlfaBindataManager.TABLE_NAME);
			if (binDataCount == 0)
				return true;
			if (!ReportProgress(0, Tr.Translate("Restore Binary Data") + "(" + binDataCount + ")"))
				return false;
			using (AlfaBindataManager manager = new AlfaBindataManager(db))
			{
				manager.InitForWrite();
				for (int i = 0; i < binDataCount; i++)
				{
					string guid = aReader.ReadString();
					long length = aReader.ReadInt64();
					manager.WriteBindataPortion(guid, aReader.ReadBytes(checked((int)length)), 0, true);
				}
			}
			return true;
		}

		private bool RestoreUserSettings(BinaryReader aReader)
		{
			if (aReader.ReadInt32() == 0)
				return true;
			if (!ReportProgress(33, Tr.Translate("Restore Context Settings: Recent objects")))
				return false;
			new AlfaRecentObjectsManager(ms).RestoreFromArchive(aReader);
			if (!ReportProgress(66, Tr.Translate("Restore Context Settings: Object user settings")))
				return false;
			new AlfaPOConfigurationManager(ms).RestoreFromArchive(aReader);
			return true;
		}

		/// <summary>
		/// The audit blocks: a count of 0 means none, otherwise the class blocks and the relations
		/// block. Without Audit they are read past and nothing is written.
		/// </summary>
		private bool RestoreNewAudit(BinaryReader aReader)
		{
			int blockCount = aReader.ReadInt32();
			int totalRecords = 0;
			for (int i = 0; i < blockCount; i++)
			{
				if (!db.AuditManager.RestoreAudit(aReader, bAudit, progressHook, ref totalRecords))
					return false;
			}
			return true;
		}

		/// <summary>Hands a status with a tag (the archive's version) to the progress hook.</summary>
		private bool ReportProgress(ProgressStatus aStatus)
		{
			LogWriter?.WriteInfo(aStatus.Message + ": " + aStatus.Tag);
			return progressHook == null || progressHook(aStatus);
		}
	}
}
